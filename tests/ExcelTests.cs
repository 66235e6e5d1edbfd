/*
 * Exercises the Excel class on real workbook files: each test writes a string grid with
 * WriteMatrixToExcel and reads it back, either as comma-separated text with every row ended by
 * "\r" or as a matrix. Calls return 1 on success and 0 on failure, with the reason in LastError.
 */
using System.IO;
using Xunit;

namespace ValraLor.API.FileSystem.Tests
{
    /// <summary>
    /// xUnit makes a new instance for each test and disposes it afterwards, so TempFolder gives
    /// every test an empty folder.
    /// </summary>
    public class ExcelTests : TempFolder
    {
        private static readonly string[,] Grid = { { "a", "b" }, { "1", "2" } };
        private readonly Excel _excel = new Excel();

        [Fact]
        public void AMatrixWrittenToANewWorkbookInANewFolderIsReadBackAsTextAndMatrix()
        {
            // Neither folder exists yet, so the write must create both.
            string path = Dir + "/new/folder/book.xlsx";
            // Null as the start cell puts the grid at A1.
            Assert.Equal(1, _excel.WriteMatrixToExcel(path, 1, "Data", null, Grid, true));
            Assert.True(File.Exists(path));

            Assert.Equal(1, _excel.ReadExcelAllToString(path, "Data", out string text));
            Assert.Equal("a,b\r1,2\r", text);
            Assert.Equal(1, _excel.ReadExcelAllToMatrix(path, "Data", out string[,] matrix));
            Assert.Equal(Grid, matrix);
        }

        [Fact]
        public void AWriteWithoutOverwriteChangesOnlyItsRangeOfAnExistingWorkbook()
        {
            string path = PathOf("book.xlsx");
            _excel.WriteMatrixToExcel(path, 1, null, null, Grid, true);
            // Lower-case "c2" puts x and y in C2:D2, beside the first grid.
            Assert.Equal(1, _excel.WriteMatrixToExcel(path, 1, null, "c2", new[,] { { "x", "y" } }, false));

            Assert.Equal(1, _excel.ReadExcelToString(path, "Sheet1", "B1", "E3", out string text));
            // The read is cut at the last used row and column, so B1:E3 becomes B1:D2: b and two
            // empty cells, then 2, x, y.
            Assert.Equal("b,,\r2,x,y\r", text);
            Assert.Equal(1, _excel.ReadExcelToMatrix(path, "Sheet1", "A2", "D2", out string[,] matrix));
            Assert.Equal(new[,] { { "1", "2", "x", "y" } }, matrix);
        }

        [Fact]
        public void ASheetIndexPastTheLastSheetAddsASheetUnderTheGivenName()
        {
            string path = PathOf("book.xlsx");
            _excel.WriteMatrixToExcel(path, 1, null, null, Grid, true);
            // Index 3 lies past the single sheet, so a sheet named "Extra" is added and Sheet1
            // keeps its cells.
            Assert.Equal(1, _excel.WriteMatrixToExcel(path, 3, "Extra", null, new[,] { { "z" } }, false));

            _excel.ReadExcelAllToString(path, "Extra", out string text);
            Assert.Equal("z\r", text);
            _excel.ReadExcelAllToString(path, "Sheet1", out text);
            Assert.Equal("a,b\r1,2\r", text);

            path = PathOf("new.xlsx");
            // Likewise in a new file, where index 2 lies past the one sheet it starts with.
            Assert.Equal(1, _excel.WriteMatrixToExcel(path, 2, "Extra", null, Grid, true));
            _excel.ReadExcelAllToString(path, "Extra", out text);
            Assert.Equal("a,b\r1,2\r", text);
        }

        [Fact]
        public void ACellWithACommaAQuoteOrALineBreakIsQuotedInTheCsvText()
        {
            string path = PathOf("book.xlsx");
            _excel.WriteMatrixToExcel(path, 1, null, null, new[,] { { "1,5", "say \"hi\"", "a\nb", "x" } }, true);
            Assert.Equal(1, _excel.ReadExcelAllToString(path, "Sheet1", out string text));
            // Cells holding a comma, a quote or a line break are wrapped in quotes, with inner
            // quotes doubled; "x" stays bare.
            Assert.Equal("\"1,5\",\"say \"\"hi\"\"\",\"a\nb\",x\r", text);
        }

        [Theory]
        [InlineData("book.xls")]
        [InlineData("book.xlsm")]
        public void XlsAndXlsmWorkbooksRoundTrip(string name)
        {
            string path = PathOf(name);
            Assert.Equal(1, _excel.WriteMatrixToExcel(path, 1, null, null, Grid, true));
            Assert.Equal(1, _excel.ReadExcelAllToMatrix(path, "Sheet1", out string[,] matrix));
            Assert.Equal(Grid, matrix);
        }

        [Fact]
        public void ACellOf300CharsIsReadBackWhole()
        {
            string path = PathOf("book.xlsx");
            // 299 x's and a closing "!" make 300 chars, so any cut shows as a lost "!".
            string longText = new string('x', 299) + "!";
            _excel.WriteMatrixToExcel(path, 1, null, "B2", new[,] { { "a", "b" }, { "c", longText } }, true);

            Assert.Equal(1, _excel.ReadExcelToString(path, "Sheet1", "B2", "C3", out string text));
            Assert.Equal("a,b\rc," + longText + "\r", text);
            Assert.Equal(1, _excel.ReadExcelAllToMatrix(path, "Sheet1", out string[,] matrix));
            // Written from B2 and read from A1, the long cell C3 sits at [2, 2].
            Assert.Equal(longText, matrix[2, 2]);
        }

        [Fact]
        public void AMissingFileAnUnknownExtensionAndAMissingSheetGiveZeroAndLastError()
        {
            Assert.Equal(0, _excel.ReadExcelAllToString(PathOf("missing.xlsx"), "Sheet1", out string text));
            Assert.Contains("not found", _excel.LastError);
            Assert.Equal(0, _excel.WriteMatrixToExcel(PathOf("book.csv"), 1, null, null, Grid, true));
            Assert.Equal("Invalid extension .csv", _excel.LastError);

            string path = PathOf("book.xlsx");
            _excel.WriteMatrixToExcel(path, 1, null, null, Grid, true);
            // A sheet name the workbook lacks fails, and the message names it.
            Assert.Equal(0, _excel.ReadExcelAllToMatrix(path, "Nope", out string[,] matrix));
            Assert.Contains("Nope", _excel.LastError);
        }
    }
}
