/*
 * Models the escrow activity report. It reuses the date range handling of FromToReportModel and
 * adds an agent code and agent id, which it writes into the matching query parameters after the
 * base class has filled in the dates. The agent constructor reads the report name from settings,
 * and Init lowercases it before the query lookup compares against it.
 */
using System;
using Landmark.Domain.MainModule.Entities;

namespace LandmarkWeb.Models
{
    public class EscrowReport : FromToReportModel, IEscrowReport
    {
        public string agentCode { get; set; }
        public string agentID { get; set; }

        public EscrowReport()
        {
            // Overload resolution picks this class's Init with its defaults, so the report name
            // becomes "default" and the agent code and id are empty.
            Init();
        }

        public EscrowReport(object objAgentCode, object objAgentID)
        {
            // A null argument becomes an empty string, and any other object is turned into its
            // ToString text.
            string theAgentCode = objAgentCode == null ? string.Empty : objAgentCode.ToString();
            string theAgentId   = objAgentID == null ? string.Empty : objAgentID.ToString();
            crytalFileName = Main.Instance().GetSettingValue.GetWebEscrowReport();
			Init(crytalFileName, theAgentCode, theAgentId);
		}

        protected virtual void Init(string crytalFileName = "default", string agentCode = "", string agentId = "")
        {
            base.Init();
            // base.Init has just reset the report name to its own default, so the parameter, which
            // shadows the property, must be copied back after it.
            this.crytalFileName = crytalFileName.ToLower();
            htmlViewTitle   = "Escrow Activity Report";
            this.agentCode  = agentCode;
            agentID         = agentId;
        }
        public override Query GetReportQuery()
        {
            Query q = base.GetReportQuery();
            UpdateReportParameters(q);
            return q;
        }
        public override void UpdateReportParameters(Query query)
        {
            // The dates are written first, so a query with both date and agent parameters gets all
            // of them. Names are trimmed and lowercased, and "agentname" also receives the agent
            // code.
            base.UpdateReportParameters( query);

            foreach (QueryParameter qp in query.QueryParameters)
            {
                string parm = qp.Parameter.NullSafeTrim().ToLower();
                string actualValue = string.Empty;
                switch (parm)
                {
                    case "agentname":
                    case "agentcode":
                        qp.ParamValue = agentCode;
                        actualValue = qp.ParamValue;
                        break;
                    case "agentid":
                        qp.ParamValue = agentID;
                        actualValue = qp.ParamValue;
                        break;
                }//SWITCH
                // An empty agent value is written into the parameter but is not recorded in the
                // shared debug list.
                if (!string.IsNullOrWhiteSpace(actualValue))
                {
                    parmValuesForDebugOnly.Add(string.Format(@"Parm Name [{0}={1}]", parm, actualValue));
                }
            }//foreach
        }
    }
}
