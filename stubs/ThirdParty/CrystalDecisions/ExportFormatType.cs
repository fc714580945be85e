// Stand-in for CrystalDecisions.Shared.ExportFormatType (SAP Crystal Reports runtime, which
// cannot be had): the one export format the site asks for.
namespace CrystalDecisions.Shared
{
    public enum ExportFormatType
    {
        PortableDocFormat = 5
    }
}
