namespace Landmark.Domain.MainModule.Entities.Business.Aggregates.Payment
{
    /// <summary>
    /// How an electronic payment is made: by card or by bank account (eCheck).
    /// </summary>
    public enum CreditPaymentType
    {
        Card = 0,
        ECheck = 1
    }
}
