/*
 * Loads one universal log file into a list of message view models, which the data context merges
 * into its combined message list. The file is either a single XML log or a .ulogzip archive of XML
 * logs. OpenFile checks that the path exists and then, like RefreshFile, replaces Messages with a
 * fresh load, which raises a change notification. The loaders catch every read or parse error and
 * turn the failing file into a ToolException message whose system context names the file. After
 * parsing, ProfileEnd messages with no text get one built from their matching ProfileStart and the
 * time between them.
 */
using System.IO;
using System.IO.Compression;
using System.Xml;
using System.Xml.Linq;
using LORVIVIO.Base.Extensions;
using LORVIVIO.Base.Logging;
using LORVIVIO.Base.Logging.Universal;
using LORVIVIO.Editor;
using System;
using System.Collections.Generic;
using System.Linq;

namespace LORVIVIO.UniversalLog.ViewModel
{
    public class UniversalLogFileViewModel : NotifyPropertyChangedBase
    {
        #region Properties

        /// <summary>
        /// Filepath private backing store.
        /// </summary>
        public string _filepath;

        /// <summary>
        /// <see cref="Messages"/> private backing store.
        /// </summary>
        private IList<UniversalLogMessageViewModel> _messages;

        /// <summary>
        /// Set only through the field in the constructor, so no change is raised for the first
        /// value; message view models read it for FilePath and FileContext.
        /// </summary>
        public string Filepath
        {
            get { return _filepath; }
            private set { SetProperty(ref _filepath, value, "Filepath"); }
        }

        /// <summary>
        /// Replaced as a whole list by OpenFile and RefreshFile; each element holds this instance
        /// as its parent.
        /// </summary>
        public IList<UniversalLogMessageViewModel> Messages
        {
            get { return _messages; }
            private set { SetProperty(ref _messages, value, "Messages"); }
        }

        #endregion // Properties

        #region Constructor(s)

        /// <summary>
        /// Public constructor, taking a filepath.
        /// </summary>
        /// <param name="filepath"></param>
        public UniversalLogFileViewModel(string filepath)
        {
            _filepath = filepath;
            // Starts empty so Messages is never null before OpenFile runs.
            _messages = new List<UniversalLogMessageViewModel>();
        }

        #endregion // Constructor(s)

        #region Public Functions

        /// <summary>
        /// Load file action.
        /// </summary>
        public void OpenFile()
        {
            // Only OpenFile checks existence; RefreshFile on a file removed since opening gets no
            // exception but a single parse-error message, because the loaders catch the failure.
            if (!System.IO.File.Exists(Filepath))
            {
                throw new FileNotFoundException("Unable to create a universal log view model from a path that doesn't exist.",
                    Filepath);
            }

            Messages = LoadFile(Filepath);
        }

        /// <summary>
        /// Refresh file action.
        /// </summary>
        public void RefreshFile()
        {
            Messages = LoadFile(Filepath);
        }

        /// <summary>
        /// Loads a logfile or zip file of logfiles.
        /// </summary>
        /// <returns></returns>
        private IList<UniversalLogMessageViewModel> LoadFile(string filepath)
        {
            string extension = Path.GetExtension(filepath);
            // Exact, case-sensitive match: any other extension, including the same one in
            // capitals, is read as a plain XML log.
            if (extension == ".ulogzip")
            {
                return LoadZipFile(filepath);
            }
            else
            {
                return LoadLogFile(filepath);
            }
        }
        
        #endregion // Public Functions

        #region Private Functions

        /// <summary>
        /// Reader settings that do not resolve external entities.
        /// </summary>
        /// <returns></returns>
        private static XmlReaderSettings CreateReaderSettings()
        {
            XmlReaderSettings settings = new XmlReaderSettings();
            // DTDs are accepted rather than rejected, and with the resolver set to null no
            // external resource they refer to is fetched.
            settings.DtdProcessing = DtdProcessing.Parse;
            settings.XmlResolver = null;
            return settings;
        }

        /// <summary>
        /// Load a zipped version of log files, ie, a universal-zip.
        /// </summary>
        /// <param name="filepath"></param>
        /// <returns></returns>
        private IList<UniversalLogMessageViewModel> LoadZipFile(string filepath)
        {
            IList<UniversalLogMessageViewModel> newMessages = new List<UniversalLogMessageViewModel>();
            try
            {
                using (ZipArchive archive = ZipFile.Open(filepath, ZipArchiveMode.Read ))
                {
                    // Every entry is read as its own XML log and its messages appended in archive
                    // order; for example, with three entries where the second fails to parse, the
                    // result is the first entry's messages followed by one error message, and the
                    // third entry is not read.
                    foreach (ZipArchiveEntry archiveFile in archive.Entries)
                    {
                        using (Stream archiveStream = archiveFile.Open())
                        using (XmlReader reader = XmlReader.Create(archiveStream, CreateReaderSettings()))
                        {
                            XDocument xmlDoc = XDocument.Load(reader);
                            newMessages.AddRange(ParseXDocument(xmlDoc));
                        }
                    }
                }

            }
            catch (Exception ex)
            {
                // Create an error message at the start of the loaded log.
                string systemContext = "File Parsing Error: " + Path.GetFileName(filepath);
                // One ToolException message with an empty message context, the exception text and
                // the current UTC time, which the message view model converts to local time.
                UniversalLogFileBufferedMessage bufferedMessage = new UniversalLogFileBufferedMessage(LogLevel.ToolException,
                    String.Empty, ex.Message, DateTime.UtcNow);
                newMessages.Add(new UniversalLogMessageViewModel(bufferedMessage, this, systemContext));
            }
            return newMessages;
        }

