using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using LORVIVIO.Base.Extensions;
using LORVIVIO.Base.Logging;
using LORVIVIO.Base.Logging.Universal;
using LORVIVIO.Editor;

namespace LORVIVIO.UniversalLog.ViewModel
{
    /// <summary>
    /// Owns the loaded files, the combined message list and one count view model per browsable log
    /// level.
    /// </summary>
    public class UniversalLogDataContext : NotifyPropertyChangedBase
    {
        /// <summary>
        /// Event fired when ulog(s) are loaded.
        /// </summary>
        public event EventHandler<UlogLoadedEventArgs> LoadedFiles;

        /// <summary>
        /// Event fired when ulog(s) are unloaded
        /// </summary>
        public event EventHandler UnloadedFiles;
        #region Fields

        /// <summary>
        /// <see cref="LoadedFileViewModels"/> private backing store.
        /// </summary>
        private ObservableCollection<UniversalLogFileViewModel> _loadedFilesViewModels;

        /// <summary>
        /// <see cref="AllMessages"/> private backing store.
        /// </summary>
        private List<UniversalLogMessageViewModel> _allMessages;

        /// <summary>
        /// <see cref="SelectedItems"/> private backing store.
        /// </summary>
        private IEnumerable<UniversalLogMessageViewModel> _selectedItems;

        /// <summary>
        /// <see cref="LogLevelCounts"/> private backing store.
        /// </summary>
        private IList<LogLevelCountViewModel> _logLevelCounts;
            
        #endregion // Fields
            
        #region Constructors
        /// <summary>
        /// Default constructor.
        /// </summary>
        public UniversalLogDataContext()
        {
            _loadedFilesViewModels = new ObservableCollection<UniversalLogFileViewModel>();
            _allMessages = new List<UniversalLogMessageViewModel>();
            _logLevelCounts = new List<LogLevelCountViewModel>();
            
            // fill up the log level count view models collection
            foreach (LogLevel level in Enum.GetValues(typeof (LogLevel)))
            {
                // Levels without a Browsable attribute get a counter; only those marked
                // Browsable(false) are left out.
                BrowsableAttribute browsableAtt = level.GetAttributeOfType<BrowsableAttribute>();
                if (browsableAtt == null || browsableAtt.Browsable)
                {
                    _logLevelCounts.Add(new LogLevelCountViewModel(level));   
                }
            }
        }
        #endregion //Constructors
        
        #region Properties
        /// <summary>
        /// Collection of all loaded log file viewmodels.
        /// </summary>
        public ObservableCollection<UniversalLogFileViewModel> LoadedFileViewModels
        {
            get { return _loadedFilesViewModels; }
        }

        /// <summary>
        /// Are any files loaded in the view models collection?
        /// </summary>
        public bool AnyFilesLoaded
        {
            get { return _loadedFilesViewModels.Any(); }
        }

        /// <summary>
        /// All loaded log messages in the timespan.
        /// </summary>
        public List<UniversalLogMessageViewModel> AllMessages
        {
            get { return _allMessages; }
            private set 
            {
                // update collection, if setter changed the value (i.e. a different collection), notify for
                // refresh of the log level counts.
                if (SetProperty(ref _allMessages, value, "AllMessages"))
                {
                    // This only runs when a different list instance is assigned. Every caller here
                    // passes a new list, so totals recompute after each open, refresh or close.
                    UpdateTotalCounts();   
                }
            }
        }

        /// <summary>
        /// Multi-selection from the master list.
        /// </summary>
        public IEnumerable<UniversalLogMessageViewModel> SelectedItems
        {
            get { return _selectedItems; }
            set { _selectedItems = value; }
        }

        /// <summary>
        /// Collection of log level counts
        /// </summary>
        public IList<LogLevelCountViewModel> LogLevelCounts
        {
            get { return _logLevelCounts; }
        }

        #endregion // Properties

        #region Methods

        /// <summary>
        /// Open all selected log files and add them to the collection.
        /// </summary>
        /// <param name="filepath"></param>
        public void OpenFiles(IEnumerable<string> filepaths, bool merge)
        {
            // A new list is built rather than adding to AllMessages, so the setter sees a new
            // instance and refreshes the totals.
            List<UniversalLogMessageViewModel> newAllMessageCollection = new List<UniversalLogMessageViewModel>();

            if (!merge)
            {
                // Without merge the file list is cleared first, so every requested path is opened
                // again, including paths already loaded.
                LoadedFileViewModels.Clear();
            }
            else
            {
                // Merging keeps the previous messages ahead of the messages from newly opened
                // files.
                newAllMessageCollection.AddRange(AllMessages);
            }

            // Find the files in the filepath collection that actually need to be opened (the view model may already exist).
            IList<string> notOpenedFiles = filepaths.Except(_loadedFilesViewModels.Select(item => item.Filepath)).ToList();
            IList<string> openedFiles = new List<string>();
            try
            {
                // Except returns distinct items, so a path requested twice is opened once.
                foreach (string file in notOpenedFiles)
                {
                    UniversalLogFileViewModel vm = new UniversalLogFileViewModel(file);
                    // OpenFile throws for a missing path before the view model is added, so a
                    // failed file leaves no entry. The exception ends the loop and reaches the
                    // caller after the finally block.
                    vm.OpenFile();

                    _loadedFilesViewModels.Add(vm);
                    newAllMessageCollection.AddRange(vm.Messages);
                    // Only files opened in this call are recorded, so LoadedFiles says nothing
                    // about files kept from a merge.
                    openedFiles.Add(file);
                }
            }
            finally
            {
                // Publish the files opened so far, also when one of them could not be opened.
                AllMessages = newAllMessageCollection;

                if ( LoadedFiles != null )
                {
                    LoadedFiles(this, new UlogLoadedEventArgs(openedFiles));
                }

                // AnyFilesLoaded has no setter, so its change is announced by hand after the
                // collection changes.
                NotifyPropertyChanged("AnyFilesLoaded");
            }
        }

