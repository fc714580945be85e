/*
 * Kiosk variants that replace parts of MarriageKiosk, plus a comparer for fee fields.
 * MarriageKioskMelvaLiaModel seeds party names and addresses from field default values and reduces
 * the groom checks to setup checks. It also skips the bride checks and, for civil-union titles,
 * requires both parties to share an address when a message is configured.
 * MarriageKioskGaldaRoModel changes only the view path. FeeField treats fee fields as equal by
 * FieldName alone.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.Web;
using Landmark.Domain.MainModule.Entities;
using Newtonsoft.Json;
using CrystalDecisions.CrystalReports.Engine;
using System.Data.SqlClient;
using System.Linq;
using Newtonsoft.Json.Linq;
using System.Web.Configuration;

namespace LandmarkWeb.Models
{
    public class MarriageKioskMelvaLiaModel : MarriageKiosk_ExtendedProperties01
    {
        public override string View => "~/Views/MarriageKiosk/IndexMelvaLia.cshtml";

        /// <summary>
        /// Copies each field's DefaultValue into the matching grm or brd property, matching the
        /// generic storage name without regard to case; unmapped fields are ignored. A null list
        /// returns before TrimAll runs.
        /// </summary>
        public MarriageKioskMelvaLiaModel(List<DocumentTypeField> fields)
        {
            if (fields == null)
                return;

            foreach (var field in fields)
            {
                switch (field.FieldName.ToUpper())
                {
                    // groom
                    case "TEXTFIELD1":
                        grmFirstName = field.DefaultValue;
                        break;
                    case "TEXTFIELD12":
                        grmMiddleName = field.DefaultValue;
                        break;
                    case "TEXTFIELD13":
                        grmLastName = field.DefaultValue;
                        break;
                    case "TEXTFIELD20":
                        grmSuffixName = field.DefaultValue;
                        break;
                    case "TEXTFIELD15":
                        grmStreetAddress = field.DefaultValue;
                        break;
                    case "TEXTFIELD21":
                        grmCity = field.DefaultValue;
                        break;
                    case "TEXTFIELD23":
                        grmZip = field.DefaultValue;
                        break;
                    case "TEXTFIELD16":
                        grmState = field.DefaultValue;
                        break;
                            
                            
                    // bride
                    case "TEXTFIELD18":
                        brdFName = field.DefaultValue;
                        break;
                    case "TEXTFIELD19":
                        brdMidName = field.DefaultValue;
                        break;
                    case "TEXTFIELD10":
                        brdLName = field.DefaultValue;
                        break;
                    case "TEXTFIELD29":
                        brdSuffixName = field.DefaultValue;
                        break;
                    case "TEXTFIELD22":
                        brdAddress = field.DefaultValue;
                        break;
                    case "TEXTFIELD3":
                        brdCity = field.DefaultValue;
                        break;
                    case "TEXTFIELD5":
                        brdState = field.DefaultValue;
                        break;
                    case "TEXTFIELD26":
                        brdZip = field.DefaultValue;
                        break;

                }
            }

            TrimAll();
        }

        // called by the controller - called with grm data from the post
        public override void ValidateGroom(List<string> errorGroomFromController)
        {

            // Reports only whether the MarriageKiosk document type and the Web_Cashier user exist.
            // Names, dates and phone are not checked in this variant.
            errorGroomFromController.Clear();

            // does this document type exist?
            var sortedList = MvcApplication.DocumentTypes.OrderBy(x => x.Description).ToList();
            // Trims the code and compares it with the current culture, ignoring case.
            Landmark.Domain.MainModule.Entities.DocumentType kioskDocType = sortedList.Find(t => string.Equals(t.Code.NullSafeTrim(),
                "marriagekiosk", StringComparison.CurrentCultureIgnoreCase));

            if (kioskDocType == null)
            {
                errorGroomFromController.Add("Document Type 'MarriageKiosk' does not exist.");
            }

            User kioskUser = MvcApplication.Users.Find(t => string.Equals(t.UserName.NullSafeTrim(),
                "web_cashier", StringComparison.CurrentCultureIgnoreCase));

            if (kioskUser == null)
            {
                errorGroomFromController.Add("User 'Web_Cashier' does not exist.");
            }

        }

        /// <summary>
        /// Leaves the list empty, so no bride errors are reported.
        /// </summary>
        public override void ValidateBride(List<string> errorBrideFromController)
        {
            errorBrideFromController.Clear();
        }

        /// <summary>
        /// Adds the configured message when the kiosk is civil and the parties differ in street,
        /// city, state or zip. A blank setting turns the check off. The list is not cleared first,
        /// so any entries already in it stay.
        /// </summary>
        public override void ValidateBothParties(List<string> errorBothPartiesFromController)
        {

            var msg = Main.Instance().GetSettingValue.WebCivilUnionSameAddressMessage;
            if ((!string.IsNullOrWhiteSpace(msg)) && MarriageKiosk.IsCivil(this.kioskTitle) && ((!Compare(this.grmStreetAddress, this.brdAddress)
                    || !Compare(this.grmCity, this.brdCity) || !Compare(this.grmState, this.brdState) || !Compare(this.grmZip, this.brdZip))))
            {
                errorBothPartiesFromController.Add(msg);
            }
        
        }


        /// <summary>
        /// Trimmed, case-insensitive comparison. Two nulls are equal, but null and empty text are
        /// not.
        /// </summary>
        private bool Compare(string first, string second)
        {
            return string.Equals(first?.Trim(), second?.Trim(), StringComparison.CurrentCultureIgnoreCase);
        }
    }

    /// <summary>
    /// Uses its own view; the constructor runs TrimAll after the base constructor.
    /// </summary>
    public class MarriageKioskGaldaRoModel : MarriageKioskMelvoTroModel
    {

        public override string View => "~/Views/MarriageKiosk/IndexGaldaRo.cshtml";

        public MarriageKioskGaldaRoModel()
            : base()
        {
            TrimAll();
        }

    }

    
    /// <summary>
    /// Used as a comparer: two FeeField objects are equal when their FieldName values match
    /// exactly, whatever their other values, so Distinct with it keeps one field per name. A null
    /// FieldName makes GetHashCode throw.
    /// </summary>
    public class FeeField : IEqualityComparer<FeeField>
    {
        public string FieldName { get; set; }
        public string Prompt { get; set; }
        public string Value { get; set; }
        public string FieldType { get; set; }
        public int DisplayOrder { get; set; }
        public long Id { get; set; }


        public bool Equals(FeeField x, FeeField y)
        {
            return x.FieldName == y.FieldName;
        }

        public int GetHashCode(FeeField obj)
        {
            return obj.FieldName.GetHashCode();
        }
    }
}
