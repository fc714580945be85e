namespace Landmark.Domain.MainModule.Entities
{
    /// <summary>
    /// One choice of the payment options list: its value and the text shown.
    /// </summary>
    public class PaymentOptions
    {
        public PaymentOptions(string id, string description)
        {
            Id = id;
            Description = description;
        }

        public string Id { get; set; }
        public string Description { get; set; }
    }
}