        /// <summary>
        /// Refreshes all the currently open files.
        /// </summary>
        public void RefreshFiles()
        {
            List<UniversalLogMessageViewModel> newAllMessagesCollection = new List<UniversalLogMessageViewModel>();
            foreach (UniversalLogFileViewModel vm in LoadedFileViewModels)
            {
                // RefreshFile does not check that the file still exists. A vanished or unreadable
                // file becomes a single parse error message.
                vm.RefreshFile();
                newAllMessagesCollection.AddRange(vm.Messages);
            }

            // Refreshing raises no LoadedFiles event.
            AllMessages = newAllMessagesCollection;
        }

        /// <summary>
        /// Saves all loaded messages to a single log file.
        /// </summary>
        /// <param name="filepath"></param>
        public bool SaveFile (string filepath)
        {
            IDictionary<string, IList<UniversalLogFileBufferedMessage>> messages =
                new Dictionary<string, IList<UniversalLogFileBufferedMessage>>();
             
            foreach (UniversalLogMessageViewModel vm in AllMessages)
            {
                string systemContext = vm.SystemContext;
                // Messages in the default context are grouped under their source file name without
                // extension, e.g. "C:\logs\build.ulog" becomes "build", so messages from different
                // files stay in separate groups.
                if (systemContext == UniversalLogFile.DEFAULT_CONTEXT)
                {
                    systemContext = Path.GetFileNameWithoutExtension(vm.FilePath);
                }

                if (!messages.ContainsKey(systemContext))
                {
                    messages[systemContext] = new List<UniversalLogFileBufferedMessage>();
                }
                // Within each group, messages keep their AllMessages order.
                messages[systemContext].Add(vm.BufferedMessage);
            }

            // Only the transform and the write are guarded. Any failure there is reported as
            // false, and the exception itself is dropped.
            try
            {
                XDocument xmlDoc = UniversalLogFile.TransformToXDocument(messages);
                xmlDoc.Save(filepath);
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>
        /// Close all open log files.
        /// </summary>
        public void CloseAllFiles()
        {
            _loadedFilesViewModels.Clear();
            // Assigning an empty list resets every total count to zero.
            AllMessages = new List<UniversalLogMessageViewModel>();

            if ( UnloadedFiles != null )
            {
                UnloadedFiles(this, EventArgs.Empty);
            }

            NotifyPropertyChanged("AnyFilesLoaded");
        }

        /// <summary>
        /// Check through all items and check to see if items with the specified
        /// log level exist.
        /// </summary>
        /// <param name="level">Level to check for items with.</param>
        /// <returns></returns>
        public bool ContainsItemsWithLogLevel(LogLevel level)
        {
            // This matches the exact level only, unlike the counters, which also count Error under
            // ToolError.
            return AllMessages.Any(item => item.Level == level);
        }

        #endregion // Methods
            
        #region Log Level Count Methods

        /// <summary>
        /// Refresh total counts for log levels.
        /// This updates the number of total items of each log level.
        /// </summary>
        private void UpdateTotalCounts()
        {
            foreach (LogLevelCountViewModel logLevelCount in _logLevelCounts)
            {
                int count = 0;
                foreach (UniversalLogMessageViewModel message in AllMessages)
                {
                    // Error messages are also counted under ToolError, and ProfileEnd messages
                    // under ProfileStart, so one message can add to two counters. Example: with
                    // both counters present, 2 Error and 1 ToolError messages give Error 2 and
                    // ToolError 3.
                    if ( message.Level == logLevelCount.Level || 
                        ( message.Level==LogLevel.Error && logLevelCount.Level==LogLevel.ToolError )
                        || (message.Level == LogLevel.ProfileEnd && logLevelCount.Level == LogLevel.ProfileStart) )
                    {
                        count++;
                    }
                }

                logLevelCount.TotalCount = count;
            }
        }

        /// <summary>
        /// Update log level counts based on the builtview model of all currently visible messages.
        /// </summary>
        public void UpdateVisibleCounts(IEnumerable vms)
        {
            foreach (LogLevelCountViewModel logLevelCount in _logLevelCounts)
            {
                int count = 0;
                // Items that are not message view models are skipped.
                foreach (UniversalLogMessageViewModel message in vms.OfType<UniversalLogMessageViewModel>() )
                {
                    // This must match the rule in UpdateTotalCounts; otherwise AllVisible compares
                    // counts taken by different rules.
                    if (message.Level == logLevelCount.Level ||
                        (message.Level == LogLevel.Error && logLevelCount.Level == LogLevel.ToolError)
                        || (message.Level == LogLevel.ProfileEnd && logLevelCount.Level == LogLevel.ProfileStart))
                    {
                        count++;
                    }
                }

                logLevelCount.VisibleCount = count;
            }
        }

        #endregion
    } // UniversalLogDataContext
} // LORVIVIO.UniversalLog.ViewModel namespace
