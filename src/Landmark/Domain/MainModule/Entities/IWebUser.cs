namespace Landmark.Domain.MainModule.Entities
{
    /// <summary>
    /// What the image viewers need to know of a web user to apply the quantity subscription rules.
    /// </summary>
    public interface IWebUser
    {
        int SubscriberLevel { get; }
    }
}
