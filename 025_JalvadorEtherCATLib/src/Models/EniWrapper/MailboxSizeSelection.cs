namespace Jalvador.EtherCATLib.Models.EniWrapper
{
    /// <summary>
    /// Which of the device's mailbox sizes a mailbox sync manager uses (the MailboxSize setting,
    /// 0 by default).
    /// </summary>
    public enum MailboxSizeSelection
    {
        DEFAULT = 0,
        MIN = 1,
        MAX = 2
    }
}
