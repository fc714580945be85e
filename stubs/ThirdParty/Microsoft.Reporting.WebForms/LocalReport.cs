// Stand-in for Microsoft.Reporting.WebForms.LocalReport (SSRS ReportViewer, which cannot be had).
// It reads the parameters and data set names the .rdlc definition declares, keeps the values and
// data it is given, and renders a plain PDF listing the parameters and every data row instead of
// laying out the report design.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using LandmarkWeb.Stubs.ReportRendering;

namespace Microsoft.Reporting.WebForms
{
    public class LocalReport
    {
        private readonly Dictionary<string, List<string>> _values = new Dictionary<string, List<string>>(StringComparer.OrdinalIgnoreCase);

        public LocalReport()
        {
            DataSources = new List<ReportDataSource>();
        }

        /// <summary>
        /// Path of the report definition (.rdlc XML).
        /// </summary>
        public string ReportPath { get; set; }

        public bool EnableExternalImages { get; set; }

        public IList<ReportDataSource> DataSources { get; private set; }

        /// <summary>
        /// Names of the data sets the definition declares, in order.
        /// </summary>
        public IList<string> GetDataSourceNames()
        {
            return Elements("DataSet").Select(e => (string)e.Attribute("Name")).Where(n => !string.IsNullOrEmpty(n)).ToList();
        }

        /// <summary>
        /// The parameters the definition declares, with the values set so far (or the
        /// definition's default values).
        /// </summary>
        public IList<ReportParameterInfo> GetParameters()
        {
            var result = new List<ReportParameterInfo>();
            foreach (XElement parameter in Elements("ReportParameter"))
            {
                string name = (string)parameter.Attribute("Name");
                if (string.IsNullOrEmpty(name))
                {
                    continue;
                }
                List<string> values;
                if (!_values.TryGetValue(name, out values))
                {
                    values = parameter.Descendants()
                        .Where(e => e.Name.LocalName == "DefaultValue")
                        .SelectMany(e => e.Descendants().Where(v => v.Name.LocalName == "Value"))
                        .Select(v => v.Value)
                        .ToList();
                }
                result.Add(new ReportParameterInfo { Name = name, Values = values });
            }
            return result;
        }

        /// <summary>
        /// Sets a parameter the definition declares; an undeclared one throws, as the real
        /// control does.
        /// </summary>
        public void SetParameters(ReportParameter parameter)
        {
            if (!Elements("ReportParameter").Any(e => string.Equals((string)e.Attribute("Name"), parameter.Name, StringComparison.OrdinalIgnoreCase)))
            {
                throw new ArgumentException("The report does not declare the parameter '" + parameter.Name + "'.");
            }
            _values[parameter.Name] = new List<string>(parameter.Values);
        }

        /// <summary>
        /// Renders the report; only "PDF" is available.
        /// </summary>
        public byte[] Render(string format)
        {
            if (!string.Equals(format, "PDF", StringComparison.OrdinalIgnoreCase))
            {
                throw new NotSupportedException("Only PDF rendering is available.");
            }
            string title = DataSources.Count > 0 && !string.IsNullOrEmpty(DataSources[0].Name)
                ? DataSources[0].Name
                : Path.GetFileNameWithoutExtension(ReportPath ?? "Report");
            var parameters = GetParameters()
                .Select(p => new KeyValuePair<string, string>(p.Name, string.Join(", ", p.Values)))
                .ToList();
            return ReportPdf.Render(title, parameters, DataSources.Select(d => d.Value));
        }

        private IEnumerable<XElement> Elements(string localName)
        {
            if (string.IsNullOrEmpty(ReportPath) || !File.Exists(ReportPath))
            {
                return Enumerable.Empty<XElement>();
            }
            XDocument definition;
            try
            {
                definition = XDocument.Load(ReportPath);
            }
            catch (System.Xml.XmlException)
            {
                return Enumerable.Empty<XElement>();
            }
            return definition.Descendants().Where(e => e.Name.LocalName == localName);
        }
    }
}
