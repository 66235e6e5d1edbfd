/*
 * Checks StringFileReader and NumericFileReader on small text files, split into rows and cells by
 * the given delimiters. Row and column bounds are 0-based and inclusive, and -1 as an end bound
 * means up to the last row or cell.
 */
using System;
using System.IO;
using System.Linq;
using Xunit;

namespace ValraLor.API.FileSystem.Tests
{
    public class FileReaderTests : TempFolder
    {
        private readonly StringFileReader _strings = new StringFileReader();
        private readonly NumericFileReader _numbers = new NumericFileReader();

        /// <summary>
        /// Every call overwrites the same data.txt in the test's folder.
        /// </summary>
        private string Write(string content)
        {
            string path = PathOf("data.txt");
            File.WriteAllText(path, content);
            return path;
        }

        [Fact]
        public void StringReaderExtractsRowColumnArrayAndRange()
        {
            string path = Write("a,b,c\r\nd,e,f\r\ng,h,i");

            Assert.Equal(new[] { "e", "f" }, _strings.ExtractRowFromFile(path, "\r\n", ",", 1, 1, -1));
            Assert.Equal(new[] { "c", "f" }, _strings.ExtractColumnFromFile(path, "\r\n", ",", 2, 0, 1));
            Assert.Equal(new[] { "a,b,c", "d,e,f", "g,h,i" }, _strings.ExtractFileToArray(path, "\r\n"));
            // Rows 1 to 2 and columns 0 to 1 give d, e over g, h.
            Assert.Equal(new[,] { { "d", "e" }, { "g", "h" } }, _strings.ExtractFileTo2DArray(path, "\r\n", ",", 1, 2, 0, 1));
        }

        [Fact]
        public void ReadersWorkAcrossTheBlocksOfALongFile()
        {
            // Line i holds i, 2i and i mod 7, so any cell can be checked by formula, for example
            // row 399 as 399, 798, 0.
            string[] lines = Enumerable.Range(0, 400).Select(i => i + "," + (i * 2) + "," + (i % 7)).ToArray();
            string path = Write(string.Join("\r\n", lines));

            Assert.Equal(Enumerable.Range(0, 400).Select(i => i * 2.0), _numbers.ExtractColumnFromFile(path, "\r\n", ",", 1, 0, -1));
            Assert.Equal(new[] { 399.0, 798, 399 % 7 }, _numbers.ExtractRowFromFile(path, "\r\n", ",", 399, 0, -1));
            Assert.Equal(lines, _strings.ExtractFileToArray(path, "\r\n"));
            // Rows 100 to 349 inclusive give 250 rows; columns 1 to 2 give two.
            double[,] grid = _numbers.ExtractFileTo2DArray(path, "\r\n", ",", 100, 349, 1, 2);
            Assert.Equal(250, grid.GetLength(0));
            Assert.Equal(2, grid.GetLength(1));
            Assert.True(Enumerable.Range(0, 250).All(i => grid[i, 0] == (i + 100) * 2 && grid[i, 1] == (i + 100) % 7));
        }

        [Fact]
        public void NumericReaderParsesNumbersAndThrowsOnAnUnparsableCell()
        {
            string path = Write("1.5,-2\n3,x");

            Assert.Equal(new[] { 1.5, -2 }, _numbers.ExtractRowFromFile(path, "\n", ",", 0, 0, -1));
            // The cell "x" cannot be parsed, which fails the whole row.
            Assert.Throws<ArgumentException>(() => _numbers.ExtractRowFromFile(path, "\n", ",", 1, 0, -1));
        }

        [Fact]
        public void RangeDelimiterRaggedRowAndMissingFileChecksThrow()
        {
            // The second row has only two cells.
            string path = Write("a,b,c\nd,e");

            // A start of -1 is out of range; only an end bound may be -1, and an end of -2 is out
            // of range too.
            Assert.Throws<ArgumentOutOfRangeException>(() => _strings.ExtractRowFromFile(path, "\n", ",", 0, -1, -1));
            Assert.Throws<ArgumentOutOfRangeException>(() => _strings.ExtractColumnFromFile(path, "\n", ",", 0, 0, -2));
            // Assert.Throws wants the exact type, so a start column after the end column, and
            // below an empty delimiter, must throw ArgumentException itself, not
            // ArgumentOutOfRangeException.
            Assert.Throws<ArgumentException>(() => _strings.ExtractFileTo2DArray(path, "\n", ",", 0, -1, 2, 1));
            Assert.Throws<ArgumentException>(() => _strings.ExtractRowFromFile(path, "\n", "", 0, 0, -1));
            // Row 1 ends at column 1, so an end of 2 is out of range.
            Assert.Throws<ArgumentOutOfRangeException>(() => _strings.ExtractRowFromFile(path, "\n", ",", 1, 0, 2));
            // Reading the whole ragged file into a rectangle fails with ApplicationException, as
            // does reading a missing file.
            Assert.Throws<ApplicationException>(() => _strings.ExtractFileTo2DArray(path, "\n", ",", 0, -1, 0, -1));
            Assert.Throws<ApplicationException>(() => _strings.ExtractColumnFromFile(PathOf("missing.txt"), "\n", ",", 0, 0, -1));
        }
    }
}
