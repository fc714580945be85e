using System.Collections.Generic;
using Landmark.Domain.MainModule.Entities;

namespace Landmark.Application.MainModule.WorkerService.eRecord
{
    /// <summary>
    /// An eRecording submission made on the site: the submitting agent, its documents,
    /// parties and payments, and the web order it is kept in (0 until saved).
    /// </summary>
    public class StandardERecord : IERecordOrder
    {
        public long OrderId { get; set; }

        int IERecordOrder.OrderId
        {
            get { return (int)OrderId; }
            set { OrderId = value; }
        }

        public bool AddPrePaymentSuspense { get; set; }

        public long AgentId { get; set; }

        public string AgentCode { get; set; }

        public List<IERecordDocument> Documents { get; set; }

        public List<IERecordName> Grantors { get; set; }

        public List<IERecordName> Grantees { get; set; }

        public List<IERecordName> ReturnParties { get; set; }

        public List<IERecordName> PreparedParties { get; set; }

        public List<IERecordPayment> Payments { get; set; }
    }
}
