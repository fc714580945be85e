/*
 * Holds one fee's quantity and cost as strings, both set by the constructor and writable later.
 */
namespace LandmarkWeb.Controllers
{
    public class OneFee
    {
        public OneFee(string Quantity, string Cost)
        {
            this.Quantity = Quantity;
            this.Cost = Cost;
        }
        public string Quantity { get; set; }
        public string Cost { get; set; }
    }
}
