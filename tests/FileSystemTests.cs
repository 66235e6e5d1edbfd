/*
 * Checks FileSystem's file and folder operations in a fresh temporary folder. Each method returns
 * 1 on success and 0 on failure, and hands results back through out parameters. A yes-or-no answer
 * such as whether a file exists comes back as its own 1 or 0 out value, and LastError holds the
 * last failure's message.
 */
using System.IO;
using System.Linq;
using Xunit;

namespace ValraLor.API.FileSystem.Tests
{
    public class FileSystemTests : TempFolder
    {
        private readonly FileSystem _fileSystem = new FileSystem();

        [Fact]
        public void TextIsWrittenAppendedAndReadWholeFromAnIndexAndByCount()
        {
            string path = PathOf("a.txt");
            Assert.Equal(1, _fileSystem.WriteTextToFile(path, "hello"));
            Assert.Equal(1, _fileSystem.AppendTextToFile(path, " world"));

            Assert.Equal(1, _fileSystem.ReadTextFromFile(path, out string whole));
            Assert.Equal("hello world", whole);
            // Start index 6 skips "hello " and reads to the end.
            Assert.Equal(1, _fileSystem.ReadTextFromFile(path, 6, out string tail));
            Assert.Equal("world", tail);
            // Index 2 and count 3 take the chars at 2, 3 and 4 of "hello world".
            Assert.Equal(1, _fileSystem.ReadTextFromFile(path, 2, 3, out string part));
            Assert.Equal("llo", part);
            Assert.Equal(1, _fileSystem.GetFileLength(path, out int length));
            // "hello" plus " world" is 11 chars.
            Assert.Equal(11, length);

            // The accented letter and euro sign show that writing and reading agree on the
            // encoding.
            Assert.Equal(1, _fileSystem.WriteTextToFile(path, "née €"));
            _fileSystem.ReadTextFromFile(path, out whole);
            Assert.Equal("née €", whole);
        }

        [Fact]
        public void BinaryReadGivesOneCharPerByte()
        {
            string path = PathOf("a.bin");
            File.WriteAllBytes(path, new byte[] { 0, 65, 200, 255 });
            Assert.Equal(1, _fileSystem.ReadBinaryFromFile(path, out string data));
            // Each byte becomes one char with the same code, 200 as U+00C8 and 255 as U+00FF, with
            // no text decoding.
            Assert.Equal("\0A\u00c8\u00ff", data);
        }

        [Fact]
        public void FoldersAndFilesAreCreatedTestedAndDeleted()
        {
            string folder = PathOf("sub/deeper");
            string file = Path.Combine(folder, "a.txt");
            // One call creates both levels of sub/deeper.
            Assert.Equal(1, _fileSystem.CreateDirectory(folder));
            // The return value says the call worked; exists carries the answer.
            Assert.Equal(1, _fileSystem.DirectoryExists(folder, out int exists));
            Assert.Equal(1, exists);
            _fileSystem.WriteTextToFile(file, "x");
            Assert.Equal(1, _fileSystem.FileExists(file, out exists));
            Assert.Equal(1, exists);

            Assert.Equal(1, _fileSystem.DeleteFile(file));
            _fileSystem.FileExists(file, out exists);
            Assert.Equal(0, exists);
            Assert.Equal(1, _fileSystem.DeleteDirectory(folder));
            _fileSystem.DirectoryExists(folder, out exists);
            Assert.Equal(0, exists);
        }

        [Fact]
        public void CopyAndMoveRefuseAnExistingTargetUnlessOverwriting()
        {
            string a = PathOf("a.txt"), b = PathOf("b.txt"), c = PathOf("c.txt");
            File.WriteAllText(a, "A");
            File.WriteAllText(b, "B");

            // Without overwrite, an existing target makes the copy fail and b stays "B".
            Assert.Equal(0, _fileSystem.CopyFile(a, b, false));
            Assert.Equal("B", File.ReadAllText(b));
            Assert.Equal(1, _fileSystem.CopyFile(a, b, true));
            Assert.Equal("A", File.ReadAllText(b));
            Assert.Equal(1, _fileSystem.CopyFile(a, c, false));
            Assert.Equal("A", File.ReadAllText(c));

            File.WriteAllText(a, "A2");
            Assert.Equal(0, _fileSystem.MoveFile(a, b, false));
            // With overwrite, the move replaces b and removes a.
            Assert.Equal(1, _fileSystem.MoveFile(a, b, true));
            Assert.Equal("A2", File.ReadAllText(b));
            Assert.False(File.Exists(a));
            // a is gone now, so the move fails even with overwrite and b is untouched.
            Assert.Equal(0, _fileSystem.MoveFile(a, b, true));
            Assert.Equal("A2", File.ReadAllText(b));
        }

