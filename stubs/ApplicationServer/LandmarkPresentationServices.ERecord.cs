// Stands in for the back-end application server that the site reaches through Landmark.ServiceAgents:
// eRecording submissions made on the site (IERecordService), the agents' eRecording orders and
// the column information of the document tables.
using System;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.Linq;
using System.Reflection;
using Landmark.Application.MainModule.WorkerService.eRecord;
using Landmark.Domain.MainModule.Entities;
using Landmark.Infrastructure.CrossCutting.Utility.ImageManipulation;

namespace Landmark.ServiceAgents
{
    internal sealed partial class LandmarkPresentationServices
    {
        /// <summary>
        /// OrderSource of an eRecording submission.
        /// </summary>
        internal const string ERecordOrderSource = "ERECORD";

        private const string LegalFieldPrefix = "DOCUMENTLEGAL.";

        /// <summary>
        /// Makes an order of the submission: one document per submitted document, of its type, with
        /// the values of its type's fields, its names (direct names as grantors, reverse names as
        /// grantees), one legal per legal group, its page images (kept in the server's image store)
        /// and the fees of its type computed from the fee tables. A submission that asks for it gets
        /// a prepayment suspense for its fees. The order is stored, with an empty receipt when
        /// saveReceipt is set. A document type or a value the server cannot take is refused: the
        /// answer carries the message and no order is stored.
        /// </summary>
        public ReceiptPostParams AddAndSaveOrderReceipt(IERecordOrder eRecordOrder, bool saveReceipt)
        {
            StandardERecord submission = eRecordOrder as StandardERecord;
            if (submission == null)
                throw new ArgumentException("Not an eRecording submission.", "eRecordOrder");

            Agent agent = Store.GetById<Agent>(submission.AgentId);
            Order order = new Order
            {
                AgentId = submission.AgentId > 0 ? (long?)submission.AgentId : null,
                OrderSource = ERecordOrderSource,
                CreateByUserId = GlobalConnectionSingleton.GetInstance().ActiveConnection.UserID,
                ContactName = agent == null ? null : agent.AgentName,
                Email = agent == null ? null : agent.Email,
                Address1 = agent == null ? null : agent.Address1,
                Address2 = agent == null ? null : agent.Address2,
                City = agent == null ? null : agent.City,
                Zip = agent == null ? null : agent.Zip
            };
            ReceiptPostParams result = new ReceiptPostParams { Orders = new List<Order> { order }, Location = "Web", ComingFromWeb = true };

            if (FeeCalculation.Fees == null)
                FeeCalculation.Fees = Store.GetAll<Fee>();
            if (FeeCalculation.DocTypeFees == null)
                FeeCalculation.DocTypeFees = Store.GetAll<DocumentTypeFee>();

            var pages = new List<List<byte[]>>();
            int number = 0;
            foreach (IERecordDocument submitted in submission.Documents ?? new List<IERecordDocument>())
            {
                number++;
                DocumentType type = Store.FirstOrDefault<DocumentType>(x => SameText(x.Code, submitted.DocType));
                if (type == null)
                {
                    result.PostExceptionMessage = string.Format("Document {0} has an unknown document type {1}.", number, submitted.DocType);
                    return result;
                }
                Document doc = Document.CreateNew();
                doc.DocumentTypeId = type.Id;
                doc.DocType = type;
                doc.PageCount = submitted.PageCount;
                doc.Status = "SUBMITTED";
                doc.Category = 1;
                List<DocumentTypeField> fields = Store.Find<DocumentTypeField>(x => x.DocumentTypeId == type.Id);
                string error = null;
                foreach (KeyValuePair<string, string> value in submitted.DictDocTypeFieldValues ?? new Dictionary<string, string>())
                    error = error ?? SetFieldValue(doc, value.Key, value.Value, fields, number);
                foreach (Dictionary<string, string> group in submitted.DictDocTypeGroupFieldValues ?? new List<Dictionary<string, string>>())
                {
                    DocumentLegal legal = new DocumentLegal();
                    foreach (KeyValuePair<string, string> value in group)
                        error = error ?? SetFieldValue(legal, value.Key, value.Value, fields, number);
                    doc.DocumentLegals.Add(legal);
                }
                if (error != null)
                {
                    result.PostExceptionMessage = error;
                    return result;
                }
                foreach (IERecordName name in submitted.DirectNames ?? new List<IERecordName>())
                    doc.DocumentNames.Add(new DocumentName { NameType = (int)NameType.Grantor, FullName = name.FullName });
                foreach (IERecordName name in submitted.ReverseNames ?? new List<IERecordName>())
                    doc.DocumentNames.Add(new DocumentName { NameType = (int)NameType.Grantee, FullName = name.FullName });
                List<byte[]> images = (submitted.Images ?? new List<IERecordImagePage>()).Select(x => x.Image).ToList();
                for (int i = 1; i <= images.Count; i++)
                    doc.DocumentImages.Add(new DocumentImage { ImageSequence = i });
                pages.Add(images);
                FeeCalculation.AddFeesAttachedToDocumentType(doc, type.Id);
                doc.UpdateFees();
                order.Documents.Add(doc);
            }

            if (submission.AddPrePaymentSuspense && order.TotalFees() > 0)
                order.Suspenses.Add(new Suspense { Amount = order.TotalFees(), Reason = "Awaiting payment", PrePayment = true });

            SaveWithDocuments(order, doc => doc.DocumentImages.ForEach(x => x.DocumentId = doc.Id));
            for (int i = 0; i < order.Documents.Count; i++)
                PageStore[order.Documents[i].Id + ":" + (int)DocumentImageType.NormalImage] = pages[i];

            if (saveReceipt)
                SaveOrderReceipt(result);
            result.Orders[0] = Store.GetById<Order>(order.Id);
            return result;
        }

