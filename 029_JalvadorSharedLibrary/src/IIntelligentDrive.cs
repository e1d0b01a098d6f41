namespace Jalvador.SharedLibrary
{
    /// <summary>
    /// An intelligent device that is a drive.
    /// </summary>
    public interface IIntelligentDrive : IIntelligentDevice
    {
    }
}
