using System;

using Syncfusion.Windows.Forms.Chart;
using System.Windows.Forms;
using System.Drawing;

using System.Windows.Controls;
using System.Data;
using System.IO;

using Syncfusion.XlsIO;
using System.Runtime.InteropServices;
using System.Security.Permissions;


using System.Data.OleDb;

using CrystalDecisions;

using Syncfusion.Pdf;
using Syncfusion.Pdf.Graphics;
using Syncfusion.Pdf.Grid;

namespace Reporting
{
    [ComVisible(false)]
    public class Exporters
    {
        /// <summary>
        /// Returns the last four characters of a uri longer than four, so "chart.bmp" gives ".bmp";
        /// a five-letter extension such as ".jpeg" gives "jpeg".
        /// </summary>
        public static string GetExtension(string uri)
        {
            int len = uri.Length;
            string extension = "";
            if (len > 4)
            {
                extension = uri.Substring(len - 4, 4);
            }
            return extension;
        }

        public static string AutoPath(string uri, string extension)
        {
            string Path = uri;
            string lowerPath = Path.ToLower();
            if (lowerPath.Contains("file:///"))
            {
                Path = uri.Substring(8);
            }

            int len = Path.Length;

            // Under five characters there is no room for a name plus a four-character extension,
            // so it is always added.
            if (len < 5)
            {
                Path = Path + extension;
            }
            else
            {
                string last4 = Path.Substring(len - 4, 4);
                string last4l = last4.ToLower();
                string extensionl = extension.ToLower();
                
                // Compares without case, so "report.PDF" stays as is and "report" becomes
                // "report.pdf".
                if (!last4l.Contains(extensionl))
                {
                    Path = Path + extension;
                }
            }
            return Path;
        }


        public static bool ExportImage(ChartControl ct, string uri)
        {
            string Extension = GetExtension(uri);
            Extension = Extension.ToLower();
            // Matching ignores case because the extension was lowered; any other extension returns
            // false without saving.
            bool bok = false;
            switch (Extension)
            {
                case ".bmp": bok = true; break;
                case ".jpg": bok = true; break;
                case ".gif": bok = true; break;
                case ".tif": bok = true; break;
                case ".wmf": bok = true; break;
                case ".emf": bok = true; break;
                case ".svg": bok = true; break;
                case ".eps": bok = true; break;
                default:
                    break;
            }
            if (!bok)
            {
                return bok;
            }
            ct.SaveImage(AutoPath(uri, Extension));
            return bok;
        }

        public static void ExportPdf(ChartControl ct, string uri)
        {
            string Path = AutoPath(uri, ".pdf");

		    PdfDocument Pdoc = new PdfDocument();
            Pdoc.Pages.Add();

            // The chart is drawn at its current on-screen size into a bitmap, placed on a single
            // page at (10, 30).
            Bitmap bmp = new Bitmap( ct.Width, ct.Height);
            ct.Draw(bmp);
            PdfImage img = PdfImage.FromImage(bmp);
            Pdoc.Pages[0].Graphics.DrawImage(img, new PointF(10, 30));
            Pdoc.Save(Path);
        }

        /// <summary>
        /// Fields are separated by semicolons, with a header row of column names. Only DateTime,
        /// int, float, double and string columns produce values, and any other type leaves the
        /// field blank. Numbers and dates use the current culture's format. A text that holds a
        /// semicolon, a quote or a line break is quoted, with its quotes doubled.
        /// </summary>
        public static void ExportCsv(DataTable DT, string uri)
        {
            string Path = AutoPath(uri, ".csv");

            string strFieldData = string.Empty;
            string strCommaSperatedValues = string.Empty;
            //Builds the Header of the CSV in this loop
            string strCommaSeparator = ";";

            // Column names are joined with the separator, none after the last.
            for (int i = 0; i < DT.Columns.Count; i++)
            {
                if( i < (DT.Columns.Count-1) )
                {
                    strCommaSperatedValues = strCommaSperatedValues + DT.Columns[i].ColumnName + strCommaSeparator;
                }
                else
                {
                    strCommaSperatedValues = strCommaSperatedValues + DT.Columns[i].ColumnName;
                }
            }
            strFieldData = strFieldData + strCommaSperatedValues + "\n";
            //Builds the body of the CSV in this loop
            for (int i = 0; i < DT.Rows.Count; i++)
            {
                strCommaSperatedValues = string.Empty;
                DataRow dr = DT.Rows[i];
                for (int j = 0; j < DT.Columns.Count; j++)
                {
					// Each type check is separate and a column matches at most one; a DBNull cell
					// makes the cast throw.
					if (DT.Columns[j].DataType == typeof(DateTime))
					{
						DateTime dt = (DateTime)dr[j];
						strCommaSperatedValues += dt.ToString();
					}
					if (DT.Columns[j].DataType == typeof(int))
					{
						int val = (int)dr[j];
						strCommaSperatedValues += val.ToString();
					}
					if (DT.Columns[j].DataType == typeof(float))
					{
						float val = (float)dr[j];
						strCommaSperatedValues += val.ToString();
					}
					if (DT.Columns[j].DataType == typeof(double))
					{
						double val = (double)dr[j];
						strCommaSperatedValues += val.ToString();
					}
					if (DT.Columns[j].DataType == typeof(string))
					{
						string val = (string)dr[j];
						if (val.IndexOfAny(new char[] { ';', '"', '\n', '\r' }) >= 0)
							val = "\"" + val.Replace("\"", "\"\"") + "\"";
						strCommaSperatedValues += val;
					}
					   // The separator follows every field but the last, even a field left blank.
					   if (j < DT.Columns.Count - 1)
                    {
                        strCommaSperatedValues += strCommaSeparator;
                    }
			}
				strFieldData = strFieldData + strCommaSperatedValues + "\n";
			}
			// Output as a file
			StreamWriter SW = new StreamWriter(Path);
							// Each row already ends in a newline, and WriteLine adds one more line
							// terminator after the whole text.
							SW.WriteLine(strFieldData);
							SW.Close();
        }

