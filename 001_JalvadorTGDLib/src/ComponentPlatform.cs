namespace Jalvador.TGDLib
{
    /// <summary>
    /// The platform an HMI client runs on, by the number the client reports (the controller's
    /// HMI_SERVER.Platform* constants); the names are the client update packages' platform folders.
    /// </summary>
    public enum ComponentPlatform
    {
        WindowsCE = 1,
        WindowsDesktop = 2,
        LinuxD = 3,
        LinuxE1 = 4,
        LinuxF1 = 5,
        LinuxH = 6,
        LinuxE2 = 7,
        LinuxE3 = 8,
        LinuxF2 = 10
    }
}
