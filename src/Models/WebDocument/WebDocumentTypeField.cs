/*
 * Pairs an item and its prompt text with a list of lookup entries that stays null until assigned.
 */
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.Web;
using System.Web.Mvc;
using Landmark.Domain.MainModule.Entities;

namespace LandmarkWeb.Models.WebDocument
{
    public class WebDocumentTypeField
    {
        public List<LookupList> ComboItems { get; set; }

        public string Item { get; set; }
        public string Prompt { get; set; }
    }
}
