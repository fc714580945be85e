/*
 * Declares a lookup that takes a fraud alert and returns a matching one.
 */
using Landmark.Domain.MainModule.Entities;

namespace Landmark.Application.MainModule.WorkerService.DocumentInfo
{
    public interface IDocumentInfoService
    {
        FraudAlert GetMatchingFraudAlert(FraudAlert fraudAlert);
    }
}
