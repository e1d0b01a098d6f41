namespace Jalvador.SharedLibrary
{
    /// <summary>
    /// The settings of a document control: the part saved with the project and the part saved
    /// with the user's profile (DocumentContentSerializerBase stores each one). Either may be null
    /// when the control has no such settings.
    /// </summary>
    public class DocumentControlSettingsBase : IDocumentControlSettings
    {
        private readonly IXmlSerializable _projectSettings;
        private readonly IXmlSerializable _userSettings;

        public DocumentControlSettingsBase(IXmlSerializable projectSettings, IXmlSerializable userSettings)
        {
            _projectSettings = projectSettings;
            _userSettings = userSettings;
        }

        public IXmlSerializable ProjectSettings
        {
            get { return _projectSettings; }
        }

        public IXmlSerializable UserSettings
        {
            get { return _userSettings; }
        }
    }
}
