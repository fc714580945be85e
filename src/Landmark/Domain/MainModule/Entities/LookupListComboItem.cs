namespace Landmark.Domain.MainModule.Entities
{
    /// <summary>
    /// An item of a report parameter's pick list; the report page sends an empty list of them.
    /// </summary>
    public class LookupListComboItem
    {
    }
}
