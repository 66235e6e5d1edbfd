// Stand-in for System.Data.OleDb with the ACE/Jet OLE DB provider behind it, which work on Windows
// only. It holds only the members that src/Excel.cs calls, answers the two queries it sends,
// "Select * from [Sheet$];" and "Select * from [Sheet$A1:C3];", and reads the workbook named by
// the connection string's Data Source through NPOI, giving each cell's text as Excel shows it.
using System.Collections.Generic;
using System.Data.Common;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using NPOI.SS.UserModel;
using NPOI.SS.Util;

namespace System.Data.OleDb
{
    public class OleDbConnection
    {
        private readonly string _connectionString;

        public OleDbConnection(string connectionString)
        {
            _connectionString = connectionString;
            State = ConnectionState.Closed;
        }

        public ConnectionState State { get; private set; }

        internal IWorkbook Workbook { get; private set; }

        public void Open()
        {
            var builder = new DbConnectionStringBuilder { ConnectionString = _connectionString };
            using (var stream = new MemoryStream(File.ReadAllBytes((string)builder["Data Source"])))
            {
                Workbook = WorkbookFactory.Create(stream);
            }
            State = ConnectionState.Open;
        }

        public void Close()
        {
            Workbook = null;
            State = ConnectionState.Closed;
        }
    }

    public class OleDbCommand
    {
        private static readonly Regex Query = new Regex(@"^Select \* from \[(.*)\$(?:([A-Z]+[0-9]+):([A-Z]+[0-9]+))?\];$", RegexOptions.IgnoreCase);
        private readonly string _commandText;

        public OleDbCommand(string cmdText)
        {
            _commandText = cmdText;
        }

        public OleDbConnection Connection { get; set; }

        /// <summary>
        /// Without a range, the sheet is read from A1 to its last used row and column; a range is
        /// cut at those too.
        /// </summary>
        public OleDbDataReader ExecuteReader()
        {
            Match match = Query.Match(_commandText);
            if (!match.Success)
            {
                throw new InvalidOperationException("Unsupported query: " + _commandText);
            }
            ISheet sheet = Connection.Workbook.GetSheet(match.Groups[1].Value);
            if (sheet == null)
            {
                throw new InvalidOperationException(string.Format("The workbook has no sheet named '{0}'", match.Groups[1].Value));
            }
            int lastRow = sheet.PhysicalNumberOfRows == 0 ? -1 : sheet.LastRowNum;
            int lastColumn = sheet.Cast<IRow>().Select(r => (int)r.LastCellNum - 1).DefaultIfEmpty(-1).Max();
            var from = match.Groups[2].Success ? new CellReference(match.Groups[2].Value) : new CellReference(0, 0);
            var to = match.Groups[3].Success ? new CellReference(match.Groups[3].Value) : new CellReference(lastRow, lastColumn);
            int rowEnd = Math.Min(to.Row, lastRow);
            int columnEnd = Math.Min(to.Col, lastColumn);

            var formatter = new DataFormatter();
            IFormulaEvaluator evaluator = Connection.Workbook.GetCreationHelper().CreateFormulaEvaluator();
            var rows = new List<string[]>();
            for (int r = from.Row; r <= rowEnd && columnEnd >= from.Col; r++)
            {
                IRow row = sheet.GetRow(r);
                var values = new string[columnEnd - from.Col + 1];
                for (int c = from.Col; c <= columnEnd; c++)
                {
                    ICell cell = row == null ? null : row.GetCell(c);
                    values[c - from.Col] = cell == null ? string.Empty : formatter.FormatCellValue(cell, evaluator);
                }
                rows.Add(values);
            }
            return new OleDbDataReader(rows);
        }
    }

    public class OleDbDataReader
    {
        private readonly List<string[]> _rows;
        private int _current = -1;

        internal OleDbDataReader(List<string[]> rows)
        {
            _rows = rows;
        }

        public int FieldCount
        {
            get { return _rows.Count == 0 ? 0 : _rows[0].Length; }
        }

        public object this[int ordinal]
        {
            get { return _rows[_current][ordinal]; }
        }

        public bool Read()
        {
            _current++;
            return _current < _rows.Count;
        }
    }
}
