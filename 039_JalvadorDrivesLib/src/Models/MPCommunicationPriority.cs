namespace Jalvador.DrivesLib.Models
{
    /// <summary>
    /// Where a component's communication queues among the module's other traffic (its async queue runs higher
    /// numbers first; Normal is the queue's default). This build's own values.
    /// </summary>
    public enum MPCommunicationPriority
    {
        Low = -1,
        Normal = 0,
        High = 1
    }
}
