/*
 * Carries a settable list of strings in its Pages property.
 */
using System.Collections.Generic;
namespace LandmarkWeb.Models
{
    public class DocumentPrintPNG
    {
        public List<string> Pages { get; set; }
    }
}
