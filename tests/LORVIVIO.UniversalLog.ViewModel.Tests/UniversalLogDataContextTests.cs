/*
 * Tests UniversalLogDataContext by writing small .ulog XML files, and one .ulogzip, into a temp
 * folder, opening them and checking messages, load events, level counts, refreshing and saving.
 * xUnit creates a new instance for each test, so every test gets its own folder and context, and
 * Dispose deletes the folder with its contents.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using LORVIVIO.Base.Logging;
using LORVIVIO.Base.Logging.Universal;
using LORVIVIO.UniversalLog.ViewModel;
using Xunit;

namespace LORVIVIO.UniversalLog.ViewModel.Tests
{
    public class UniversalLogDataContextTests : IDisposable
    {
        /// <summary>
        /// A GUID folder name keeps instances from sharing files.
        /// </summary>
        private readonly string _folder = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString());
        private readonly UniversalLogDataContext _context = new UniversalLogDataContext();

        public UniversalLogDataContextTests()
        {
            Directory.CreateDirectory(_folder);
        }

        public void Dispose()
        {
            Directory.Delete(_folder, true);
        }

        /// <summary>
        /// Builds one message element; the timestamp is a fixed UTC instant plus second seconds,
        /// written in round-trip "o" form so it parses back as UTC. The text goes in unescaped, so
        /// callers write XML entities themselves.
        /// </summary>
        private static string Message(string level, string text, int second = 0, string context = "Main")
        {
            return String.Format("<message level=\"{0}\" context=\"{1}\" timestamp=\"{2:o}\">{3}</message>",
                level, context, new DateTime(2026, 12, 1, 10, 0, 0, DateTimeKind.Utc).AddSeconds(second), text);
        }

        /// <summary>
        /// Overwrites any file of the same name, which lets a test change a log in place before
        /// refreshing.
        /// </summary>
        private string WriteLog(string name, params string[] elements)
        {
            string path = Path.Combine(_folder, name);
            File.WriteAllText(path, "<ulog>" + String.Concat(elements) + "</ulog>");
            return path;
        }

        /// <summary>
        /// Always writes a.ulog and opens it with merge off, replacing whatever was loaded.
        /// </summary>
        private IList<UniversalLogMessageViewModel> Open(params string[] elements)
        {
            _context.OpenFiles(new[] { WriteLog("a.ulog", elements) }, false);
            return _context.AllMessages;
        }

        [Fact]
        public void OpenFilesReadsMessagesAndReportsLoadedPaths()
        {
            // The warning sits in a context element, so its system context is that element's name
            // and its context attribute becomes MessageContext; the info message outside any
            // context gets DEFAULT_CONTEXT.
            string path = WriteLog("first.ulog",
                "<context name=\"TextureBuild\">", Message("Warning", "Texture is larger", 0, "Converter"), "</context>",
                Message("Info", "started", 1));
            IList<string> loaded = null;
            _context.LoadedFiles += (sender, args) => loaded = args.Filepaths;

            _context.OpenFiles(new[] { path }, false);

            Assert.True(_context.AnyFilesLoaded);
            Assert.Equal(new[] { path }, loaded);
            UniversalLogMessageViewModel warning = _context.AllMessages[0];
            Assert.Equal(LogLevel.Warning, warning.Level);
            Assert.Equal("TextureBuild", warning.SystemContext);
            Assert.Equal("Converter", warning.MessageContext);
            Assert.Equal("Texture is larger", warning.Message);
            // Timestamps are stored as UTC and shown in local time.
            Assert.Equal(new DateTime(2026, 12, 1, 10, 0, 0, DateTimeKind.Utc).ToLocalTime(), warning.LocalTimestamp);
            Assert.Equal("first.ulog", warning.FileContext);
            Assert.Equal(UniversalLogFile.DEFAULT_CONTEXT, _context.AllMessages[1].SystemContext);
        }

        [Fact]
        public void MergeKeepsLoadedFilesAndSkipsPathsAlreadyOpen()
        {
            string first = WriteLog("first.ulog", Message("Info", "one"));
            string second = WriteLog("second.ulog", Message("Info", "two"));
            _context.OpenFiles(new[] { first }, false);
            IList<string> loaded = null;
            // Subscribed after the first open, so only the merge's report is captured.
            _context.LoadedFiles += (sender, args) => loaded = args.Filepaths;

            _context.OpenFiles(new[] { first, second }, true);

            // Only the newly opened path is reported, and first.ulog's message is not read twice.
            Assert.Equal(new[] { second }, loaded);
            Assert.Equal(new[] { "one", "two" }, _context.AllMessages.Select(m => m.Message));
            Assert.Equal(2, _context.LoadedFileViewModels.Count);
        }

        [Fact]
        public void OpenFilesReadsEveryLogOfAZip()
        {
            string path = Path.Combine(_folder, "logs.ulogzip");
            using (ZipArchive archive = ZipFile.Open(path, ZipArchiveMode.Create))
            {
                archive.CreateEntryFromFile(WriteLog("a.ulog", Message("Info", "one")), "a.ulog");
                archive.CreateEntryFromFile(WriteLog("b.ulog", Message("Warning", "two")), "b.ulog");
            }

            _context.OpenFiles(new[] { path }, false);

            Assert.Equal(new[] { "one", "two" }, _context.AllMessages.Select(m => m.Message));
            // Messages from a zip take the zip's name as file context, not their entry names.
            Assert.All(_context.AllMessages, m => Assert.Equal("logs.ulogzip", m.FileContext));
        }

        /// <summary>
        /// Truncated XML and a level that is no LogLevel member both fail to read; either way the
        /// file yields one ToolException message whose system context names the file.
        /// </summary>
        [Theory]
        [InlineData("<ulog><message")]
        [InlineData("<ulog><message level=\"Loud\" context=\"Main\" timestamp=\"2026-12-01T10:00:00Z\">x</message></ulog>")]
        public void UnreadableFileGivesOneParsingErrorMessage(string content)
        {
            string path = Path.Combine(_folder, "bad.ulog");
            File.WriteAllText(path, content);

            _context.OpenFiles(new[] { path }, false);

            UniversalLogMessageViewModel error = Assert.Single(_context.AllMessages);
            Assert.Equal(LogLevel.ToolException, error.Level);
            Assert.Equal("File Parsing Error: bad.ulog", error.SystemContext);
        }

        [Fact]
        public void OpeningAMissingPathThrowsAndKeepsTheFilesOpenedBeforeIt()
        {
            Open(Message("Info", "old"));
            string second = WriteLog("second.ulog", Message("Info", "two"));
            IList<string> loaded = null;
            _context.LoadedFiles += (sender, args) => loaded = args.Filepaths;

            // The missing path comes second: afterwards second.ulog is loaded and reported, and
            // a.ulog is gone because merge was off.
            Assert.Throws<FileNotFoundException>(() =>
                _context.OpenFiles(new[] { second, Path.Combine(_folder, "missing.ulog") }, false));

            Assert.Equal(new[] { second }, loaded);
            Assert.Equal(new[] { second }, _context.LoadedFileViewModels.Select(vm => vm.Filepath));
            Assert.Equal(new[] { "two" }, _context.AllMessages.Select(m => m.Message));
        }

        [Fact]
        public void RefreshFilesRereadsChangedFiles()
        {
            Open(Message("Info", "old"));
            // Rewrites a.ulog with one more message; refreshing reads it again, so the counts
            // follow too.
            WriteLog("a.ulog", Message("Info", "old"), Message("Warning", "new"));

            _context.RefreshFiles();

            Assert.Equal(new[] { "old", "new" }, _context.AllMessages.Select(m => m.Message));
            Assert.Equal(1, _context.LogLevelCounts.Single(c => c.Level == LogLevel.Warning).TotalCount);
        }

        [Fact]
        public void SaveFileWritesAllMessagesIntoOneLog()
        {
            string first = WriteLog("first.ulog", Message("Info", "a &amp;amp; b"));
            string second = WriteLog("second.ulog",
                "<context name=\"Build\">", Message("ProfileStart", "Build", 0, "Converter"), Message("ProfileEnd", "", 5), "</context>");
            _context.OpenFiles(new[] { first, second }, false);
            string saved = Path.Combine(_folder, "saved.ulog");

            Assert.True(_context.SaveFile(saved));
            // A target in a folder that does not exist gives false instead of an exception.
            Assert.False(_context.SaveFile(Path.Combine(_folder, "missing", "saved.ulog")));

            // Anonymous objects compare by value, so this checks level, context, text and time of
            // each message.
            var expected = _context.AllMessages.Select(m => new { m.Level, m.MessageContext, m.Message, m.LocalTimestamp }).ToList();
            _context.OpenFiles(new[] { saved }, false);
            Assert.Equal(expected, _context.AllMessages.Select(m => new { m.Level, m.MessageContext, m.Message, m.LocalTimestamp }));
            // The message that stood outside any context comes back under its file's name,
            // "first", while Build keeps its name.
            Assert.Equal(new[] { "first", "Build", "Build" }, _context.AllMessages.Select(m => m.SystemContext));
        }

        [Fact]
        public void CloseAllFilesEmptiesTheLists()
        {
            Open(Message("Info", "one"));
            bool unloaded = false;
            _context.UnloadedFiles += (sender, args) => unloaded = true;

            _context.CloseAllFiles();

            Assert.True(unloaded);
            Assert.False(_context.AnyFilesLoaded);
            Assert.Empty(_context.AllMessages);
            Assert.Empty(_context.LoadedFileViewModels);
            // The per-level entries remain after closing, each with a zero total.
            Assert.All(_context.LogLevelCounts, c => Assert.Equal(0, c.TotalCount));
        }

        [Fact]
        public void LogLevelCountsCountTotalAndVisibleMessages()
        {
            IList<UniversalLogMessageViewModel> messages = Open(Message("Info", "i"), Message("Error", "e"),
                Message("ToolError", "t"), Message("ProfileStart", "p"), Message("ProfileEnd", "", 1));

            // Error and ProfileEnd have no entry of their own: Error counts as ToolError and
            // ProfileEnd as ProfileStart, giving totals 1, 0, 2, 0, 2.
            Assert.Equal(new[] { LogLevel.Info, LogLevel.Warning, LogLevel.ToolError, LogLevel.ToolException, LogLevel.ProfileStart },
                _context.LogLevelCounts.Select(c => c.Level).ToArray());
            Assert.Equal(new[] { 1, 0, 2, 0, 2 }, _context.LogLevelCounts.Select(c => c.TotalCount));
            Assert.True(_context.ContainsItemsWithLogLevel(LogLevel.Error));
            Assert.False(_context.ContainsItemsWithLogLevel(LogLevel.Warning));

            // Only Info and Error are visible: ToolError shows 1 of 2 and ProfileStart 0 of 2.
            // AllVisible holds when visible equals total, so empty levels such as Warning count as
            // all visible.
            _context.UpdateVisibleCounts(messages.Take(2).ToList());

            Assert.Equal(new[] { 1, 0, 1, 0, 0 }, _context.LogLevelCounts.Select(c => c.VisibleCount));
            Assert.Equal(new[] { true, true, false, true, false }, _context.LogLevelCounts.Select(c => c.AllVisible));
        }

        [Fact]
        public void MessagesAreDecodedAndLongMessagesTruncated()
        {
            string longText = String.Join("\n", Enumerable.Range(0, 150));
            // The text is escaped twice: XML parsing undoes one layer and the view model is
            // expected to decode the entities left.
            IList<UniversalLogMessageViewModel> messages = Open(Message("Warning", "a &amp;lt; b &amp;amp; &amp;quot;c&amp;quot;", 0, "Converter"),
                Message("Info", longText));

            Assert.Equal("a < b & \"c\"", messages[0].Message);
            // CopyText joins the local timestamp, the bracketed level, the message context, " - "
            // and the decoded message.
            Assert.Equal(messages[0].LocalTimestamp + "[Warning]:Converter - a < b & \"c\"", messages[0].CopyText);
            string[] lines = messages[1].Message.Split(new[] { Environment.NewLine }, StringSplitOptions.None);
            Assert.Equal(102, lines.Length);
            Assert.Equal("99", lines[99]);
            Assert.Equal("<<message longer than 100 lines was truncated>>", lines[101]);
        }

        [Fact]
        public void EmptyProfileEndsTellHowLongTheirProfileTook()
        {
            // Empty profile ends close the latest open start, like a stack, and report its name
            // and duration. "kept" has text, stays as is and still closes Named; the end at 84
            // closes Inner from second 1 (83 s); the end at 3723 closes Outer from 0; the last
            // finds no start left.
            IList<UniversalLogMessageViewModel> messages = Open(Message("ProfileStart", "Outer"),
                Message("ProfileStart", "Inner", 1), Message("ProfileStart", "Named", 2), Message("ProfileEnd", "kept", 3),
                Message("ProfileEnd", "", 84), Message("ProfileEnd", "", 3723), Message("ProfileEnd", "", 3724));

            Assert.Equal("kept", messages[3].Message);
            Assert.Equal("Inner took: 1m 23.000s", messages[4].Message);
            Assert.Equal("Outer took: 1h 02m 03.000s", messages[5].Message);
            Assert.Equal("Unmatched profile end", messages[6].Message);
        }
    }
}
