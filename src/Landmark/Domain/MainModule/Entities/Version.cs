namespace Landmark.Domain.MainModule.Entities
{
    /// <summary>
    /// The application's version record; Main.cs names it in an alias only (to keep System.Version
    /// out of the way), no member of it is used.
    /// </summary>
    public class Version
    {
    }
}
