/*
 * Wraps one buffered log message for display, together with the file view model it came from and
 * the system context it was grouped under. The constructor computes the shown text and the local
 * timestamp once. The other properties read the buffered message, the parent file or these stored
 * values. Message can be replaced afterwards by the file view model, which fills in the texts of
 * profile end messages.
 */
using LORVIVIO.Base.Extensions;
using LORVIVIO.Base.Logging;
using LORVIVIO.Base.Logging.Universal;
using LORVIVIO.Editor;
using System.Linq;
using System.Windows;
using System.Windows.Media.Imaging;
using System.Text;
using System;
using System.IO;

namespace LORVIVIO.UniversalLog.ViewModel
{
    public class UniversalLogMessageViewModel : NotifyPropertyChangedBase
    {
        #region Fields

        /// <summary>
        /// Parent file; FilePath and FileContext read through it, so it must not be null.
        /// </summary>
        private UniversalLogFileViewModel _logViewModel;

        private UniversalLogFileBufferedMessage _bufferedMessage;

        /// <summary>
        /// Private <see cref="SystemContext"/> backing store.
        /// </summary>
        private string _systemContext;

        /// <summary>
        /// Private <see cref="Message"/> backing store.
        /// </summary>
        private string _formattedMessage;

        /// <summary>
        /// Private <see cref="LocalTimestamp"/> field.
        /// </summary>
        private DateTime _localTimestamp;
        
        /// <summary>
        /// Private <see cref="ShowDetails"/> field.
        /// </summary>
        private bool _showDetails;

        #endregion // Fields

        /// <summary>
        /// Default constructor.
        /// </summary>
        /// <param name="msg"></param>
        public UniversalLogMessageViewModel(UniversalLogFileBufferedMessage msg, 
            UniversalLogFileViewModel parent, string systemContext)
        {
            _bufferedMessage = msg;

            _logViewModel = parent;

            _systemContext = systemContext;

            // Decoded and possibly truncated at construction; msg.Message must not be null,
            // because DecodeMessage counts its characters.
            _formattedMessage = DecodeMessage(msg.Message);

            // Converted once here; LocalTimestamp, Ticks and CopyText all read this stored value.
            _localTimestamp = msg.Timestamp.ToLocalTime();
        }

        #region Properties

        public UniversalLogFileBufferedMessage BufferedMessage
        {
            get { return _bufferedMessage; }
        }

        public LogLevel Level
        {
            get { return BufferedMessage.Level; }
        }

        public string SystemContext
        {
            get { return _systemContext; }
        }

        public string MessageContext
        {
            get { return BufferedMessage.Context; }
        }

        public string FilePath
        {
            get { return _logViewModel.Filepath; }
        }

        public string FileContext
        {
            get { return System.IO.Path.GetFileName(FilePath); }
        }

        public string Message
        {
            get { return _formattedMessage; }
            internal set
            {
                SetProperty(ref _formattedMessage, value, "Message");
            }
        }

        /// <summary>
        /// log level icon for a universal log message.
        /// </summary>
        public BitmapSource IconBitmap
        {
            get { return Level.GetDisplayIcon(); }
        }

        /// <summary>
        /// Local (converted from UTC) timestamp.
        /// </summary>
        public DateTime LocalTimestamp
        {
            get { return _localTimestamp; }
        }

        /// <summary>
        /// Local (converted from UTC) timestamp in ticks.
        /// </summary>
        public long Ticks
        {
            // Ticks of the local time, so ordering by Ticks matches ordering by LocalTimestamp.
            get { return _localTimestamp.Ticks; }
        }

        public bool ShowDetails
        {
            get { return _showDetails; }
            set
            {
                SetProperty(ref _showDetails, value, "ShowDetails");
            }
        }

        public string CopyText
        {
            // For example, an Error with message context "Build" gives "<local time>[Error]:Build
            // - <message>", the time formatted by the current culture.
            get { return String.Format("{0}[{1}]:{2} - {3}",this.LocalTimestamp,this.Level, this.MessageContext,this.Message); }
        }

        #endregion // Properties

        #region Functions

        /// <param name="message"></param>
        /// <returns></returns>
        private string DecodeMessage(string message)
        {
            StringBuilder decodedMessage;

            // If the message is a mutli-line message we need to check if it is longer than 100 lines.
            if (message.Count(item => item == '\n') > 100)
            {
                decodedMessage = new StringBuilder();
                foreach (string line in message.Split('\n').Take(100))
                {
                    // AppendLine adds Environment.NewLine, so the kept lines end with that rather
                    // than with the original '\n'.
                    decodedMessage.AppendLine(line);
                }
                decodedMessage.AppendLine("...");
                decodedMessage.AppendFormat("<<message longer than {0} lines was truncated>>", 100);
            }
            else
            {
                decodedMessage = new StringBuilder(message);
            }

            // The five predefined XML entities are turned back into their characters; each Replace
            // runs over the whole builder, the truncation lines included.
            decodedMessage.Replace("&amp;", "&");
            decodedMessage.Replace("&lt;", "<");
            decodedMessage.Replace("&gt;", ">");
            decodedMessage.Replace("&apos;", "'");
            decodedMessage.Replace("&quot;", "\"");

            return decodedMessage.ToString();
        }

        #endregion // Functions
    } // UniversalLogMessageViewModel
} // LORVIVIO.UniversalLog.ViewModel namespace
