
namespace LandmarkWeb.Controllers
{
	public partial class SearchController : _FenrizaBaseController
	{
	}
}