        /// <summary>
        /// Parse log file from path.
        /// </summary>
        /// <param name="filepath"></param>
        private IList<UniversalLogMessageViewModel> LoadLogFile(string filepath)
        {
            try
            {
                // On success the parsed messages are returned from inside the using block, so the
                // reader is closed on both paths.
                using (XmlReader reader = XmlReader.Create(filepath, CreateReaderSettings()))
                {
                    XDocument xmlDoc = XDocument.Load(reader);
                    return ParseXDocument(xmlDoc);
                }
            }
            catch (Exception ex)
            {
                // Create an error message at the start of the loaded log.
                string systemContext = "File Parsing Error: " + Path.GetFileName(filepath);
                // Any failure yields a list of exactly this one message, so the caller gets the
                // file with its error shown instead of an exception that would stop the loading of
                // further files.
                UniversalLogFileBufferedMessage bufferedMessage = new UniversalLogFileBufferedMessage(LogLevel.ToolException,
                    String.Empty, ex.Message, DateTime.UtcNow);
                IList<UniversalLogMessageViewModel> tempLogMessages = new List<UniversalLogMessageViewModel>();
                tempLogMessages.Add(new UniversalLogMessageViewModel(bufferedMessage, this, systemContext));
                return tempLogMessages;
            }
        }

        /// <summary>
        /// Parse an XDocument into log message view models.
        /// </summary>
        /// <param name="xmlDoc"></param>
        /// <returns></returns>
        private IList<UniversalLogMessageViewModel> ParseXDocument(XDocument xmlDoc)
        {
            IList<UniversalLogMessageViewModel> newLogMessageVMs = new List<UniversalLogMessageViewModel>();
            // Messages come grouped by system context; they are flattened in the dictionary's
            // enumeration order, each wrapped with this file as parent and its context key.
            IDictionary<string, IList<UniversalLogFileBufferedMessage>> messageLists = 
                UniversalLogFile.GetContextualisedMessageList(xmlDoc);
            foreach (KeyValuePair<string, IList<UniversalLogFileBufferedMessage>> systemContextPair in messageLists)
            {
                newLogMessageVMs.AddRange(
                    systemContextPair.Value.Select(
                        msg => new UniversalLogMessageViewModel(msg, this, systemContextPair.Key)));
            }

            // Determine nesting levels for profile start/ profile end messages.
            Stack<UniversalLogMessageViewModel> profileStartMessages = new Stack<UniversalLogMessageViewModel>();
            // A ProfileEnd is paired with the most recent unpaired ProfileStart; the stack spans
            // the whole flattened list, so a start left unpaired in one context can pair with an
            // end in a later context.
            foreach (UniversalLogMessageViewModel message in newLogMessageVMs)
            {
                if (message.Level == LogLevel.ProfileStart)
                {
                    profileStartMessages.Push(message);
                }
                else if (message.Level == LogLevel.ProfileEnd)
                {
                    // Not all profiles have saved messages; rather than changing the profiler we should work around
                    //  the esoteric edge case data here in the ViewModel.
                    if (String.IsNullOrEmpty(message.Message))
                    {
                        // Example: Start "A" at 10:00:00, Start "B" at 10:00:01, an empty End at
                        // 10:00:03 and an empty End at 10:00:05 give "B took: " with a two-second
                        // span, then "A took: " with five seconds, the span text coming from
                        // ToHumanReadableString.
                        if (profileStartMessages.Any())
                        {
                            UniversalLogMessageViewModel profileStart = profileStartMessages.Pop();
                            TimeSpan profileTime = (message.LocalTimestamp - profileStart.LocalTimestamp);
                            message.Message = String.Format("{0} took: {1}", profileStart.Message,
                                profileTime.ToHumanReadableString());
                        }
                        else
                        {
                            // An empty ProfileEnd with no start left on the stack gets a fixed
                            // text instead of staying blank.
                            message.Message = "Unmatched profile end";
                        }
                    }
                    else if (profileStartMessages.Any())
                    {
                        // An End that already has text keeps it but still consumes its start, so
                        // the ends that follow pair with the right starts.
                        profileStartMessages.Pop();
                    }
                }
            }
            // Profile end texts were written in place through the internal Message setter, which
            // raises a change notification for each.
            return newLogMessageVMs;
        }
        #endregion // Private Functions
    } // UniversalLogFileViewModel
} // LORVIVIO.UniversalLog.ViewModel namespace
