namespace Landmark.Domain.MainModule.Entities
{
    /// <summary>
    /// A named right (permission); rights are checked by name.
    /// </summary>
    public class Right
    {
        public long Id { get; set; }
        public string RightName { get; set; }
    }
}
