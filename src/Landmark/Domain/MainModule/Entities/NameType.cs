namespace Landmark.Domain.MainModule.Entities
{
    /// <summary>
    /// The side of a document a party is on, stored in DocumentName.NameType as a number.
    /// </summary>
    public enum NameType
    {
        Grantor = 1,
        Grantee = 2
    }
}
