// Stand-in for Microsoft Excel's automation objects (Microsoft.Office.Interop.Excel), which need
// Excel on Windows. It holds only the members that src/Excel.cs calls, and reads and writes real
// workbooks through NPOI: .xls in the old binary format, .xlsx and .xlsm as Open XML.
using System;
using System.IO;
using NPOI.HSSF.UserModel;
using NPOI.SS.UserModel;
using NPOI.SS.Util;
using NPOI.XSSF.UserModel;

namespace Microsoft.Office.Interop.Excel
{
    public enum XlPlatform
    {
        xlWindows
    }

    public enum XlFileFormat
    {
        xlWorkbookNormal,
        xlOpenXMLWorkbook,
        xlOpenXMLWorkbookMacroEnabled
    }

    public enum XlSaveAsAccessMode
    {
        xlExclusive
    }

    public class ApplicationClass
    {
        public Workbooks Workbooks { get; } = new Workbooks();

        public void Quit()
        {
        }
    }

    public class Workbooks
    {
        public Workbook Open(string filename, object updateLinks, object readOnly, object format, object password, object writeResPassword, object ignoreReadOnlyRecommended, object origin, object delimiter, object editable, object notify, object converter, object addToMru, object local, object corruptLoad)
        {
            using (var stream = new MemoryStream(File.ReadAllBytes(filename)))
            {
                return new Workbook(WorkbookFactory.Create(stream), filename);
            }
        }

        /// <summary>
        /// A new workbook has one sheet, "Sheet1". Its file format is chosen when it is saved.
        /// </summary>
        public Workbook Add(object template)
        {
            var book = new XSSFWorkbook();
            book.CreateSheet("Sheet1");
            return new Workbook(book, null);
        }
    }

    public class Workbook
    {
        private IWorkbook _book;
        private string _path;

        internal Workbook(IWorkbook book, string path)
        {
            _book = book;
            _path = path;
        }

        public Sheets Worksheets
        {
            get { return new Sheets(_book); }
        }

        public Sheets Sheets
        {
            get { return Worksheets; }
        }

        /// <summary>
        /// Writes the workbook back to the file it was opened from or last saved as.
        /// </summary>
        public void Save()
        {
            using (var stream = File.Create(_path))
            {
                _book.Write(stream);
            }
        }

        /// <summary>
        /// Copies every sheet's cells, as text, into a workbook of the given format and saves it.
        /// </summary>
        public void SaveAs(object filename, object fileFormat, object password, object writeResPassword, object readOnlyRecommended, object createBackup, XlSaveAsAccessMode accessMode, object conflictResolution, object addToMru, object textCodepage, object textVisualLayout, object local)
        {
            IWorkbook target;
            switch ((XlFileFormat)fileFormat)
            {
                case XlFileFormat.xlOpenXMLWorkbook:
                    target = new XSSFWorkbook(XSSFWorkbookType.XLSX);
                    break;
                case XlFileFormat.xlOpenXMLWorkbookMacroEnabled:
                    target = new XSSFWorkbook(XSSFWorkbookType.XLSM);
                    break;
                default:
                    target = new HSSFWorkbook();
                    break;
            }
            var formatter = new DataFormatter();
            for (int i = 0; i < _book.NumberOfSheets; i++)
            {
                ISheet source = _book.GetSheetAt(i);
                ISheet sheet = target.CreateSheet(source.SheetName);
                foreach (IRow row in source)
                {
                    IRow newRow = sheet.CreateRow(row.RowNum);
                    foreach (ICell cell in row)
                    {
                        newRow.CreateCell(cell.ColumnIndex).SetCellValue(formatter.FormatCellValue(cell));
                    }
                }
            }
            _book = target;
            _path = (string)filename;
            Save();
        }

        public void Close(object saveChanges, object filename, object routeWorkbook)
        {
            _book.Close();
        }
    }

    public class Sheets
    {
        private readonly IWorkbook _book;

        internal Sheets(IWorkbook book)
        {
            _book = book;
        }

        public int Count
        {
            get { return _book.NumberOfSheets; }
        }

        public object this[object index]
        {
            get { return get_Item((int)index); }
        }

        /// <summary>
        /// Sheets are counted from 1.
        /// </summary>
        public object get_Item(int index)
        {
            return new Worksheet(_book.GetSheetAt(index - 1));
        }

        /// <summary>
        /// Appends a sheet named "SheetN", N being the first number from Count + 1 that is free.
        /// </summary>
        public object Add(object before, object after, object count, object type)
        {
            int number = Count + 1;
            while (_book.GetSheet("Sheet" + number) != null)
            {
                number++;
            }
            return new Worksheet(_book.CreateSheet("Sheet" + number));
        }
    }

    public class Worksheet
    {
        private readonly ISheet _sheet;

        internal Worksheet(ISheet sheet)
        {
            _sheet = sheet;
        }

        public string Name
        {
            get { return _sheet.SheetName; }
            set { _sheet.Workbook.SetSheetName(_sheet.Workbook.GetSheetIndex(_sheet), value); }
        }

        public void Select(object replace)
        {
            _sheet.Workbook.SetActiveSheet(_sheet.Workbook.GetSheetIndex(_sheet));
        }

        /// <summary>
        /// A range such as "B3:E4"; its first cell is where a written grid starts.
        /// </summary>
        public Range get_Range(object cell1, object cell2)
        {
            return new Range(_sheet, new CellReference(((string)cell1).Split(':')[0]));
        }
    }

    public class Range
    {
        private readonly ISheet _sheet;
        private readonly CellReference _start;

        internal Range(ISheet sheet, CellReference start)
        {
            _sheet = sheet;
            _start = start;
        }

        /// <summary>
        /// Writes a string grid as text into the cells from the range's first cell.
        /// </summary>
        public object Value2
        {
            set
            {
                var grid = (string[,])value;
                for (int i = 0; i < grid.GetLength(0); i++)
                {
                    IRow row = _sheet.GetRow(_start.Row + i) ?? _sheet.CreateRow(_start.Row + i);
                    for (int j = 0; j < grid.GetLength(1); j++)
                    {
                        int column = _start.Col + j;
                        (row.GetCell(column) ?? row.CreateCell(column)).SetCellValue(grid[i, j]);
                    }
                }
            }
        }
    }
}
