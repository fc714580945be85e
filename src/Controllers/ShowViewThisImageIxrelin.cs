using System.Web;
using System.Data.SqlClient;


using System.ServiceModel;
using System.ServiceModel.Description;
using System.Security.Cryptography.X509Certificates;

using Landmark.Domain.MainModule.Entities;
using LandmarkWeb.Models;
using System.ServiceModel;

namespace LandmarkWeb.Controllers
{
    /// <summary>
    /// Uses all of the Seltara county rules unchanged; only the type name is different.
    /// </summary>
    public class ShowViewThisImageIxrelin : ShowViewThisImageSeltara
    {

        public ShowViewThisImageIxrelin(HttpSessionStateBase currentSession)
            : base(currentSession)
        {
        }

    }
}
