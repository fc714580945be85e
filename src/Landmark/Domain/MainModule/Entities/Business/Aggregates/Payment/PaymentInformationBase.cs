namespace Landmark.Domain.MainModule.Entities.Business.Aggregates.Payment
{
    /// <summary>
    /// The payor's name, address and phone sent with an electronic payment.
    /// </summary>
    public class PaymentInformationBase
    {
        public string FirstName { get; set; }
        public string LastName { get; set; }
        public string Address { get; set; }
        public string City { get; set; }
        public string State { get; set; }
        public string ZipCode { get; set; }
        public string PhoneNumber { get; set; }
    }
}