        public static void ExportExcel(DataTable DT, string uri)
        {
            string Path = AutoPath(uri, ".xls");

            ExcelEngine excelEngine = new ExcelEngine();

            IWorkbook workbook = excelEngine.Excel.Workbooks.Add();
            IWorksheet worksheet = workbook.Worksheets[0];


            // add the column header from the log
            for (int i = 0; i < DT.Columns.Count; i++)
            {
                // Row 1 holds the headers; worksheet rows and columns count from 1, so table cell
                // [j, i] lands at [j + 2, i + 1].
                worksheet.Range[1,i+1].Text = DT.Columns[i].ColumnName;
            }
            // add the data
            for (int j = 0; j < DT.Rows.Count; j++)
            {

                DataRow dr = DT.Rows[j];
                for (int i = 0; i < DT.Columns.Count; i++)
                {
                    if (DT.Columns[i].DataType == typeof(DateTime))
                    {
                        worksheet.Range[j + 2, i + 1].DateTime = (DateTime)dr[i];
                    }
					if (DT.Columns[i].DataType == typeof(int))
					{
                        // Ints and floats are widened to double, the type Number takes.
                        worksheet.Range[j + 2, i + 1].Number = (double)((int)dr[i]);
					}
					if (DT.Columns[i].DataType == typeof(float))
					{
                        worksheet.Range[j + 2, i + 1].Number = (double)((float)dr[i]);
					}
					if (DT.Columns[i].DataType == typeof(double))
					{
                        worksheet.Range[j + 2, i + 1].Number = (double)dr[i];
					}
					if (DT.Columns[i].DataType == typeof(string))
					{
                        worksheet.Range[j + 2, i + 1].Text = (string)dr[i];
					}
				}
            }
            // The workbook is closed before the engine is disposed.
            workbook.SaveAs( Path );
            workbook.Close();

            excelEngine.Dispose();
    
        }

        public static void Print( ChartControl ct, IWin32Window parent )
        {
            PrintPreviewDialog PP = new PrintPreviewDialog();
            // The preview is modal to the parent and prints from the chart's own print document.
            PP.Document = ct.PrintDocument;
            PP.ShowDialog( parent );
        }
        public static void CopyToClipboard(ChartControl ct)
        {
            // The same bitmap rendering as ExportPdf, placed on the clipboard in bitmap format.
            Bitmap img = new Bitmap(ct.Width, ct.Height);
            ct.Draw(img);
            System.Windows.Clipboard.SetData(System.Windows.DataFormats.Bitmap, img);
        }


        public static void ExportSchema(DataSet DS, string uri)
        {
            string Path = AutoPath(uri, ".xsd");
            DS.WriteXmlSchema(Path);
        }
        public static void ExportData(DataSet DS, string uri)
        {
            string Path = AutoPath(uri, ".xml");
            // Writing the schema inline lets the file be read back with its column types.
            DS.WriteXml(Path, XmlWriteMode.WriteSchema);
        }

        public static void LaunchCompositeReport(IWin32Window window, DataSet DS, string uri )
        {
            string Path = uri;

            // An empty uri opens a file dialog; if it is cancelled the name stays empty and no
            // report opens.
            if (uri == "")
            {
                OpenFileDialog o = new OpenFileDialog();
                o.Filter = "Report template (*.rpt)|*.rpt";
                o.FileName = "";
                o.ShowDialog();
                uri = o.FileName;
            }
            Path = AutoPath(uri, ".rpt");

            if (uri != "")
            {

                CrystalDecisions.CrystalReports.Engine.ReportDocument doc = new CrystalDecisions.CrystalReports.Engine.ReportDocument();


                doc.Load(Path);
                // The template is bound to the whole data set, refreshed, then shown without
                // blocking, owned by window.
                doc.SetDataSource(DS);

                CrystalReport form = new CrystalReport();
                form.ViewerDocument = doc;

                doc.Refresh();
                form.Show(window);
            }
        }
    }
}
