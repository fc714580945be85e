using System;
using FENRIZA.Domain.Core.Entities;

namespace Landmark.Domain.MainModule.Entities.Business.Imaging
{
    /// <summary>
    /// A document viewed or printed on the web, by whom (master web account, user) and, when it was
    /// printed, when.
    /// </summary>
    public class PrintHistory : IObjectWithChangeTracker
    {
        public long Id { get; set; }
        public long? WebUserId { get; set; }
        public long? UserId { get; set; }
        public long DocumentId { get; set; }
        public DateTime ViewDate { get; set; }
        public DateTime? PrintDate { get; set; }

        public static PrintHistory CreateNew(long? webUserId, long? userId, long documentId)
        {
            return new PrintHistory
            {
                WebUserId = webUserId,
                UserId = userId,
                DocumentId = documentId,
                ViewDate = DateTime.Now
            };
        }
    }
}
