/*
 * Reads worksheet cells through OLE DB, using ACE for .xlsx and .xlsm and Jet for .xls, as
 * CSV-like text or a string grid, and writes a string grid into a workbook by driving Excel
 * through COM interop. Every public method runs its work on a new STA thread through RunOnSTA.
 * RunOnSTA turns any exception into a 0 return with its message in LastError, and otherwise clears
 * LastError and returns 1. The readers build a SELECT over a sheet or a cell range and walk each
 * returned row while tracking its sheet row and column, re-querying a single cell when a field's
 * text reaches 255 characters. The writer opens or creates the workbook, picks or adds a sheet,
 * assigns a computed range in one step, saves in the format matching the extension and then
 * releases the COM objects.
 */
using System;
using System.ComponentModel;
using System.Data.OleDb;
using System.Globalization;
using System.IO;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using Office = Microsoft.Office.Interop.Excel;

namespace ValraLor.API.FileSystem
{
    /// <summary>
    /// The only instance state is LastError, and the reading and writing helpers are static, so one
    /// instance can serve successive calls; each public call overwrites LastError.
    /// </summary>
    [Description("This class contains various methods that help interact with Microsoft Excel directly within TestShell tests.")]
    public class Excel
    {
        /// <summary>
        /// Return codes of the public methods: Success when the worker thread finished without an
        /// exception, Failure otherwise.
        /// </summary>
        private const int Success = 1;
        private const int Failure = 0;
        private string _lastError;

        /// <summary>
        /// Accepted file kinds, derived from the path extension by GetExcelExtension; they choose
        /// the OLE DB provider for reading and the save format for writing.
        /// </summary>
        private enum ExcelExtensions
        {
            Xls = 0,
            Xlsx = 1,
            Xlsm = 2
        }


        /// <summary>
        /// Starts with no error recorded, so LastError is an empty string rather than null before
        /// the first call.
        /// </summary>
        public Excel()
        {
            LastError = String.Empty;
        }

