/*
 * Hosts a Crystal Reports viewer in a sizable tool window; ViewerDocument passes a ReportDocument
 * to and from the viewer, and Init hides the group tree and its toggle button.
 */
using System.Windows.Forms;
using CrystalDecisions.CrystalReports.Engine;

namespace Reporting
{
    [System.Runtime.InteropServices.ComVisibleAttribute(false)]
    public partial class CrystalReport : Form
    {
        public CrystalReport()
        {
            InitializeComponent();
        }

        public ReportDocument ViewerDocument
        {
            get
            {
                return (ReportDocument)CRViewer.ReportSource;
            }
            set
            {
                CRViewer.ReportSource = value;
            }
        }

        public void Init()
        {
            CRViewer.DisplayGroupTree = false;
            CRViewer.ShowGroupTreeButton = false;
        }
    }
}
