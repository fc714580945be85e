/*
 * Declares one call turning an eRecording order into ReceiptPostParams, with a saveReceipt flag.
 */
using Landmark.Domain.MainModule.Entities;

namespace Landmark.Application.MainModule.WorkerService.eRecord
{
    public interface IERecordService
    {
        ReceiptPostParams AddAndSaveOrderReceipt(IERecordOrder eRecordOrder, bool saveReceipt);
    }
}