        /// <summary>
        /// Set only by RunOnSTA: the message of the exception the worker thread threw, or empty
        /// after a run that finished.
        /// </summary>
        [Description(@"Retrieves the error received by the last method execution.
                       If no error returns empty string.")]
        public string LastError
        {
            [Description(@"Retrieves the error received by the last method execution.
                       If no error returns empty string.")]
            get { return _lastError; }
            private set { _lastError = value; }
        }

        /// <summary>
        /// Passing null for both range ends makes the reader select the entire sheet and count cell
        /// positions from A1. On failure text is null and LastError holds the reason.
        /// </summary>
        [Description("This function reads a sheet from an excel file using the provided sheet name.")]
        [return: Description("1 for success; 0 for failure")]
        public int ReadExcelAllToString([Description("Full path to excel file. The accepted excel extensions are xls, xlsx and xlsm.")] string path, [Description("Sheet name to read")] string sheetName, [Description("The sheet in a csv format (seperated with commas).")] out string text)
        {
            return RunOnSTA(() => ExcelAceLongReader(path, sheetName, null, null), out text);
        }


        /// <summary>
        /// Reads only the range fromCell:toCell, such as B2:D10; if either end is null the whole
        /// sheet is read instead. Fields are comma-separated and quoted where needed, and each row
        /// ends with a carriage return.
        /// </summary>
        [Description("This function reads a sheet from an excel file, using the provided sheet name and range of cells.")]
        [return: Description("1 for success; 0 for failure")]
        public int ReadExcelToString([Description("Full path to excel file. The accepted excel extensions are xls, xlsx and xlsm.")] string path, [Description("Sheet name to read")] string sheetName, [Description("Start Cell")] string fromCell, [Description("End Cell")] string toCell, [Description("The sheet in a csv format (seperated with commas). The range will be in the limits of the input but might be less if there are no values in the cells.")] out string text)
        {
            return RunOnSTA(() => ExcelAceLongReader(path, sheetName, fromCell, toCell), out text);
        }

        /// <summary>
        /// Same range rules as ReadExcelToString, but the result is a grid whose width is the field
        /// count of the first row returned; on failure the grid is null.
        /// </summary>
        [Description("This function reads a sheet from an excel file, using the provided sheet name and range of cells.")]
        [return: Description("1 for success; 0 for failure")]
        public int ReadExcelToMatrix([Description("Full path for excel file. The accepted excel extensions are xls, xlsx and xlsm.")] string path, [Description("Sheet name to read")] string sheetName, [Description("Start Cell")] string fromCell, [Description("End Cell")] string toCell, [Description("The sheet in as a string matrix. The range will be in the limits of the input but might be less if there are no values in the cells.")] out string[,] matrix)
        {
            return RunOnSTA(() => ExcelAceLongReaderToMatrix(path, sheetName, fromCell, toCell), out matrix);
        }

        /// <summary>
        /// Whole-sheet counterpart of ReadExcelToMatrix, addressing cells from A1.
        /// </summary>
        [Description("This function reads a sheet from an excel file, using the provided sheet name.")]
        [return: Description("1 for success; 0 for failure")]
        public int ReadExcelAllToMatrix([Description("Full path for excel file. The accepted excel extensions are xls, xlsx and xlsm.")] string path, [Description("Sheet name to read")] string sheetName, [Description("The sheet in as a string matrix.")] out string[,] matrix)
        {
            return RunOnSTA(() => ExcelAceLongReaderToMatrix(path, sheetName, null, null), out matrix);
        }


        /// <summary>
        /// Returns the run of digits at the end of the trimmed cell reference, e.g. "B12" gives
        /// "12"; a reference with no trailing digits gives an empty string, which makes the
        /// callers' int.Parse throw.
        /// </summary>
        private static string GetNumberFromStrFaster(string str)
        {
            str = str.Trim();
            Regex r = new Regex(@"\d*$", RegexOptions.Compiled);
            Match m = r.Match(str);
            return m.Value;
        }


        /// <summary>
        /// Treats the column letters as a base-26 number with A=1: "AB" gives 0*26+1=1, then
        /// 1*26+2=28.
        /// </summary>
        private static int ColNameToNum(string colName)
        {
            int sum = 0;
            string c = colName.ToUpper();
            for (int i = 0; i < c.Length; i++)
            {
                sum *= 26;
                sum += (c[i] - 'A') + 1;
            }
            return sum;
        }

        /// <summary>
        /// Inverse of ColNameToNum: 28 gives modulo (28-1)%26=1, so 'B', and dividend (28-1)/26=1;
        /// then modulo 0 gives 'A', so "AB". Zero or a negative number gives an empty string.
        /// </summary>
        private static string GetExcelColumnName(int columnNumber)
        {
            int dividend = columnNumber;
            string columnName = String.Empty;

            while (dividend > 0)
            {
                int modulo = (dividend - 1) % 26;
                columnName = Convert.ToChar(65 + modulo) + columnName;
                dividend = (dividend - modulo) / 26;
            }
            return columnName;
        }

        /// <summary>
        /// Fetches one cell through its own connection with a query over a one-cell range, e.g. row
        /// 5, column 4 becomes [Sheet$D5:D5]. Returns the first field of the first row, or an empty
        /// string when the range yields no row.
        /// </summary>
        private static string GetCellValueFromExcel(string path, string sheetName, int currentRow, int currentCol)
        {

            OleDbConnection connection = new OleDbConnection(GetConnectionString(path));
            connection.Open();

            string cellNum = GetExcelColumnName(currentCol) + currentRow;

            OleDbCommand command;
            command = new OleDbCommand("Select * from [" + EscapeIdentifier(sheetName) + "$" + cellNum + ":" + cellNum + "];");
            command.Connection = connection;
            OleDbDataReader reader = command.ExecuteReader();

            StringBuilder sb = new StringBuilder();
            if (reader.Read())
            {
                sb.Append(reader[0]);
            }
            connection.Close();

            return sb.ToString();
        }


        /// <summary>
        /// Returns the sheet or range as CSV text, one carriage-return-terminated line per row; an
        /// empty string means the query returned no rows.
        /// </summary>
        private static string ExcelAceLongReader(string path, string sheetName, string fromCell, string toCell)
        {
            AssertFileExists(path);

            string connectionString = GetConnectionString(path);
            OleDbConnection connection = null;
            try
            {
                connection = new OleDbConnection(connectionString);
                connection.Open();

                // Without both range ends the whole sheet is selected; every ']' is stripped from
                // the names first so they cannot end the bracketed table name early.
                string sqlCmdStr = fromCell == null || toCell == null
                    ? "Select * from [" + EscapeIdentifier(sheetName) + "$];"
                    : "Select * from [" + EscapeIdentifier(sheetName) + "$" + EscapeIdentifier(fromCell) + ":" + EscapeIdentifier(toCell) + "];";
                OleDbCommand command = new OleDbCommand(sqlCmdStr) { Connection = connection };

                // Tracks the sheet position of each field so long values can be re-read by
                // address: from "C5" the row is 5 and the column is ColNameToNum("C")=3. With
                // HDR=No in the connection string the first returned row is the range's first row,
                // not a header.
                int currentRow = fromCell == null ? 1 : int.Parse(GetNumberFromStrFaster(fromCell));
                // Removing the row digits leaves the column letters, e.g. "C5" becomes "C".
                int currentCol = fromCell == null ? 1 : ColNameToNum(fromCell.Replace(currentRow.ToString(), ""));
                int resetCol = currentCol;

                OleDbDataReader reader = command.ExecuteReader();

                StringBuilder data = new StringBuilder();
                while (reader.Read())
                {
                    int i;
                    // Every field except the last is followed by a comma. The last field in the
                    // row is followed by "\r" instead. A field holding a comma, a quote or a line
                    // break is quoted.
                    for (i = 0; i < reader.FieldCount - 1; i++)
                    {
                        // Text of 255 characters or more is taken from a separate one-cell query
                        // at (currentRow, currentCol) instead of from this reader; shorter text,
                        // including the empty text of a null cell, is used as read.
                        if (reader[i].ToString().Length < 255)
                        {
                            data.Append(ToCsvField(reader[i]) + ",");
                        }
                        else
                        {
                            data.Append(ToCsvField(GetCellValueFromExcel(path, sheetName, currentRow, currentCol)) + ",");
                        }
                        currentCol++;
                    }
                    // The last field follows the same length rule and is then given the row
                    // terminator.
                    if (reader[i].ToString().Length < 255)
                    {
                        data.Append(ToCsvField(reader[i]) + "\r");
                    }
                    else
                    {
                        data.Append(ToCsvField(GetCellValueFromExcel(path, sheetName, currentRow, currentCol)) + "\r");
                    }
                    // The next row restarts at the range's first column: if the row starting at C5
                    // put its second field at D5, the next row begins at C6.
                    currentRow++;
                    currentCol = resetCol;

                }
                connection.Close();

                return data.ToString();
            }
            finally
            {
                // Closes the connection here only when the body threw before its own Close; a
                // connection that is already closed is left alone.
                if ((connection != null) && (connection.State != System.Data.ConnectionState.Closed))
                    connection.Close();
            }

        }

        /// <summary>
        /// Throws a plain Exception naming the path when no file exists there; inside RunOnSTA this
        /// becomes a 0 return with the message in LastError.
        /// </summary>
        private static void AssertFileExists(string path)
        {
            if (!File.Exists(path))
            {
                throw new Exception(String.Format("File '{0}' not found", path));
            }

        }

        /// <summary>
        /// Encloses a value that holds a comma, a quote or a line break in quotes, doubling its
        /// quotes, so that it stays one CSV field.
        /// </summary>
        private static string ToCsvField(object value)
        {
            string text = value.ToString();
            // E.g. say "hi", ok becomes "say ""hi"", ok" wrapped in quotes, while plain text such
            // as 42 is returned unchanged.
            return text.IndexOfAny(new[] { ',', '"', '\r', '\n' }) < 0 ? text : "\"" + text.Replace("\"", "\"\"") + "\"";
        }

        /// <summary>
        /// Removes every ']' so a sheet name or cell reference cannot close the bracketed table
        /// name; null passes through as null.
        /// </summary>
        private static string EscapeIdentifier(string value)
        {
            return value == null ? null : value.Replace("]", String.Empty);
        }

        /// <summary>
        /// Returns a rows-by-columns grid that takes its width from the first row, with each row
        /// filled left to right from its own fields. Long values are re-fetched by address as in
        /// ExcelAceLongReader, and cells hold the plain value text, not CSV-quoted.
        /// </summary>
        private static string[,] ExcelAceLongReaderToMatrix(string path, string sheetName, string fromCell, string toCell)
        {
            AssertFileExists(path);

            string connectionString = GetConnectionString(path);
            OleDbConnection connection = null;
            try
            {
                connection = new OleDbConnection(connectionString);
                connection.Open();

                string sqlCmdStr = fromCell == null || toCell == null
                    ? "Select * from [" + EscapeIdentifier(sheetName) + "$];"
                    : "Select * from [" + EscapeIdentifier(sheetName) + "$" + EscapeIdentifier(fromCell) + ":" + EscapeIdentifier(toCell) + "];";
                OleDbCommand command = new OleDbCommand(sqlCmdStr) { Connection = connection };

                int currentRow = fromCell == null ? 1 : int.Parse(GetNumberFromStrFaster(fromCell));
                int currentCol = fromCell == null ? 1 : ColNameToNum(fromCell.Replace(currentRow.ToString(), ""));
                int resetCol = currentCol;

                OleDbDataReader reader = command.ExecuteReader();

                StringBuilder data = new StringBuilder();
                while (reader.Read())
                {
                    int i;
                    // Same scan as ExcelAceLongReader, but cells are separated by the unit separator
                    // and rows by the record separator, which cell text does not hold, so the text
                    // can be split into a grid afterwards.
                    for (i = 0; i < reader.FieldCount - 1; i++)
                    {
                        if (reader[i].ToString().Length < 255)
                        {
                            data.Append(reader[i] + "\u001F");
                        }
                        else
                        {
                            data.Append(GetCellValueFromExcel(path, sheetName, currentRow, currentCol) + "\u001F");
                        }
                        currentCol++;
                    }
                    if (reader[i].ToString().Length < 255)
                    {
                        data.Append(reader[i] + "\u001E");
                    }
                    else
                    {
                        data.Append(GetCellValueFromExcel(path, sheetName, currentRow, currentCol) + "\u001E");
                    }
                    currentRow++;
                    currentCol = resetCol;

                }
                connection.Close();

                // The text always ends with a record separator, so the last piece after splitting
                // is empty and the loops below skip it.
                string[] rows = data.ToString().Split('\u001E');
                if (rows.Length > 0)
                {
                    // The row count is the piece count minus the trailing empty piece: two rows of
                    // three cells split into three pieces, giving a 2-by-3 grid. With no rows
                    // read, Split gives one empty piece and the grid has 0 rows.
                    var result = new string[rows.GetLength(0) - 1, rows[0].Split('\u001F').Length];
                    for (int i = 0; i < rows.GetLength(0) - 1; i++)
                    {
                        var curRow = rows[i].Split('\u001F');
                        for (int j = 0; j < curRow.Length; j++)
                        {
                            result[i, j] = curRow[j];
                        }
                    }
                    return result;
                }
                return new string[1, 1];

            }
            finally
            {
                if ((connection != null) && (connection.State != System.Data.ConnectionState.Closed))
                    connection.Close();

            }

        }

        /// <summary>
        /// .xlsx and .xlsm use the ACE 12.0 provider with Excel 12.0 properties, and .xls uses Jet
        /// 4.0 with Excel 8.0. In both, HDR=No returns the first row as data and IMEX=1 reads
        /// mixed-type columns as text. An unsupported extension throws in GetExcelExtension before
        /// any string is built.
        /// </summary>
        private static string GetConnectionString(string path)
        {
            string connectionString;
            switch (GetExcelExtension(path))
            {

                case ExcelExtensions.Xlsx:
                case ExcelExtensions.Xlsm:
                    connectionString = "Provider=Microsoft.Ace.OleDb.12.0;Data Source=" + path + ";";
                    connectionString += "Extended Properties=\"Excel 12.0;HDR=No;MAXSCANROWS=15;IMEX=1;\"";
                    break;
                default:
                    connectionString = "Provider=Microsoft.Jet.OLEDB.4.0;\r\n                        " +
                        "Data Source=" + path + ";Extended Properties=\"Excel 8.0;HDR=No;MAXSCANROWS=15;IMEX=1;\"";
                    break;
            }
            return connectionString;
        }

        /// <summary>
        /// Maps the extension regardless of case, e.g. "Book.XLSM" gives Xlsm; a path without an
        /// extension, or with any other extension, throws, and the public methods report that as
        /// failure.
        /// </summary>
        private static ExcelExtensions GetExcelExtension(string path)
        {
            string extension = Path.GetExtension(path);
            if (string.IsNullOrEmpty(extension))
            {
                throw new Exception("File without extension is not supported");
            }
            extension = extension.ToLower();
            switch (extension)
            {
                case ".xlsx":
                    return ExcelExtensions.Xlsx;
                case ".xlsm":
                    return ExcelExtensions.Xlsm;
                case ".xls":
                    return ExcelExtensions.Xls;
            }
            throw new Exception("Invalid extension " + extension);

        }


        /// <summary>
        /// Runs the write on an STA worker thread; returns 1 after the workbook is saved, or 0 with
        /// the error in LastError.
        /// </summary>
        [Description("This function creates/writes to excel file according to the path given. It will create it even if part of the path does not exist yet.")]
        [return: Description("1 for success; 0 for failure")]
        public int WriteMatrixToExcel([Description("Full path for excel file. The accepted excel extensions are xls, xlsx and xlsm.")] string path, [Description("Sheet index to write")] int sheetIndex, [Description("Renames the sheet index to this name (optional)")] string sheetName, [Description("Start Cell (default: A1)")] string startCell, [Description("Matrix to write")] string[,] matrixData, [Description("1 will overwrite the entire file or create a new file if it doesn’t exist. 0 will overwrite only the selected range in an existing file.")] bool overwrite)
        {
            // A null grid becomes an empty 0x0 grid, so the range arithmetic below still has
            // dimensions to work with; nothing is written for it.
            if (matrixData == null)
            {
                matrixData = new string[0, 0];
            }

            return RunOnSTA(() => WriteMatrixToExcelInternal(path, sheetIndex, sheetName, startCell, matrixData, overwrite));
        }

        /// <summary>
        /// Runs the action on a new thread that requests a single-threaded apartment for the COM
        /// calls, and blocks until that thread ends. An exception there is caught on that thread,
        /// stored and reported here as Failure with its message in LastError; otherwise LastError
        /// is cleared and Success returned.
        /// </summary>
        private int RunOnSTA(Action action)
        {
            Exception exception = null;
            Thread thread = new Thread(() =>
            {
                try
                {
                    action();
                }
                catch (Exception ex)
                {
                    exception = ex;
                }
            });
            thread.TrySetApartmentState(ApartmentState.STA);
            thread.Start();
            thread.Join();
            if (exception != null)
            {
                LastError = exception.Message;
                
                return Failure ;
            }
            LastError = String.Empty;
            return Success;
        }
        /// <summary>
        /// The function's value is captured in the closure on the worker thread and copied out
        /// after Join; when the function throws, result stays default(T), which is null for the
        /// string and array callers.
        /// </summary>
        private int RunOnSTA<T>(Func<T> func, out T result)
        {
            T innerResult = default(T);
            int ret = RunOnSTA(() => innerResult = func());
            result = innerResult;
            return ret;
        }

        /// <summary>
        /// Runs on the STA worker thread: delete the file if overwriting, start Excel, open or
        /// create the workbook, pick the sheet, write the range, save, close, quit and release the
        /// COM objects. Any exception closes without saving, quits, releases and is rethrown for
        /// RunOnSTA to report.
        /// </summary>
        private static void WriteMatrixToExcelInternal(string path, int sheetIndex, string sheetName, string startCell, string[,] matrixData, bool overwrite)
        {
            ExcelExtensions ext = GetExcelExtension(path);

            // Overwriting deletes the old file first, so the later steps take the create-new path
            // and the workbook holds only this grid; without overwrite an existing file is opened
            // and only the target range changes.
            if (overwrite && File.Exists(path))
            {
                File.Delete(path);
            }

            // The thread culture is switched to en-US for the Excel calls and restored in finally
            // whether or not they succeed.
            CultureInfo cultureInfo = Thread.CurrentThread.CurrentCulture;
            Thread.CurrentThread.CurrentCulture = new CultureInfo("en-US");
            Office.ApplicationClass excelApp = null;
            Office.Workbook workbook = null;
            Office.Worksheet worksheet = null;

            try
            {
                excelApp = new Office.ApplicationClass();
                if (!File.Exists(path))
                {
                    // Creates the missing folders of the path's own directory.
                    Directory.CreateDirectory(Path.GetDirectoryName(Path.GetFullPath(path)));
                }

                // An existing file is opened with the third argument false, so not read-only, and
                // is saved in place later; otherwise a new workbook is added and saved with SaveAs
                // below.
                if (File.Exists(path))
                {
                    workbook = excelApp.Workbooks.Open(path, 0, false, 5, "", "", true, Office.XlPlatform.xlWindows, "\t", true, false, 0, true, 1, 0);
                }
                else
                {
                    workbook = excelApp.Workbooks.Add(Type.Missing);
                }

                // sheetIndex is 1-based, as in Excel's Worksheets collection. When it exceeds the
                // sheet count, one new sheet is added after the last, so index 7 on a three-sheet
                // workbook writes to a new fourth sheet.
                if (workbook.Worksheets.Count >= sheetIndex)
                {
                    worksheet = (Office.Worksheet)workbook.Worksheets.get_Item(sheetIndex);
                }
                else
                {
                    worksheet = (Office.Worksheet)(workbook.Worksheets.Add(Type.Missing, workbook.Worksheets.get_Item(workbook.Worksheets.Count), Type.Missing, Type.Missing));
                }

                if (!String.IsNullOrEmpty(sheetName))
                    worksheet.Name = sheetName;

                // A blank startCell means A1; the reference is upper-cased so the column letters
                // are capitals.
                startCell = String.IsNullOrEmpty(startCell) ? "A1" : startCell.ToUpper();
                // Splitting "B3" on digits gives {"B", ""} and on non-digits gives {"", "3"}, so
                // letters[0] is the column and digits[1] is the row. A reference such as "B" with
                // no row number leaves digits[1] empty, and the int.Parse below throws.
                string[] letters = Regex.Split(startCell, @"\d+");
                string[] digits = Regex.Split(startCell, @"\D+");
                string fromCol = letters[0];
                string fromRow = digits[1];
                // The range spans the grid's size from the start cell: for B3 and a 2-by-3 grid,
                // endCol is column 2+3-1=4, which is "D", and the end row is 3+2-1=4, giving
                // "B3:D4".
                string endCol = ExcelColumnFromNumber((NumberFromExcelColumn(fromCol) + matrixData.GetLength(1) - 1));
                string selectionRng = string.Format("{0}:{1}{2}", startCell, endCol, (int.Parse(fromRow) + matrixData.GetLength(0) - 1));

                // An empty grid has no range to write, so no cell is touched.
                if (matrixData.Length > 0)
                {
                    // The whole grid is assigned to Value2 in one call, each array element going
                    // to the matching cell of the range.
                    worksheet.get_Range(selectionRng,
                      Type.Missing).Value2 =
                        matrixData;
                }

                ((Office.Worksheet)(workbook.Sheets[1])).Select(Type.Missing);

                // A file that existed was opened earlier and is saved in place; a new workbook
                // needs SaveAs with a format matching the extension: OpenXML for .xlsx,
                // macro-enabled OpenXML for .xlsm, and the classic workbook format for .xls.
                if (File.Exists(path))
                {
                    workbook.Save();
                }
                else
                {
                    Office.XlFileFormat xlFileFormat;
                    switch (ext)
                    {
                        case ExcelExtensions.Xlsx:
                            xlFileFormat = Office.XlFileFormat.xlOpenXMLWorkbook;
                            break;
                        case ExcelExtensions.Xlsm:
                            xlFileFormat = Office.XlFileFormat.xlOpenXMLWorkbookMacroEnabled;
                            break;
                        default:
                            xlFileFormat = Office.XlFileFormat.xlWorkbookNormal;
                            break;
                    }

                    workbook.SaveAs(path, xlFileFormat, Type.Missing, Type.Missing, Type.Missing, Type.Missing, Office.XlSaveAsAccessMode.xlExclusive, Type.Missing, Type.Missing, Type.Missing, Type.Missing, Type.Missing);
                }
                // On success the workbook is closed with changes saved and Excel is quit, then the
                // sheet, workbook and application references are released in that order.
                workbook.Close(true, Type.Missing, Type.Missing);
                excelApp.Quit();
                ReleaseObject(worksheet);
                ReleaseObject(workbook);
                ReleaseObject(excelApp);
                workbook = null;
                // Waits for finalizers queued by the collections that ReleaseObject forced.
                GC.WaitForPendingFinalizers();
            }
            catch
            {
                // On failure the workbook is closed without saving and Excel is quit, then each
                // COM object that was created is released and the original exception is rethrown.
                if (excelApp != null)
                {
                    if (workbook != null)
                    {
                        workbook.Close(false, Type.Missing, Type.Missing);
                    }
                    excelApp.Quit();
                }

                if (worksheet != null)
                {
                    ReleaseObject(worksheet);
                }
                if (workbook != null)
                {
                    ReleaseObject(workbook);
                }
                if (excelApp != null)
                {
                    ReleaseObject(excelApp);
                }
                throw;
            }
            finally
            {
                Thread.CurrentThread.CurrentCulture = cultureInfo;
            }

        }

        /// <summary>
        /// Same mapping as GetExcelColumnName, done in decimal: 4 gives (4-1)%26=3, so 'D', then
        /// (4-4)/26=0 ends the loop, so "D".
        /// </summary>
        private static string ExcelColumnFromNumber(int column)
        {
            string columnString = "";
            decimal columnNumber = column;
            while (columnNumber > 0)
            {
                decimal currentLetterNumber = (columnNumber - 1) % 26;
                char currentLetter = (char)(currentLetterNumber + 65);
                columnString = currentLetter + columnString;
                columnNumber = (columnNumber - (currentLetterNumber + 1)) / 26;
            }
            return columnString;
        }

        /// <summary>
        /// Reads the letters right to left, each weighted by a power of 26 with A=1: "AB" gives 2*1
        /// + 1*26 = 28, and an empty string gives 0.
        /// </summary>
        private static int NumberFromExcelColumn(string column)
        {
            int retVal = 0;
            string col = column.ToUpper();
            for (int iChar = col.Length - 1; iChar >= 0; iChar--)
            {
                char colPiece = col[iChar];
                int colNum = colPiece - 64;
                retVal = retVal + colNum * (int)Math.Pow(26, col.Length - (iChar + 1));
            }
            return retVal;
        }


        /// <summary>
        /// Releases one COM reference and ignores any error from the release, then forces a garbage
        /// collection in every case.
        /// </summary>
        private static void ReleaseObject(object obj)
        {
            try
            {
                Marshal.ReleaseComObject(obj);
            }
            catch
            {
            }
            finally
            {
                // force final cleanup!
                GC.Collect();
            }
        }



    }


}