        /// <summary>
        /// Sets a field of the document (or, for "DocumentLegal.X", of the legal) from its text; a
        /// text that does not fit the field's type gives the message, a field the document does not
        /// have is skipped.
        /// </summary>
        private static string SetFieldValue(object target, string fieldName, string text, List<DocumentTypeField> fields, int number)
        {
            string name = fieldName ?? string.Empty;
            if (name.StartsWith(LegalFieldPrefix, StringComparison.OrdinalIgnoreCase) != target is DocumentLegal)
                return null;
            if (target is DocumentLegal)
                name = name.Substring(LegalFieldPrefix.Length);
            PropertyInfo property = target.GetType().GetProperty(name, BindingFlags.Public | BindingFlags.Instance | BindingFlags.IgnoreCase);
            if (property == null || !property.CanWrite || string.IsNullOrWhiteSpace(text))
                return null;
            Type type = Nullable.GetUnderlyingType(property.PropertyType) ?? property.PropertyType;
            try
            {
                object value = type == typeof(string) ? text.Trim() : Convert.ChangeType(text.Trim(), type, CultureInfo.CurrentCulture);
                property.SetValue(target, value, null);
                return null;
            }
            catch (Exception ex) when (ex is FormatException || ex is InvalidCastException || ex is OverflowException)
            {
                DocumentTypeField field = fields.FirstOrDefault(x => SameText(x.FieldName, fieldName));
                return string.Format("Document {0} has a value for {1} that is not valid: {2}.", number, field == null ? fieldName : field.Prompt, text);
            }
        }

        public List<Order> GetAgentErecordOrders(long agentId, DateTime fromDate, DateTime toDate)
        {
            return Store.Find<Order>(x => x.AgentId == agentId && SameText(x.OrderSource, ERecordOrderSource) && x.CreateDate >= fromDate && x.CreateDate <= toDate);
        }

        /// <summary>
        /// One row per column of the tables named in the list ("'Document','DocumentLegal'"):
        /// TableName, ColumnName, DataType and IsNullable, taken from the entities.
        /// </summary>
        public DataTable GetColumnInfo(string tableNames)
        {
            DataTable table = new DataTable("ColumnInfo");
            table.Columns.Add("TableName", typeof(string));
            table.Columns.Add("ColumnName", typeof(string));
            table.Columns.Add("DataType", typeof(string));
            table.Columns.Add("IsNullable", typeof(bool));
            foreach (string tableName in (tableNames ?? string.Empty).Split(',').Select(x => x.Trim().Trim('\'')))
            {
                Type entity = typeof(Document).Assembly.GetType("Landmark.Domain.MainModule.Entities." + tableName);
                if (entity == null)
                    continue;
                foreach (PropertyInfo property in entity.GetProperties().Where(x => x.CanWrite && (x.PropertyType.IsValueType || x.PropertyType == typeof(string))))
                {
                    Type underlying = Nullable.GetUnderlyingType(property.PropertyType);
                    table.Rows.Add(tableName, property.Name, (underlying ?? property.PropertyType).Name, underlying != null || property.PropertyType == typeof(string));
                }
            }
            return table;
        }
    }
}
