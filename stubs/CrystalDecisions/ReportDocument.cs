// Plain stand-in for the Crystal Reports engine and its WinForms viewer: it keeps the report file
// and the data it is given; it lays out and renders nothing.
using System.IO;
using System.Windows.Forms;

namespace CrystalDecisions.CrystalReports.Engine
{
    public class ReportDocument
    {
        public string FileName { get; private set; }
        public object DataSource { get; private set; }

        /// <summary>
        /// The report template must exist.
        /// </summary>
        public void Load(string filename)
        {
            if (!File.Exists(filename))
                throw new FileNotFoundException("Report template not found", filename);
            FileName = filename;
        }

        public void SetDataSource(object dataSet)
        {
            DataSource = dataSet;
        }

        public void Refresh()
        {
        }
    }
}

namespace CrystalDecisions.Windows.Forms
{
    /// <summary>
    /// A blank control in place of the report viewer.
    /// </summary>
    public class CrystalReportViewer : Control
    {
        public int ActiveViewIndex { get; set; }
        public BorderStyle BorderStyle { get; set; }
        public string SelectionFormula { get; set; }
        public string ViewTimeSelectionFormula { get; set; }
        public object ReportSource { get; set; }
        public bool DisplayGroupTree { get; set; }
        public bool ShowGroupTreeButton { get; set; }
    }
}
