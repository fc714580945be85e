namespace Landmark.Domain.MainModule.Entities
{
    /// <summary>
    /// Types of the internal work queue, stored in Queue.QueueType as a number.
    /// </summary>
    public enum InternalQueueType
    {
        OrderPosted = 1
    }
}
