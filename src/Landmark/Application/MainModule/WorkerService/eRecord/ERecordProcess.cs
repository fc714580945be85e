using System.Collections.Generic;
using Landmark.Domain.MainModule.Entities;

namespace Landmark.Application.MainModule.WorkerService.eRecord
{
    /// <summary>
    /// The settings, document types and agents an eRecording submission is checked and
    /// posted against.
    /// </summary>
    public class ERecordProcess
    {
        public Setting.Retriever Settings { get; private set; }

        public List<DocumentType> DocumentTypes { get; private set; }

        public List<Agent> Agents { get; private set; }

        public static ERecordProcess CreateNew(Setting.Retriever settings, List<DocumentType> documentTypes, List<Agent> agents)
        {
            return new ERecordProcess
            {
                Settings = settings,
                DocumentTypes = documentTypes,
                Agents = agents
            };
        }
    }
}
