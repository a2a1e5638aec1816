// Stand-in for the report renderer (Microsoft.Reporting.WinForms ReportViewer), which no registry
// here serves: only what EmailReport.CreateReport calls. Render writes each table of the embedded
// RDLC as tab-separated UTF-8 text, its header row, then one line per item of its data set.
namespace Microsoft.Reporting.WinForms
{
    using System;
    using System.Collections;
    using System.Collections.ObjectModel;
    using System.IO;
    using System.Linq;
    using System.Reflection;
    using System.Runtime.CompilerServices;
    using System.Text;
    using System.Text.RegularExpressions;
    using System.Xml.Linq;

    public class ReportViewer
    {
        private readonly LocalReport localReport = new LocalReport();

        public LocalReport LocalReport
        {
            get
            {
                return this.localReport;
            }
        }
    }

    /// <summary>
    /// The library's Warning carries a code, message and severity; this one has no members.
    /// </summary>
    public class Warning
    {
    }

    public class ReportDataSource
    {
        public ReportDataSource(string name, object value)
        {
            this.Name = name;
            this.Value = value;
        }

        public string Name { get; set; }

        public object Value { get; set; }
    }

    public abstract class Report
    {
        public abstract byte[] Render(string format, string deviceInfo, out string mimeType, out string encoding, out string fileNameExtension, out string[] streams, out Warning[] warnings);
    }

    public class LocalReport : Report
    {
        private static readonly Regex FieldValue = new Regex(@"^=Fields!(\w+)\.Value$");
        private readonly Collection<ReportDataSource> dataSources = new Collection<ReportDataSource>();
        private Assembly resourceAssembly;
        private string reportEmbeddedResource;

        public Collection<ReportDataSource> DataSources
        {
            get
            {
                return this.dataSources;
            }
        }

        public string ReportEmbeddedResource
        {
            get
            {
                return this.reportEmbeddedResource;
            }
            [MethodImpl(MethodImplOptions.NoInlining)]
            set
            {
                this.reportEmbeddedResource = value;
                this.resourceAssembly = Assembly.GetCallingAssembly();
            }
        }

        /// <summary>
        /// Unlike the library, which renders the format it is asked for and reports that format's
        /// MIME type, this ignores format and deviceInfo and always returns text/plain.
        /// </summary>
        public override byte[] Render(string format, string deviceInfo, out string mimeType, out string encoding, out string fileNameExtension, out string[] streams, out Warning[] warnings)
        {
            Stream stream = this.resourceAssembly == null ? null : this.resourceAssembly.GetManifestResourceStream(this.reportEmbeddedResource);
            if (stream == null)
            {
                throw new InvalidOperationException("The report definition for report '" + this.reportEmbeddedResource + "' has not been specified");
            }
            XDocument report;
            using (stream)
            {
                report = XDocument.Load(stream);
            }
            foreach (XElement dataSet in report.Descendants().Where(e => e.Name.LocalName == "DataSet"))
            {
                this.Find((string)dataSet.Attribute("Name"));
            }
            StringBuilder text = new StringBuilder();
            foreach (XElement table in report.Descendants().Where(e => e.Name.LocalName == "Table"))
            {
                XNamespace ns = table.Name.Namespace;
                text.AppendLine(string.Join("\t", Cells(table.Element(ns + "Header"))));
                string[] cells = Cells(table.Element(ns + "Details"));
                foreach (object item in (IEnumerable)this.Find((string)table.Element(ns + "DataSetName")).Value)
                {
                    text.AppendLine(string.Join("\t", cells.Select(cell => Evaluate(cell, item))));
                }
            }
            mimeType = "text/plain";
            encoding = "utf-8";
            fileNameExtension = "xls";
            streams = new string[0];
            warnings = new Warning[0];
            return new UTF8Encoding(false).GetBytes(text.ToString());
        }

        private ReportDataSource Find(string name)
        {
            ReportDataSource source = this.dataSources.FirstOrDefault(s => s.Name == name);
            if (source == null)
            {
                throw new InvalidOperationException("A data source instance has not been supplied for the data source '" + name + "'.");
            }
            return source;
        }

        private static string[] Cells(XElement rows)
        {
            return rows.Descendants().Where(e => e.Name.LocalName == "Value").Select(e => e.Value).ToArray();
        }

        /// <summary>
        /// The library evaluates the full expression language. Here a cell that isn't exactly
        /// =Fields!Name.Value comes back as its literal text.
        /// </summary>
        private static string Evaluate(string cell, object item)
        {
            Match match = FieldValue.Match(cell);
            return match.Success ? Convert.ToString(item.GetType().GetProperty(match.Groups[1].Value).GetValue(item, null)) : cell;
        }
    }
}
