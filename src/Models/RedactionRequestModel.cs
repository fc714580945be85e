/*
 * Binds a posted redaction request: the requester's name and email, notes, uploaded files and a
 * MyList flag.
 */
using System.ComponentModel.DataAnnotations;
using Landmark.Domain.MainModule.Entities;
using LandmarkWeb.Common;
using System.Web;

namespace LandmarkWeb.Models
{
    public class RedactionRequestModel
    {
        public string Name { get; set; }
        public string Email { get; set; }
        public string Notes { get; set; }

        public HttpPostedFileBase[] File { get; set; }

        public bool MyList { get; set; }

    }

}