        [Fact]
        public void SearchFilesMatchesThePatternWithAndWithoutSubfolders()
        {
            Directory.CreateDirectory(PathOf("sub"));
            foreach (string name in new[] { "c1.txt", "x.txt", "sub/c2.txt", "sub/c3.log" })
            {
                File.WriteAllText(PathOf(name), name);
            }

            // Without subfolders only c1.txt matches: x.txt fails the pattern and sub is not
            // searched.
            Assert.Equal(1, _fileSystem.SearchFiles(Dir, "c*.txt", false, out string[] found));
            Assert.Equal(new[] { PathOf("c1.txt") }, found);
            Assert.Equal(1, _fileSystem.SearchFiles(Dir, "c*.txt", true, out found));
            Assert.Equal(new[] { PathOf("c1.txt"), PathOf("sub/c2.txt") }, found.OrderBy(f => f));
        }

        [Fact]
        public void SearchInFilesMatchesPlainTextInEitherCaseAndRegex()
        {
            Directory.CreateDirectory(PathOf("sub"));
            File.WriteAllText(PathOf("one.txt"), "Hello World");
            File.WriteAllText(PathOf("two.txt"), "hello there");
            File.WriteAllText(PathOf("sub/three.txt"), "first\nWorld 42");

            // The fifth argument selects regex matching and the sixth case-sensitive matching; in
            // that case only one.txt holds "Hello".
            Assert.Equal(1, _fileSystem.SearchInFiles(Dir, "*.txt", false, "Hello", false, true, out string[] found));
            Assert.Equal(new[] { PathOf("one.txt") }, found);
            _fileSystem.SearchInFiles(Dir, "*.txt", false, "HELLO", false, false, out found);
            Assert.Equal(new[] { PathOf("one.txt"), PathOf("two.txt") }, found.OrderBy(f => f));
            // "World 42" is the second line of three.txt, so ^ must match just after the line
            // break.
            _fileSystem.SearchInFiles(Dir, "*.txt", true, @"^world \d+$", true, false, out found);
            Assert.Equal(new[] { PathOf("sub/three.txt") }, found);
            // Case-sensitive, "^world" misses "World".
            _fileSystem.SearchInFiles(Dir, "*.txt", true, "^world", true, true, out found);
            Assert.Empty(found);
        }

        [Fact]
        public void FilePropertiesListDatesAndFlags()
        {
            // On Unix-like systems .NET reports a name starting with a dot as Hidden, which row 4
            // expects.
            string path = PathOf(".hidden");
            File.WriteAllText(path, "x");
            File.SetAttributes(path, FileAttributes.ReadOnly);
            Assert.Equal(1, _fileSystem.GetFileProperties(path, out string[,] properties));
            // Five rows in this order, each with the label in column 0 and its value in column 1.
            Assert.Equal(new[] { "Create Date", "Last Modified Date", "Last Accessed Date", "Read Only", "Hidden" }, Enumerable.Range(0, 5).Select(i => properties[i, 0]));
            // Dates appear as DateTime.ToString gives them in the current culture.
            Assert.Equal(File.GetLastWriteTime(path).ToString(), properties[1, 1]);
            Assert.Equal("ReadOnly", properties[3, 1]);
            Assert.Equal("Hidden", properties[4, 1]);
        }

        [Fact]
        public void AFailureReturnsZeroWithLastErrorAndTheNextSuccessClearsIt()
        {
            string missing = PathOf("missing.txt");
            Assert.Equal(0, _fileSystem.ReadTextFromFile(missing, out string text));
            // On failure the out string is empty, not null, and LastError names the path.
            Assert.Equal(string.Empty, text);
            Assert.Contains(missing, _fileSystem.LastError);

            Assert.Equal(1, _fileSystem.WriteTextToFile(missing, "x"));
            // A success clears the earlier LastError to empty.
            Assert.Equal(string.Empty, _fileSystem.LastError);
        }
    }
}
