namespace ValraLor.API.FileSystem
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.ComponentModel;
    using System.IO;
    using System.Security;
    using System.Text;

    /// <summary>
    /// This class contains various methods that help interact with the file system directly within TestShell tests.
    /// </summary>
    [Description("This class contains various methods that help interact with the file system directly within TestShell tests.")]
    public class FileSystem
    {
        /// <summary>
        /// Every public method in this class returns Success or Failure, and never lets an
        /// exception escape; the exception text goes into LastError instead.
        /// </summary>
        private const int Success = 1;
        private const int Failure = 0;

        /// <summary>
        /// Overwritten by every call, so it only ever holds the outcome of the most recent call,
        /// and a successful call clears it to an empty string.
        /// </summary>
        private string m_LastError;

        public FileSystem()
        {
            LastError = string.Empty;
        }

        /// <summary>
        ///  Retrieves the error received by the last method execution.
        ///                        If no error returns empty string.
        /// </summary>
        [Description("Retrieves the error received by the last method execution.\r\n                       If no error returns empty string.")]
        public string LastError
        {
            [Description("Retrieves the error received by the last method execution.\r\n                       If no error returns empty string.")]
            get { return this.m_LastError; }
            private set { this.m_LastError = value; }
        }

        /// <summary>
        /// Reads the content of a file
        /// </summary>
        /// <param name="path">The complete path of the file</param>
        /// <param name="text">The content of the file</param>
        /// <returns>1 for success; 0 for failure</returns>
        [Description("Reads the content of a file")]
        [return: Description("1 for success; 0 for failure")]
        public int ReadTextFromFile([Description("The complete path of the file")] string path, [Description("The content of the file")] out string text)
        {
            // A start index of zero makes the call below read from the beginning of the file.
            return ReadTextFromFile(path, 0, out text);
        }

        /// <summary>
        /// Reads the content of a file starting from a given index
        /// </summary>
        /// <param name="path">The complete path of the file</param>
        /// <param name="startIndex">The index of the first character to read</param>
        /// <param name="text">The content of the file</param>
        /// <returns>1 for success; 0 for failure</returns>
        [Description("Reads the content of a file starting from a given index")]
        [return: Description("1 for success; 0 for failure")]
        public int ReadTextFromFile([Description("The complete path of the file")] string path, [Description("The zero-based index to start reading")] int startIndex, [Description("The content of the file")] out string text)
        {
            int length;
            if (GetFileLength(path, out length) == Success)
            {
                // The count is the remaining length after the start index. For a 100-long file and
                // a startIndex of 30, 70 characters are requested.
                return ReadTextFromFile(path, startIndex, length - startIndex, out text);
            }
            text = string.Empty;
            return Failure;
        }

        /// <summary>
        /// Reads a given amount of data from a file starting from a given index
        /// </summary>
        /// <param name="path">The complete path of the file</param>
        /// <param name="startIndex">The index of the first character to read</param>
        /// <param name="count">The amount of characters to read</param>
        /// <param name="text">The content of the file</param>
        /// <returns>1 for success; 0 for failure</returns>
        [Description("Reads a given amount of data from a file starting from a given index")]
        [return: Description("1 for success; 0 for failure")]
        public int ReadTextFromFile([Description("The complete path of the file")] string path, [Description("The zero-based index to start reading")] int startIndex, [Description("The amount of characters to read")] int count, [Description("The content of the file")] out string text)
        {
            try
            {
                // FileShare.ReadWrite lets the file be read while another process still has it
                // open for writing.
                using (var fileStream = new FileStream(path, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
                {
                    fileStream.Seek(startIndex, SeekOrigin.Begin);
                    using (var streamReader = new StreamReader(fileStream))
                    {
                        var textArray = new char[count];
                        // ReadBlock can return fewer than count characters at end of stream, so
                        // the string below is built from the returned length, not from count.
                        int length = streamReader.ReadBlock(textArray, 0, count);
                        text = new string(textArray, 0, length);
                        streamReader.Close();
                        streamReader.Dispose();
                    }
                    fileStream.Close();
                    fileStream.Dispose();
                }
                LastError = string.Empty;
                return Success;
            }
            catch (Exception e)
            {
                LastError = e.Message;
                text = string.Empty;
                return Failure;
            }
        }

        /// <summary>
        /// Reads a file as a binary stream
        /// </summary>
        /// <param name="path">The complete path of the file</param>
        /// <param name="data">A string representing the binary data</param>
        /// <returns>1 for success; 0 for failure</returns>
        [Description("Reads a file as a binary stream")]
        [return: Description("1 for success; 0 for failure")]
        public int ReadBinaryFromFile([Description("The complete path of the file")] string path, [Description("A string representing the binary data")] out string data)
        {
            try
            {
                var byteData = File.ReadAllBytes(path);
                var stringFileData = new StringBuilder();
                for (int i = 0; i < byteData.Length; i++)
                {
                    // Each byte becomes one char of the same numeric value, so the result string
                    // has exactly as many chars as the file has bytes.
                    stringFileData.Append(Convert.ToChar(byteData[i]));
                }

                data = stringFileData.ToString();
                LastError = string.Empty;
                return Success;
            }
            catch (Exception e)
            {
                LastError = e.Message;
                data = string.Empty;
                return Failure;
            }
        }

        /// <summary>
        /// Retrieves the size of a file
        /// </summary>
        /// <param name="path">The complete path of the file</param>
        /// <param name="length">The file's length</param>
        /// <returns>1 for success; 0 for failure</returns>
        [Description("Retrieves the size of a file")]
        [return: Description("1 for success; 0 for failure")]
        public int GetFileLength([Description("The complete path of the file")] string path, [Description("The file's length")] out int length)
        {
            try
            {
                var fileInf = new FileInfo(path);
                length = (int)fileInf.Length;
                LastError = string.Empty;
                return Success;
            }
            catch (Exception e)
            {
                LastError = e.Message;
                length = 0;
                return Failure;
            }
        }

        /// <summary>
        /// Writes to a file creating or overwriting it
        /// </summary>
        /// <param name="path">The complete path of the file</param>
        /// <param name="content">The content to be written</param>
        /// <returns>1 for success; 0 for failure</returns>
        [Description("Writes to a file creating or overwriting it")]
        [return: Description("1 for success; 0 for failure")]
        public int WriteTextToFile([Description("The complete path of the file")] string path, [Description("The content to be written")] string content)
        {
            return WriteTextToFile(path, content, FileMode.Create);
        }
        
        /// <summary>
        /// Shared by WriteTextToFile and AppendTextToFile. FileMode.Create truncates or creates the
        /// file, and FileMode.Append creates it or writes at its end.
        /// </summary>
        private int WriteTextToFile(string path, string content, FileMode fileMode)
        {
            try
            {
                using (var fileStream = new FileStream(path, fileMode, FileAccess.Write))
                {
                    // Written as UTF-8 with no byte order mark, as the readers' StreamReader reads it.
                    var byteArray = Encoding.UTF8.GetBytes(content);
                    fileStream.Write(byteArray, 0, byteArray.Length);
                }
                LastError = string.Empty;
                return Success;
            }
            catch (Exception e)
            {
                LastError = e.Message;
                return Failure;
            }
        }

        /// <summary>
        /// Appends to a file creating it if the file doesn't exist
        /// </summary>
        /// <param name="path">The complete path of the file</param>
        /// <param name="content">The content to be appended</param>
        /// <returns>1 for success; 0 for failure</returns>
        [Description("Appends to a file creating it if the file doesn't exist")]
        [return: Description("1 for success; 0 for failure")]
        public int AppendTextToFile([Description("The complete path of the file")] string path, [Description("The content to be appended")] string content)
        {
            return WriteTextToFile(path, content, FileMode.Append);
        }

        /// <summary>
        /// Creates a directory
        /// </summary>
        /// <param name="path">The complete path of the directory</param>
        /// <returns>1 for success; 0 for failure</returns>
        [Description("Creates a directory")]
        [return: Description("1 for success; 0 for failure")]
        public int CreateDirectory([Description("The complete path of the directory")] string path)
        {
            try
            {
                Directory.CreateDirectory(path);
                LastError = string.Empty;
                return Success;
            }
            catch (Exception e)
            {
                LastError = e.Message;
                return Failure;
            }
        }

        /// <summary>
        /// Deletes a file
        /// </summary>
        /// <param name="path">The complete path of the file</param>
        /// <returns>1 for success; 0 for failure</returns>
        [Description("Deletes a file")]
        [return: Description("1 for success; 0 for failure")]
        public int DeleteFile([Description("The complete path of the file")] string path)
        {
            try
            {
                File.Delete(path);
                LastError = string.Empty;
                return Success;
            }
            catch (Exception e)
            {
                LastError = e.Message;
                return Failure;
            }
        }

        /// <summary>
        /// Deletes a directory
        /// </summary>
        /// <param name="path">The complete path of the directory</param>
        /// <returns>1 for success; 0 for failure</returns>
        [Description("Deletes a directory")]
        [return: Description("1 for success; 0 for failure")]
        public int DeleteDirectory([Description("The complete path of the directory")] string path)
        {
            try
            {
                Directory.Delete(path);
                LastError = string.Empty;
                return Success;
            }
            catch (Exception e)
            {
                LastError = e.Message;
                return Failure;
            }
        }

        /// <summary>
        /// Verifies if a file exists
        /// </summary>
        /// <param name="path">The complete path of the file</param>
        /// <param name="exists">1 if exists; 0 if doesn't exist</param>
        /// <returns>1 for success; 0 for failure</returns>
        [Description("Verifies if a file exists")]
        [return: Description("1 for success; 0 for failure")]
        public int FileExists([Description("The complete path of the file")] string path, [Description("1 if exists; 0 if doesn't exist")] out int exists)
        {
            try
            {
                // File.Exists reports false rather than throwing for a bad or inaccessible path.
                // In that case the call still returns 1 with exists set to 0.
                exists = File.Exists(path) ? 1 : 0;
                LastError = string.Empty;
                return Success;
            }
            catch (Exception e)
            {
                exists = 0;
                LastError = e.Message;
                return Failure;
            }
        }

        /// <summary>
        /// Verifies if a directory exists
        /// </summary>
        /// <param name="path">The complete path of the directory</param>
        /// <param name="exists">1 if exists; 0 if doesn't exist</param>
        /// <returns>1 for success; 0 for failure</returns>
        [Description("Verifies if a directory exists")]
        [return: Description("1 for success; 0 for failure")]
        public int DirectoryExists([Description("The complete path of the directory")] string path, [Description("1 if exists; 0 if doesn't exist")] out int exists)
        {
            try
            {
                // Directory.Exists also reports false rather than throwing, so an unusable path
                // gives a return of 1 with exists set to 0.
                exists = Directory.Exists(path) ? 1 : 0;
                LastError = string.Empty;
                return Success;
            }
            catch (Exception e)
            {
                exists = 0;
                LastError = e.Message;
                return Failure;
            }
        }

        /// <summary>
        /// Copies a file
        /// </summary>
        /// <param name="sourcePath">The complete path of the source file</param>
        /// <param name="destPath">The complete path of the destination file</param>
        /// <param name="overwrite">Overwrite an existing file or not</param>
        /// <returns>1 for success; 0 for failure</returns>
        [Description("Copies a file")]
        [return: Description("1 for success; 0 for failure")]
        public int CopyFile([Description("The complete path of the source file")] string sourcePath, [Description("The complete path of the destination file")] string destPath, [Description("Overwrite an existing file or not")] bool overwrite)
        {
            try
            {
                File.Copy(sourcePath, destPath, overwrite);
                LastError = string.Empty;
                return Success;
            }
            catch (Exception e)
            {
                LastError = e.Message;
                return Failure;
            }
        }

        /// <summary>
        /// Moves a file
        /// </summary>
        /// <param name="sourcePath">The complete path of the source file</param>
        /// <param name="destPath">The complete path of the destination file</param>
        /// <param name="overwrite">Overwrite an existing file or not</param>
        /// <returns>1 for success; 0 for failure</returns>
        [Description("Moves a file")]
        [return: Description("1 for success; 0 for failure")]
        public int MoveFile([Description("The complete path of the source file")] string sourcePath, [Description("The complete path of the destination file")] string destPath, [Description("Overwrite an existing file or not")] bool overwrite)
        {
            try
            {
                // File.Move replaces an existing destination only when overwrite is set, and
                // leaves it in place when the source is missing.
                File.Move(sourcePath, destPath, overwrite);
                LastError = string.Empty;
                return Success;
            }
            catch (Exception e)
            {
                LastError = e.Message;
                return Failure;
            }
        }

        /// <summary>
        /// This function searchs for files in the given path
        /// </summary>
        /// <param name="folderPath">Root folder path to search in</param>
        /// <param name="searchPattern">Search pattern (e.g.: c*.txt)</param>
        /// <param name="includeSubfolders">Search in subfolders</param>
        /// <param name="searchResult">List of files complying with the search pattern</param>
        /// <returns>1 for success; 0 for failure</returns>
        [Description("This function searchs for files in the given path")]
        [return: Description("1 for success; 0 for failure")]
        public int SearchFiles([Description("Root folder path to search in")] string folderPath, [Description("Search pattern (e.g.: c*.txt)")] string searchPattern, [Description("Search in subfolders")] bool includeSubfolders, [Description("List of files complying with the search pattern")] out string[] searchResult)
        {
            try
            {
                // AllDirectories searches every level below folderPath, not only the immediate
                // subfolders.
                searchResult = Directory.GetFiles(folderPath, searchPattern, includeSubfolders ? SearchOption.AllDirectories : SearchOption.TopDirectoryOnly);

                LastError = string.Empty;
                return Success;
            }
            catch (Exception e)
            {
                searchResult = new string[1];
                LastError = e.Message;
                return Failure;
            }
        }

        /// <summary>
        /// This function searchs for files in the given path that contains the search string
        /// </summary>
        /// <param name="folderPath">Full path for the folder</param>
        /// <param name="searchPattern">Search pattern (e.g.: c*.txt)</param>
        /// <param name="includeSubfolders">Search in subfolders also</param>
        /// <param name="searchString">Searchs for the following string in files</param>
        /// <param name="searchStringIsRegex">SearchString is Regular Exptression</param>
        /// <param name="caseSensitive">Search is Case Sensitive</param>
        /// <param name="searchResult">List of files complying with the search pattern and the search string</param>
        /// <returns>1 for success; 0 for failure</returns>
        [Description("This function searchs for files in the given path that contains the search string")]
        [return: Description("1 for success; 0 for failure")]
        public int SearchInFiles([Description("Full path for the folder")] string folderPath, [Description("Search pattern (e.g.: c*.txt)")] string searchPattern, [Description("Search in subfolders also")] bool includeSubfolders, [Description("Searchs for the following string in files")] string searchString, [Description("SearchString is Regular Exptression")] bool searchStringIsRegex, [Description("Search is Case Sensitive")] bool caseSensitive, [Description("List of files complying with the search pattern and the search string")] out string[] searchResult)
        {
            try
            {
                List<string> files = new List<string>();
                
                foreach (string file in Directory.GetFiles(folderPath, searchPattern, includeSubfolders ? SearchOption.AllDirectories : SearchOption.TopDirectoryOnly))
                {
                    if (searchStringIsRegex)
                    {
                        // The whole file is loaded, so memory use grows with the size of the
                        // largest matching file.
                        var fileContent              = File.ReadAllText(file);
                        // With Multiline, ^ and $ match at each line break as well as at the start
                        // and end of the file.
                        var regexOptions             = System.Text.RegularExpressions.RegexOptions.Multiline;

                        if (!caseSensitive)
                            regexOptions = regexOptions | System.Text.RegularExpressions.RegexOptions.IgnoreCase;

                        // A new Regex is built for each file. An invalid pattern throws on the
                        // first file, which ends the whole search in the catch block.
                        var regex = new System.Text.RegularExpressions.Regex(searchString, regexOptions);

                        var match = regex.Match(fileContent);

                        if (match.Success)
                        {
                            files.Add(file);
                        }
                    }
                    else if ((!caseSensitive && File.ReadAllText(file).ToLower().Contains(searchString.ToLower())) ||
                        (caseSensitive && File.ReadAllText(file).Contains(searchString)))
                    {
                        files.Add(file);
                    }
                }

                searchResult = files.ToArray();
                
                LastError = string.Empty;
                return Success;
            }
            catch (Exception e)
            {
                searchResult = new string[1];
                LastError = e.Message;
                return Failure;
            }
        }  

        /// <summary>
        /// This function reads a file from the given path.
        /// </summary>
        /// <param name="path">The complete path of the fil</param>
        /// <param name="fileProperties">The file properties</param>
        /// <returns>The content of the file as a vector</returns>
        [Description("This function reads a file from the given path.")]
        [return: Description("The content of the file as a vector")]
        public int GetFileProperties([Description("The complete path of the fil")] string path, [Description("The file properties")] out string[,] fileProperties)
        {
            try
            {
                FileAttributes fileAttributes = File.GetAttributes(path);

                fileProperties   = new string[5, 2];
                fileProperties[0, 0] = "Create Date";
                fileProperties[0, 1]= File.GetCreationTime(path).ToString();
                fileProperties[1, 0] = "Last Modified Date";
                fileProperties[1, 1] = File.GetLastWriteTime(path).ToString();
                fileProperties[2, 0] = "Last Accessed Date";
                fileProperties[2, 1] = File.GetLastAccessTime(path).ToString();
                fileProperties[3, 0] = "Read Only";
                // Masking leaves either ReadOnly or no flags set, so the text stored is the flag
                // name or "0".
                fileProperties[3, 1] = (fileAttributes & FileAttributes.ReadOnly).ToString();
                fileProperties[4, 0] = "Hidden";
                // Likewise, this stores either "Hidden" or "0".
                fileProperties[4, 1] = (fileAttributes & FileAttributes.Hidden).ToString();

                LastError = string.Empty;
                return Success;
            }
            catch (Exception e)
            {
                fileProperties = new string[1, 1];
                LastError = e.Message;
                return Failure;
            }
        }
    }

    /// <summary>
    /// This class contains methods optimized to extract numeric data from delimited tabular data files, such as CSV files, to data types and dimensions supported by various TestShell products.
    /// </summary>
    [Description("This class contains methods optimized to extract numeric data from delimited tabular data files, such as CSV files, to data types and dimensions supported by various TestShell products.")]
    public class NumericFileReader : FileReader<double>
    {
        /// <summary>
        /// Parses with the current culture's number format. An empty item, for example between two
        /// adjacent delimiters, cannot be parsed and throws.
        /// </summary>
        protected override double Convert(string str)
        {
            double d;
            if (double.TryParse(str, out d))
            {
                return d;
            }
            throw new ArgumentException(string.Format("Unable to convert the given string to number: '{0}'", str));
        }

        /// <summary>
        /// Extracts a specific row from a delimited tabular data file
        /// </summary>
        /// <param name="filePath">The complete path of the file</param>
        /// <param name="rowDelimiter">A string that delimits the rows in the file</param>
        /// <param name="columnDelimiter">A string that delimits the columns in the file</param>
        /// <param name="rowIndex">The zero-based index of the requested row</param>
        /// <param name="columnStartIndex">The zero-based index of the first column from which to extract values for the row</param>
        /// <param name="columnEndIndex">The zero-based index of the last column to extract; or -1 to extract to the end of the row</param>
        /// <returns>A array of numbers with the values of the cells in the extracted row</returns>
        [Description("Extracts a specific row from a delimited tabular data file")]
        [return: Description("A array of numbers with the values of the cells in the extracted row")]
        public override double[] ExtractRowFromFile([Description("The complete path of the file")] string filePath, [Description("A string that delimits the rows in the file")] string rowDelimiter, [Description("A string that delimits the columns in the file")] string columnDelimiter, [Description("The zero-based index of the requested row")] int rowIndex, [Description("The zero-based index of the first column from which to extract values for the row")] int columnStartIndex, [Description("The zero-based index of the last column to extract; or -1 to extract to the end of the row")] int columnEndIndex)
        {
            return InternalExtractRowFromFile(filePath, rowDelimiter, columnDelimiter, rowIndex, columnStartIndex, columnEndIndex);
        }

        /// <summary>
        /// Extracts a specific column from a delimited tabular data file
        /// </summary>
        /// <param name="filePath">The complete path of the file</param>
        /// <param name="rowDelimiter">A string that delimits the rows in the file</param>
        /// <param name="columnDelimiter">A string that delimits the columns in the file</param>
        /// <param name="columnIndex">The zero-based index of the requested column</param>
        /// <param name="rowStartIndex">The zero-based index of the first row from which to extract values for the column</param>
        /// <param name="rowEndIndex">The zero-based index of last row to extract; or -1 to extract to the end of the column</param>
        /// <returns>An array of numbers with the values of the cells in the extracted column</returns>
        [Description("Extracts a specific column from a delimited tabular data file")]
        [return: Description("An array of numbers with the values of the cells in the extracted column")]
        public override double[] ExtractColumnFromFile([Description("The complete path of the file")] string filePath, [Description("A string that delimits the rows in the file")] string rowDelimiter, [Description("A string that delimits the columns in the file")] string columnDelimiter, [Description("The zero-based index of the requested column")] int columnIndex, [Description("The zero-based index of the first row from which to extract values for the column")] int rowStartIndex, [Description("The zero-based index of last row to extract; or -1 to extract to the end of the column")] int rowEndIndex)
        {
            return InternalExtractColumnFromFile(filePath, rowDelimiter, columnDelimiter, columnIndex, rowStartIndex, rowEndIndex);
        }

        /// <summary>
        /// Converts the delimited text in a file to an array of numbers
        /// </summary>
        /// <param name="filePath">The complete path of the file</param>
        /// <param name="delimiter">A string that delimits the items in the file</param>
        /// <returns>An array of numbers</returns>
        [Description("Converts the delimited text in a file to an array of numbers")]
        [return: Description("An array of numbers")]
        public override double[] ExtractFileToArray([Description("The complete path of the file")] string filePath, [Description("A string that delimits the items in the file")] string delimiter)
        {
            return InternalExtractFileToArray(filePath, delimiter);
        }

        /// <summary>
        /// Extracts a two-dimensional array of numbers from a file
        /// </summary>
        /// <param name="filePath">The complete path of the file</param>
        /// <param name="rowDelimiter">A string that delimits the rows in the file</param>
        /// <param name="columnDelimiter">A string that delimits the columns in the file</param>
        /// <param name="rowStartIndex">The zero-based index of the first row to extract</param>
        /// <param name="rowEndIndex">The zero-based index of the last row to extract; or -1 to extract to the end of the column</param>
        /// <param name="columnStartIndex">The zero-based index of the first column to extract</param>
        /// <param name="columnEndIndex">The zero-based index of the last column to extract; or -1 to extract to the end of the row</param>
        /// <returns>A two-dimensional array of numbers</returns>
        [Description("Extracts a two-dimensional array of numbers from a file")]
        [return: Description("A two-dimensional array of numbers")]
        public override double[,] ExtractFileTo2DArray([Description("The complete path of the file")] string filePath, [Description("A string that delimits the rows in the file")] string rowDelimiter, [Description("A string that delimits the columns in the file")] string columnDelimiter, [Description("The zero-based index of the first row to extract")] int rowStartIndex, [Description("The zero-based index of the last row to extract; or -1 to extract to the end of the column")] int rowEndIndex, [Description("The zero-based index of the first column to extract")] int columnStartIndex, [Description("The zero-based index of the last column to extract; or -1 to extract to the end of the row")] int columnEndIndex)
        {
            return InternalExtractFileTo2DArray(filePath, rowDelimiter, columnDelimiter, rowStartIndex, rowEndIndex, columnStartIndex, columnEndIndex);
        }
    }

    /// <summary>
    /// Base class for classes that extract files to data types and dimensions supported by various TestShell products.
    /// </summary>
    public abstract class FileReader<T>
    {
        /// <summary>
        /// Used only to read the file and turn a read failure into an ApplicationException carrying
        /// its error text.
        /// </summary>
        readonly FileSystem m_FileSystem = new FileSystem();

        /// <summary>
        /// Converts a string object to the specified type
        /// </summary>
        /// <param name="str">A string object to convert</param>
        /// <returns>The converted value</returns>
        protected abstract T Convert(string str);

        /// <summary>
        /// Extract specific row from a tabular data file
        /// </summary>
        /// <param name="filePath">The complete path of the file</param>
        /// <param name="rowDelimiter">String that delimits the rows in the content of the file</param>
        /// <param name="columnDelimiter">String that delimits the columns in the content of the file</param>
        /// <param name="rowIndex">The zero-based index of the requested row</param>
        /// <param name="columnStartIndex">The zero-based index to start column inside the row</param>
        /// <param name="columnEndIndex">The zero-based index of end column or -1 to indicate till the end of the row</param>
        /// <returns>Array of the extracted row</returns>
        [Description("Extract specific row from a tabular data file")]
        [return: Description("Array of the extracted row")]
        public abstract T[] ExtractRowFromFile([Description("The complete path of the file")] string filePath, [Description("String that delimits the rows in the content of the file")] string rowDelimiter, [Description("String that delimits the columns in the content of the file")] string columnDelimiter, [Description("The zero-based index of the requested row")]int rowIndex, [Description("The zero-based index to start column inside the row")] int columnStartIndex, [Description("The zero-based index of end column or -1 to indicate till the end of the row")] int columnEndIndex);

        /// <summary>
        /// Extract specific column from tabular data file
        /// </summary>
        /// <param name="filePath">The complete path of the file</param>
        /// <param name="rowDelimiter">String that delimits the rows in the content of the file</param>
        /// <param name="columnDelimiter">String that delimits the columns in the content of the file</param>
        /// <param name="columnIndex">The zero-based index of the requested column</param>
        /// <param name="rowStartIndex">The zero-based index to start row inside the column</param>
        /// <param name="rowEndIndex">The zero-based index of end row or -1 to indicate till the end of the column</param>
        /// <returns>Array of the extracted column</returns>
        [Description("Extract specific column from tabular data file")]
        [return: Description("Array of the extracted column")]
        public abstract T[] ExtractColumnFromFile([Description("The complete path of the file")] string filePath, [Description("String that delimits the rows in the content of the file")] string rowDelimiter, [Description("String that delimits the columns in the content of the file")] string columnDelimiter, [Description("The zero-based index of the requested column")] int columnIndex, [Description("The zero-based index to start row inside the column")] int rowStartIndex, [Description("The zero-based index of end row or -1 to indicate till the end of the column")] int rowEndIndex);

        /// <summary>
        /// Convert the content of a file to an array of items
        /// </summary>
        /// <param name="filePath">The complete path of the file</param>
        /// <param name="delimiter">String that delimit the items in the content of a file</param>
        /// <returns>Array of items of the specified</returns>
        [Description("Convert the content of a file to an array of items")]
        [return: Description("Array of items of the specified")]
        public abstract T[] ExtractFileToArray([Description("The complete path of the file")] string filePath, [Description("String that delimit the items in the content of a file")] string delimiter);

        /// <summary>
        /// Extract specific two dimension array from the content of a file
        /// </summary>
        /// <param name="filePath">The complete path of the file</param>
        /// <param name="rowDelimiter">String that delimits the rows in the content of the file</param>
        /// <param name="columnDelimiter">String that delimits the columns in the content of the file</param>
        /// <param name="rowStartIndex">The zero-based index to start row</param>
        /// <param name="rowEndIndex">The zero-based index of end row or -1 to indicate till the end</param>
        /// <param name="columnStartIndex">The zero-based index to start column</param>
        /// <param name="columnEndIndex">The zero-based index of end column or -1 to indicate till the end</param>
        /// <returns>Two dimension array that extracted</returns>
        [Description("Extract specific two dimension array from the content of a file")]
        [return: Description("Two dimension array that extracted")]
        public abstract T[,] ExtractFileTo2DArray([Description("The complete path of the file")] string filePath, [Description("String that delimits the rows in the content of the file")] string rowDelimiter, [Description("String that delimits the columns in the content of the file")] string columnDelimiter, [Description("The zero-based index to start row")] int rowStartIndex, [Description("The zero-based index of end row or -1 to indicate till the end")] int rowEndIndex, [Description("The zero-based index to start column")] int columnStartIndex, [Description("The zero-based index of end column or -1 to indicate till the end")] int columnEndIndex);

        /// <summary>
        /// The file is read once before parsing, so a missing or unreadable file fails with the
        /// file system's error message before the arguments are checked.
        /// </summary>
        protected T[] InternalExtractRowFromFile(string filePath, string rowDelimiter, string columnDelimiter, int rowIndex, int columnStartIndex, int columnEndIndex)
        {
            string content;
            if (m_FileSystem.ReadTextFromFile(filePath, out content) == 0)
            {
                throw new ApplicationException(m_FileSystem.LastError);
            }
            CheckRange(columnStartIndex, "columnStartIndex", columnEndIndex, "columnEndIndex");
            CheckDelimiter(rowDelimiter, "rowDelimiter");
            CheckDelimiter(columnDelimiter, "columnDelimiter");
            // The same index is passed as both start and end, so exactly one row is in range.
            var rows = ExtractToLinkListOfLinkList(filePath, rowDelimiter, columnDelimiter, rowIndex, rowIndex, columnStartIndex, columnEndIndex, false);
            var rowSize = (rows.Count > 0) ? rows.First().Count : 0;
            // With a fixed columnEndIndex, the row must hold exactly the requested number of
            // columns. For columns 2 to 4 that is 3 values, otherwise the call throws.
            CheckResultRange(columnStartIndex, columnEndIndex, rowSize, "columnEndIndex");
            return rows.ElementAt(0).ToArray();
        }

        private void CheckDelimiter(string delimiter, string parameterName)
        {
            if (string.IsNullOrEmpty(delimiter))
            {
                throw new ArgumentException(string.Format("{0} can't be empty", parameterName), parameterName);
            }
        }

        /// <summary>
        /// The file read succeeds or throws here, before the range and delimiter checks below.
        /// </summary>
        protected T[] InternalExtractColumnFromFile(string filePath, string rowDelimiter, string columnDelimiter, int columnIndex, int rowStartIndex, int rowEndIndex)
        {
            string content;
            if (m_FileSystem.ReadTextFromFile(filePath, out content) == 0)
            {
                throw new ApplicationException(m_FileSystem.LastError);
            }
            CheckRange(rowStartIndex, "rowStartIndex",  rowEndIndex, "rowEndIndex");
            CheckDelimiter(rowDelimiter, "rowDelimiter");
            CheckDelimiter(columnDelimiter, "columnDelimiter");
            // With is2Dimension set to false, a single list is reused for every row. Each in-range
            // row adds its one value to it, so the first list holds the whole column.
            var rows = ExtractToLinkListOfLinkList(filePath, rowDelimiter, columnDelimiter, rowStartIndex, rowEndIndex, columnIndex, columnIndex, false);
            // This is the number of values collected in the column. With rows 1 to 3 requested and
            // no row missing the column, it is 3.
            var rowSize = (rows.Count > 0) ? rows.First().Count : 0;
            CheckResultRange(rowStartIndex, rowEndIndex, rowSize, "rowEndIndex");
            return rows.ElementAt(0).ToArray();
        }

        protected T[] InternalExtractFileToArray(string filePath, string delimiter)
        {
            var retVal = new LinkedList<T>();
            using (var fileStream = new FileStream(filePath, FileMode.Open, FileAccess.Read))
            {
                var fileSize = fileStream.Length;
                using (var streamReader = new StreamReader(fileStream))
                {
                    var fileContent = string.Empty;
                    long position = 0;
                    // The file is read in 10-char blocks, so an item and its delimiter can be
                    // split across reads. The unfinished tail is carried over in fileContent.
                    var buffer = new char[10];
                    while (position < fileSize)
                    {
                        var read = streamReader.ReadBlock(buffer, 0, 10);
                        if (read == 0)
                        {
                            break;
                        }
                        var str = fileContent + new string(buffer, 0, read);
                        fileContent = string.Empty;

                        int i = 0;
                        //
                        // Loop until reaches end of string and it's not the end of file
                        //
                        while (i < str.Length)
                        {
                            //
                            // Find next item and add string to linked list and move cursor
                            //
                            var index = str.IndexOf(delimiter, i);
                            if (index < 0)
                            {
                                // No delimiter remains in this block, so the rest is kept and
                                // joined to the start of the next block.
                                fileContent = str.Substring(i);
                                break;
                            }
                            var currentItem = str.Substring(i, index - i);
                            retVal.AddLast(Convert(currentItem));
                            // The delimiter can be longer than one char, so the cursor skips its
                            // full length.
                            i = index + delimiter.Length;
                        }
                        position = position + read;
                    }
                    //
                    // Add the last string
                    //
                    if (!string.IsNullOrEmpty(fileContent))
                    {
                        retVal.AddLast(Convert(fileContent));
                    }
                    streamReader.Close();
                }
                fileStream.Close();
            }
            return retVal.ToArray();
        }

        /// <summary>
        /// Arguments are checked before the file is opened, so bad indexes or delimiters throw
        /// without touching the file.
        /// </summary>
        protected T[,] InternalExtractFileTo2DArray(string filePath, string rowDelimiter, string columnDelimiter, int rowStartIndex, int rowEndIndex, int columnStartIndex, int columnEndIndex)
        {
            CheckRange(rowStartIndex, "rowStartIndex", rowEndIndex, "rowEndIndex");
            CheckRange(columnStartIndex, "columnStartIndex", columnEndIndex, "columnEndIndex");
            CheckDelimiter(rowDelimiter, "rowDelimiter");
            CheckDelimiter(columnDelimiter, "columnDelimiter");
            LinkedList<LinkedList<T>> rows = ExtractToLinkListOfLinkList(filePath, rowDelimiter, columnDelimiter, rowStartIndex, rowEndIndex, columnStartIndex, columnEndIndex, true);
            // The width of the grid is taken from the first extracted row. Every other row must
            // match it, as checked below.
            var columnSize = (rows.Count > 0) ? rows.First().Count : 0;
            CheckResultRange(rowStartIndex, rowEndIndex, rows.Count, "rowEndIndex");
            CheckResultRange(columnStartIndex, columnEndIndex, columnSize, "columnEndIndex");
            // A file with no rows in range gives a 0 by 0 array.
            var retVal = new T[rows.Count, columnSize];
            var i = 0;
            foreach (var row in rows)
            {
                // Ragged rows, for example rows with 3 and 2 values in range, cannot fill a
                // rectangular array, so they throw.
                if (row.Count != columnSize)
                {
                    throw new ApplicationException("unable to extract the content of the file to two dimension array");
                }
                var j = 0;
                foreach (var column in row)
                {
                    retVal[i, j] = column;
                    ++j;
                }
                ++i;
            }
            return retVal;
        }

        /// <summary>
        /// This is a streaming splitter that reads 2000 chars at a time and keeps only the cells
        /// inside both ranges. With is2Dimension set, it returns one list per row. Without it,
        /// every kept cell goes into a single shared list.
        /// </summary>
        private LinkedList<LinkedList<T>> ExtractToLinkListOfLinkList(string filePath, string rowDelimiter, string columnDelimiter, int rowStartIndex, int rowEndIndex, int columnStartIndex, int columnEndIndex, bool is2Dimension)
        {
            var retVal = new LinkedList<LinkedList<T>>();
            int row = 0;
            int column = 0;
            using (var fileStream = new FileStream(filePath, FileMode.Open, FileAccess.Read))
            {
                var currentRow = new LinkedList<T>();

                var fileSize = fileStream.Length;
                using (var streamReader = new StreamReader(fileStream))
                {
                    // Tracks the widest row seen so far, counted in cells.
                    var maxRowSize = 0;
                    var fileContent = string.Empty;
                    long position = 0;
                    var bufferSize = 2000;
                    var buffer = new char[bufferSize];
                    // Records whether the last chunk processed ended in a column delimiter. That
                    // means one more, empty, cell still has to be emitted after the loop.
                    var endWithColumnDelimiter = false;
                    while (position < fileSize)
                    {
                        var read = streamReader.ReadBlock(buffer, 0, bufferSize);
                        if (read == 0)
                        {
                            break;
                        }
                        var str = fileContent + new string(buffer, 0, read);
                        fileContent = string.Empty;

                        int j = 0; // used for search
                        // The next row break is located first, so it can be compared with the next
                        // column break and the nearer one ends the current cell.
                        var nextRowDelimiterIndex = str.IndexOf(rowDelimiter, 0);
                        var foundNextRowDelimiter = nextRowDelimiterIndex > -1;
                        //
                        // Loop until reaches end of string and it's not the end of file
                        //
                        while (j < str.Length)
                        {
                            var isRowDelimiter = false;
                            //
                            // Find next item and add string to linked list and move cursor
                            //
                            var index = str.IndexOf(columnDelimiter, j);
                            //
                            // If read could be finished in the middle of an item
                            //
                            if (index < 0 && !foundNextRowDelimiter)
                            {
                                fileContent = str.Substring(j);
                                break;
                            }
                            //
                            // Check next row is the first to find
                            //
                            if (foundNextRowDelimiter)
                            {
                                // A row break before the next column break, or with no column
                                // break left, ends both the cell and the row.
                                if (nextRowDelimiterIndex < index || index == -1)
                                {
                                    index = nextRowDelimiterIndex;
                                    isRowDelimiter = true;
                                }
                            }
                            //
                            // Is item in range to add to row
                            //
                            if (IsInRange(column, columnStartIndex, columnEndIndex) && IsInRange(row, rowStartIndex, rowEndIndex))
                            {
                                var currentItem = str.Substring(j, index - j);
                                currentRow.AddLast(Convert(currentItem));
                                //
                                // It's a new row, add it at once in case the file stream read doesn't complete the row, the previous rows are already added
                                //
                                if (currentRow.Count == 1)
                                {
                                    retVal.AddLast(currentRow);
                                }
                            }
                            //
                            // Item column extraction done, can set row start new
                            //
                            column++;
                            // A row delimiter also ends the current cell, so the cell count goes
                            // up by one before the row count.
                            if (isRowDelimiter)
                            {
                                if (IsInRange(row, rowStartIndex, rowEndIndex))
                                {
                                    // Only in 2D mode does each row get a fresh list. Otherwise
                                    // the shared list keeps collecting, which is how a column is
                                    // built up.
                                    if (is2Dimension)
                                    {
                                        //
                                        // Create a new row to change the row size (items size), it doesn't get added to array since is handled on column size > 0
                                        //
                                        currentRow = new LinkedList<T>();
                                    }
                                }
                                // The cursor moves past the whole row delimiter, which may be
                                // several chars long, such as "\r\n".
                                j = index + rowDelimiter.Length; // for next read

                                nextRowDelimiterIndex = str.IndexOf(rowDelimiter, j); // for next read
                                foundNextRowDelimiter = nextRowDelimiterIndex > -1;
                                //
                                // Move to next row
                                //
                                row++; 
                                //
                                // Save row max size
                                //
                                if (maxRowSize < column)
                                {
                                    maxRowSize = column;
                                }
                                //
                                // Set number of columns to zero for next row
                                //
                                column = 0;
                                // A rowEndIndex of -1 means no upper row bound. Otherwise scanning
                                // stops for this block once the row count passes rowEndIndex.
                                if (rowEndIndex == -1 || row <= rowEndIndex)
                                {
                                    endWithColumnDelimiter = str.EndsWith(columnDelimiter);
                                    continue;
                                }
                                //
                                // We are past the row range, no need to continue to split
                                //
                                break;
                            }
                            // The cursor skips the full column delimiter to reach the next cell.
                            j = index + columnDelimiter.Length; // for next read

                            //
                            // For end of file, if the last char is delimiter, the last column is without a value, so check for empty line
                            //
                            endWithColumnDelimiter = str.EndsWith(columnDelimiter);
                        }
                        position = position + read; // read will be always the amount of buffersize except the end of file
                    }
                    //
                    // Add the last items of file where no delimiter exist to close the file content
                    //
                    if (endWithColumnDelimiter || !string.IsNullOrEmpty(fileContent))
                    {
                        if (IsInRange(column, columnStartIndex, columnEndIndex) && IsInRange(row, rowStartIndex, rowEndIndex))
                        {
                            currentRow.AddLast(Convert(fileContent));
                            //
                            // In case the file end with a column delimiter, it means one more column to zero and the current row is empty so just add it again
                            //
                            if (currentRow.Count == 1)
                            {
                                retVal.AddLast(currentRow);
                            }
                        }
                    }
                    streamReader.Close();
                }
                fileStream.Close();
            }
            return retVal;
        }

        /// <summary>
        /// This applies only when an explicit end index was given. The size must equal the
        /// inclusive span. For a start of 2 and an end of 4, actualSize must be 3.
        /// </summary>
        private static void CheckResultRange(int startIndex, int endIndex, int actualSize, string parameterName)
        {
            if (endIndex > -1 && actualSize != (1 + endIndex - startIndex))
            {
                throw new ArgumentOutOfRangeException(parameterName);
            }
        }

        /// <summary>
        /// A start index must be 0 or more, and an end index must be -1 or at least the start
        /// index. For example, 3 to 1 is rejected, and 3 to -1 means from 3 to the end.
        /// </summary>
        private static void CheckRange(int startIndex, string firstParameterName, int endIndex, string secondParameterName)
        {
            if (startIndex < 0)
            {
                throw new ArgumentOutOfRangeException(firstParameterName);
            }
            if (endIndex < -1)
            {
                throw new ArgumentOutOfRangeException(secondParameterName);
            }
            if (endIndex != -1 && startIndex > endIndex)
            {
                throw new ArgumentException(string.Format("'{0}' is not greater than or equals '{1}'", secondParameterName, firstParameterName));
            }
        }

        /// <summary>
        /// The range is inclusive on both ends, and an endIndex of -1 leaves it open-ended. For a
        /// range of 1 to 3, the indexes 1, 2 and 3 are in range.
        /// </summary>
        private static bool IsInRange(int currentIndex, int startIndex, int endIndex)
        {
            return currentIndex >= startIndex && (endIndex == -1 || !(currentIndex > endIndex));
        }
    }
}
