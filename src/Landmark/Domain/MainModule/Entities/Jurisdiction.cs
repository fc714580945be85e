using FENRIZA.Domain.Core.Entities;

namespace Landmark.Domain.MainModule.Entities
{
    /// <summary>
    /// A taxing jurisdiction (city, district) that a document can be filed under.
    /// </summary>
    public class Jurisdiction : IObjectWithChangeTracker
    {
        public long Id { get; set; }
        public string Code { get; set; }
        public string Description { get; set; }

        /// <summary>
        /// "CODE - Description", or the code alone when there is no description.
        /// </summary>
        public string CodeDescription()
        {
            string code = (Code ?? string.Empty).Trim();
            string description = (Description ?? string.Empty).Trim();
            return description.Length == 0 ? code : code + " - " + description;
        }
    }
}
