namespace Jalvador.PlugIns.CamGenTool
{
    using Jalvador.SharedLibrary;

    /// <summary>
    /// Stores the cam editor's document settings under the cam item type key.
    /// </summary>
    internal class CamGenDocumentSerializer : DocumentContentSerializerBase
    {
        public CamGenDocumentSerializer()
            : base(CamGenEditor.HibernationManager.CamGenItemTypeKey)
        {
        }
    }
}
