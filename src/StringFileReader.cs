/*
 * Exposes delimited-file extraction with string cells by deriving from FileReader<string>. Each
 * public method forwards its arguments unchanged to the matching Internal method of the base type
 * and returns that method's result, and Convert hands each string back as given.
 */
using System.ComponentModel;

namespace ValraLor.API.FileSystem
{


    /// <summary>
    /// The string type argument fixes the element type of every returned array; the class adds no
    /// state of its own.
    /// </summary>
    [Description("This class contains methods optimized to extract string data from delimited tabular data files, such as CSV files, to data types and dimensions supported by various TestShell products.")]
    public class StringFileReader : FileReader<string>
    {

        /// <summary>
        /// Identity conversion: the string passed in is returned as is, with no trimming or
        /// parsing, so a null input returns null.
        /// </summary>
        protected override string Convert(string str)
        {
            return str;
        }

        /// <summary>
        /// Forwards to InternalExtractRowFromFile with the same six arguments in the same order;
        /// the file reading and index handling happen there.
        /// </summary>
        [Description("Extracts a specific row from a delimited tabular data file")]
        [return: Description("An array of strings with the values of the cells in the extracted row")]
        public override string[] ExtractRowFromFile([Description("The complete path of the file")]string filePath,
               [Description("A string that delimits the rows in the file")] string rowDelimiter,
               [Description("A string that delimits the columns in the file")] string columnDelimiter,
               [Description("The zero-based index of the requested row")] int rowIndex,
               [Description("The zero-based index of the first column from which to extract values for the row")] int columnStartIndex,
               [Description("The zero-based index of the last column to extract; or -1 to extract to the end of the row")] int columnEndIndex)
        {
            return InternalExtractRowFromFile(filePath, rowDelimiter, columnDelimiter, rowIndex, columnStartIndex, columnEndIndex);
        }

        /// <summary>
        /// Column counterpart of ExtractRowFromFile: the arguments pass through unchanged to
        /// InternalExtractColumnFromFile, and its result is returned as it stands.
        /// </summary>
        [Description("Extracts a specific column from a delimited tabular data file")]
        [return: Description("An array of string with the values of the cells in the extracted column")]
        public override string[] ExtractColumnFromFile([Description("The complete path of the file")]string filePath,
                [Description("A string that delimits the rows in the file")] string rowDelimiter,
                [Description("A string that delimits the columns in the file")] string columnDelimiter,
                [Description("The zero-based index of the requested column")] int columnIndex,
                [Description("The zero-based index of the first row from which to extract values for the column")] int rowStartIndex,
                [Description("The zero-based index of last row to extract; or -1 to extract to the end of the column")] int rowEndIndex)
        {
            return InternalExtractColumnFromFile(filePath, rowDelimiter, columnDelimiter, columnIndex, rowStartIndex, rowEndIndex);
        }

        /// <summary>
        /// Takes a single delimiter rather than separate row and column delimiters, and passes it
        /// with the path to InternalExtractFileToArray.
        /// </summary>
        [Description("Converts the delimited text in a file to an array of strings")]
        [return: Description("An array of strings")]
        public override string[] ExtractFileToArray([Description("The complete path of the file")]string filePath, [Description("A string that delimits the items in the file")] string delimiter)
        {
            return InternalExtractFileToArray(filePath, delimiter);
        }

        /// <summary>
        /// Passes both delimiters and all four bounds to InternalExtractFileTo2DArray in parameter
        /// order, row bounds before column bounds, so any change here must keep that order in line
        /// with the base method.
        /// </summary>
        [Description("Extracts a two-dimensional array of strings from a file")]
        [return: Description("A two-dimensional array of strings")]
        public override string[,] ExtractFileTo2DArray([Description("The complete path of the file")]string filePath,
            [Description("A string that delimits the rows in the file")] string rowDelimiter,
            [Description("A string that delimits the columns in the file")] string columnDelimiter,
            [Description("The zero-based index of the first row to extract")]  int rowStartIndex,
            [Description("The zero-based index of the last row to extract; or -1 to extract to the end of the column")] int rowEndIndex,
            [Description("The zero-based index of the first column to extract")] int columnStartIndex,
            [Description("The zero-based index of the last column to extract; or -1 to extract to the end of the row")] int columnEndIndex)
        {
            return InternalExtractFileTo2DArray(filePath, rowDelimiter, columnDelimiter, rowStartIndex, rowEndIndex, columnStartIndex, columnEndIndex);
        }


    }
}
