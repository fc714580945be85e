// Stands in for the back-end application server that the site reaches through Landmark.ServiceAgents.
using Landmark.Application.MainModule.BookTypeManagement;
using Landmark.Application.MainModule.DocumentTypeManagement;
using Landmark.Application.MainModule.FeeManagementService;
using Landmark.Application.MainModule.GlobalService;
using Landmark.Application.MainModule.OrderManagementService;
using Landmark.Application.MainModule.QueryManagementService;
using Landmark.Application.MainModule.RightsManagementService;
using Landmark.Application.MainModule.RoleManagementService;
using Landmark.Application.MainModule.SearchManagementService;
using Landmark.Application.MainModule.WebUserManagementService;
using Landmark.Application.MainModule.WorkerService;
using Landmark.Application.MainModule.WorkerService.DocumentInfo;
using Landmark.Application.MainModule.WorkerService.eRecord;

namespace Landmark.ServiceAgents
{
    /// <summary>
    /// All the services of the application server, behind one proxy.
    /// </summary>
    public interface ILandmarkPresentationServices :
        IAbbreviationApplicationService,
        IBookTypeManagementService,
        IDocumentTypeManagementService,
        IFeeManagementService,
        IOrderService,
        IDocumentInfoService,
        IQueryManagementservice,
        IRoleManagementService,
        ISearchService,
        IRightsManagementService,
        IGlobalService,
        IWorkerService,
        IERecordService,
        IAlphaIndexService,
        IWebUserManagementService
    {
    }
}
