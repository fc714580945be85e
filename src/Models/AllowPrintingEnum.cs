/*
 * Who may print: nobody, everyone, logged-in users, or those with escrow.
 */
namespace LandmarkWeb.Models
{
    public enum AllowPrintingEnum
    { 
        AllowNoPrinting,
        AllowAllToPrint,
        AllowOnlyLoggedInUserToPrint,
        AllowOnlyLoggedInUserWithEscrowToPrint
    }
}
