namespace Jalvador.PlugIns.IEC61131_3.Properties
{
    internal sealed partial class EditorSettings
    {
        /// <summary>
        /// The cell width and height, in pixels, of an SFC chart for the size setting given
        /// (<see cref="DefaultCellSize_SFC"/>): 0 small (60 x 30), 1 medium (90 x 45), 2 large
        /// (120 x 60); any other value gives medium. The pixel sizes are this build's own values.
        /// </summary>
        public void GetCellSize_SFC(int size, out int width, out int height)
        {
            switch (size)
            {
                case 0:
                    width = 60;
                    height = 30;
                    break;
                case 2:
                    width = 120;
                    height = 60;
                    break;
                default:
                    width = 90;
                    height = 45;
                    break;
            }
        }
    }
}
