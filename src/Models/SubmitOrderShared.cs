/*
 * View models for the order submission form. An order holds a list of documents, each with its own
 * names, type fields, group legals and uploaded file, plus one settings object common to all
 * documents. SyncSharedProperties points every document at the order's SubmitOrderSharedModel.
 * NonDeletedDocumentCount counts documents not flagged for deletion, since flagged ones stay in
 * the list. Names, group legals and documents each carry a nullable delete flag in the same way.
 */
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.Linq;
using System.Web;
using System.Web.Mvc;
using Landmark.Domain.MainModule.Entities;

namespace LandmarkWeb.Models
{
    /// <summary>
    /// Form settings common to every document of an order, shared by reference through
    /// SyncSharedProperties.
    /// </summary>
    public class SubmitOrderSharedModel
    {
        public string DefaultDocType { get; set; }

        public long DefaultDocTypeId { get; set; }

        public int DocCount { get; set; }

        public int DocumentLimit { get; set; }

        public SelectList DocumentTypes { get; set; }

        public bool EnableWebScan { get; set; }

        public bool IncludeNames { get; set; }

        public int NonDeletedDocumentCount { get; set; }

        public string ScanUploadPath { get; set; }

        public bool ShowDocTypes { get; set; }
    }

    public class SubmitOrderModel
    {
        public List<SubmitOrderDocumentNameModel> GrantorNames { get; set; }

        public List<SubmitOrderDocumentNameModel> GranteeNames { get; set; }

        [Display(Name = @"Upload File")]
        public HttpPostedFileBase File { get; set; }

        public bool bNew { get; set; }

        public long OrderId { get; set; }

        public bool ReturnToHistory { get; set; }

        public string ScanFilename { get; set; }
        public SubmitOrderReportModel SubmitOrderReport { get; set; }

        public List<SubmitOrderDocumentModel> Documents { get; set; }

        public SubmitOrderDocumentModel CurrentDocument { get; set; }

        public int NextDocIndex { get; set; }

        public int PageCount { get; set; }

        public int ExpectedPageCount { get; set; }

        public string DisplayFileName { get; set; }

        public int NonDeletedDocumentCount
        {
            get
            {
                // A document counts unless DeleteDocument is true, so null and false both count; a
                // null Documents list gives 0.
                return Documents?.Where(x => x.DeleteDocument != true).Count() ?? 0;
            }
        }

        public bool SubscribeToEmails { get; set; }
        public string SubscribeEmail { get; set; }

        public SelectList PaymentTypes { get; set; }
        public long? PaymentTypeId { get; set; }

        public SubmitOrderSharedModel SharedProperties { get; set; }

        /// <summary>
        /// Gives every document the same instance, so a later change to a shared setting is seen
        /// through all of them. Documents added after the call keep whatever SharedProperties they
        /// had until it runs again.
        /// </summary>
        public void SyncSharedProperties()
        {
            if (Documents != null)
            {
                foreach (SubmitOrderDocumentModel doc in Documents)
                {
                    doc.SharedProperties = SharedProperties;
                }
            }
        }
    }

    public class SubmitOrderDocumentModel
    {
        public long? DocumentTypeId { get; set; }

        public string DocumentTypePrompt { get; set; }

        public List<SubmitOrderDocumentNameModel> GrantorNames { get; set; }

        public List<SubmitOrderDocumentNameModel> GranteeNames { get; set; }

        public HttpPostedFileBase File { get; set; }

        public string ScanFilename { get; set; }

        public string DocMode { get; set; }

        public int Index { get; set; }

        /// <summary>
        /// Null is treated like false by NonDeletedDocumentCount.
        /// </summary>
        public bool? DeleteDocument { get; set; }

        public string Filename { get; set; }

        public string DisplayFileName { get; set; }

        public int PageCount { get; set; }

        public int ExpectedPageCount { get; set; }

        public List<SubmitOrderDocumentTypeFieldModel> SingleDocumentTypeFields { get; set; }

        public List<SubmitOrderDocumentTypeFieldModel> GroupLegalDocumentTypeFields { get; set; }

        public List<SubmitOrderDocumentGroupLegalModel> GroupLegals { get; set; }

        public SubmitOrderSharedModel SharedProperties { get; set; }
    }
    
    public class SubmitOrderDocumentTypeFieldModel
    {
        public string FieldName { get; set; }

        public string Prompt { get; set; }

        public string Value { get; set; }

        public string DataType { get; set; }

        public bool Required { get; set; }

        public string ComboList { get; set; }

        public SelectList ListItems { get; set; }
    }

    public class SubmitOrderDocumentGroupLegalModel
    {
        public int Index { get; set; }

        public int DocIndex { get; set; }

        public List<SubmitOrderDocumentTypeFieldModel> LegalFields { get; set; }

        public bool? DeleteGroup { get; set; }
    }

    public class SubmitOrderDocumentNameModel
    {
        public string FirstName { get; set; }

        public string MiddleName { get; set; }

        public string LastName { get; set; }

        public int NameType { get; set; }

        public int Index { get; set; }

        public bool? DeleteName { get; set; }

        public int DocIndex { get; set; }
    }
}
