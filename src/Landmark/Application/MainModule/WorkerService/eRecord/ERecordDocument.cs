using System.Collections.Generic;

namespace Landmark.Application.MainModule.WorkerService.eRecord
{
    /// <summary>
    /// One document of an eRecording submission: its type code, pages, parties and the
    /// values of its document type fields (field name to value; grouped fields one
    /// dictionary per group row).
    /// </summary>
    public class ERecordDocument : IERecordDocument
    {
        public string DocType { get; set; }

        public int PageCount { get; set; }

        public List<IERecordImagePage> Images { get; set; }

        public List<IERecordLegal> Legals { get; set; }

        public List<IERecordDocLink> DocLinks { get; set; }

        public List<IERecordName> DirectNames { get; set; }

        public List<IERecordName> ReverseNames { get; set; }

        public Dictionary<string, string> DictDocTypeFieldValues { get; set; }

        public List<Dictionary<string, string>> DictDocTypeGroupFieldValues { get; set; }
    }
}
