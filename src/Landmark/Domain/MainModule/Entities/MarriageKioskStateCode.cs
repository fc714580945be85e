using FENRIZA.Domain.Core.Entities;

namespace Landmark.Domain.MainModule.Entities
{
    /// <summary>
    /// A state or country the marriage kiosk offers, with its name in English, Spanish and Chinese.
    /// </summary>
    public class MarriageKioskStateCode : IObjectWithChangeTracker
    {
        public long Id { get; set; }
        public string Code { get; set; }
        public string DescEnglish { get; set; }
        public string DescSpanish { get; set; }
        public string DescChinese { get; set; }
    }
}
