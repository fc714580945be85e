/*
 * Declares one call that unsubscribes an e-mail address from fraud alerts.
 */
namespace Landmark.Application.MainModule.WorkerService
{
    public interface IWorkerService
    {
        void FraudAlertUnsubscribe(string email);
    }
}
