namespace Landmark.Domain.MainModule.Entities
{
    /// <summary>
    /// The mails of the property fraud alert sign-up; the template is the EmailType with code
    /// "FraudAlertSignUp_" + the member's name.
    /// </summary>
    public enum FraudEmailType
    {
        First,
        FirstRemove,
        Complete,
        RemoveComplete
    }
}
