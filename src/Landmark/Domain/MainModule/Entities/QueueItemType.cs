namespace Landmark.Domain.MainModule.Entities
{
    /// <summary>
    /// The kinds of work queue item: delivery of purchased copies, requests, service requests.
    /// </summary>
    public enum QueueItemType
    {
        Now_Email = 1,
        Later_US_Postal_Service = 2,
        ElectronicRequest = 3,
        PaperRequest = 4,
        ServiceRequestSubmission = 5,
        ServiceRequestReview = 6
    }
}
