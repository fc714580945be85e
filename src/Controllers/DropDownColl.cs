using System.Web;

namespace LandmarkWeb.Controllers
{
    /// <summary>
    /// Dropdown list to hold value and key pairs
    /// </summary>
    public class DropDownColl
    {
        /// <summary>
        /// Nothing validates these properties; Id defaults to zero, Value and Code to null.
        /// </summary>
        public int Id { get; set; }
        public string Value { get; set; }
        public string Code { get; set; }
    }
}
