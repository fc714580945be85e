/*
 * Declares what a submitted eRecording document exposes: its type code, page count, page images,
 * legals, doc links, direct and reverse names, and document type field values, where grouped
 * fields take one dictionary per row.
 */
using System.Collections.Generic;

namespace Landmark.Application.MainModule.WorkerService.eRecord
{
    public interface IERecordDocument
    {
        string DocType { get; set; }

        int PageCount { get; set; }

        List<IERecordImagePage> Images { get; set; }

        List<IERecordLegal> Legals { get; set; }

        List<IERecordDocLink> DocLinks { get; set; }

        List<IERecordName> DirectNames { get; set; }

        List<IERecordName> ReverseNames { get; set; }

        Dictionary<string, string> DictDocTypeFieldValues { get; set; }

        List<Dictionary<string, string>> DictDocTypeGroupFieldValues { get; set; }
    }
}
