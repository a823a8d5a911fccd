// Stand-in for Syncfusion.XlsIO: an engine, workbooks, worksheets and cell ranges (the members
// 006_Reporting calls), handing on to NPOI's HSSF workbook, which writes the Excel 97 (.xls) file.
using System;
using System.Collections.Generic;
using System.IO;
using NPOI.HSSF.UserModel;
using NPOI.SS.UserModel;

namespace Syncfusion.XlsIO
{
    public class ExcelEngine : IDisposable
    {
        public ExcelEngine()
        {
            Excel = new Application();
        }

        public IApplication Excel { get; private set; }

        /// <summary>
        /// Does nothing here; the workbook is released only by its Close. Syncfusion's ExcelEngine
        /// releases the engine and its resources on Dispose.
        /// </summary>
        public void Dispose()
        {
        }
    }

    public interface IApplication
    {
        IWorkbooks Workbooks { get; }
    }

    public interface IWorkbooks
    {
        IWorkbook Add();
    }

    public interface IWorkbook
    {
        IWorksheets Worksheets { get; }
        void SaveAs(string fileName);
        void Close();
    }

    public interface IWorksheets
    {
        IWorksheet this[int index] { get; }
    }

    public interface IWorksheet
    {
        IRanges Range { get; }
    }

    public interface IRanges
    {
        IRange this[int row, int column] { get; }
    }

    /// <summary>
    /// One cell; rows and columns are 1-based as in the worksheet.
    /// </summary>
    public interface IRange
    {
        string Text { get; set; }
        double Number { get; set; }
        DateTime DateTime { get; set; }
    }

    class Application : IApplication, IWorkbooks
    {
        public IWorkbooks Workbooks
        {
            get { return this; }
        }

        public IWorkbook Add()
        {
            return new Workbook();
        }
    }

    /// <summary>
    /// A new workbook holds three sheets, as a new workbook in the spreadsheet program does.
    /// </summary>
    class Workbook : IWorkbook, IWorksheets
    {
        internal readonly HSSFWorkbook Book = new HSSFWorkbook();
        readonly List<Worksheet> Sheets = new List<Worksheet>();
        ICellStyle dateStyle;

        public Workbook()
        {
            for (int i = 1; i <= 3; i++)
                Sheets.Add(new Worksheet(this, Book.CreateSheet("Sheet" + i)));
        }

        internal ICellStyle DateStyle
        {
            get
            {
                if (dateStyle == null)
                {
                    dateStyle = Book.CreateCellStyle();
                    dateStyle.DataFormat = Book.CreateDataFormat().GetFormat("yyyy-mm-dd hh:mm:ss");
                }
                return dateStyle;
            }
        }

        public IWorksheets Worksheets
        {
            get { return this; }
        }

        public IWorksheet this[int index]
        {
            get { return Sheets[index]; }
        }

        public void SaveAs(string fileName)
        {
            using (FileStream stream = new FileStream(fileName, FileMode.Create, FileAccess.Write))
                Book.Write(stream);
        }

        public void Close()
        {
            Book.Close();
        }
    }

    class Worksheet : IWorksheet, IRanges
    {
        readonly Workbook Owner;
        readonly ISheet Sheet;

        public Worksheet(Workbook owner, ISheet sheet)
        {
            Owner = owner;
            Sheet = sheet;
        }

        public IRanges Range
        {
            get { return this; }
        }

        public IRange this[int row, int column]
        {
            get
            {
                IRow r = Sheet.GetRow(row - 1) ?? Sheet.CreateRow(row - 1);
                return new Range(Owner, r.GetCell(column - 1) ?? r.CreateCell(column - 1));
            }
        }
    }

    class Range : IRange
    {
        readonly Workbook Owner;
        readonly ICell Cell;

        public Range(Workbook owner, ICell cell)
        {
            Owner = owner;
            Cell = cell;
        }

        public string Text
        {
            get { return Cell.ToString(); }
            set { Cell.SetCellValue(value); }
        }

        public double Number
        {
            get { return Cell.NumericCellValue; }
            set { Cell.SetCellValue(value); }
        }

        public DateTime DateTime
        {
            get { return Cell.DateCellValue; }
            set
            {
                Cell.SetCellValue(value);
                Cell.CellStyle = Owner.DateStyle;
            }
        }
    }
}
