using LORVIVIO.Base.Extensions;
using LORVIVIO.Base.Logging;
using LORVIVIO.Editor;
using System.Windows;
using System.Windows.Media.Imaging;

namespace LORVIVIO.UniversalLog.ViewModel
{
    /// <summary>
    /// ViewModel for a unique log level entry (visible and non-visible count)
    /// </summary>
    public class LogLevelCountViewModel : NotifyPropertyChangedBase
    {
        /// <summary>
        /// private field for <see cref="Level"/>
        /// </summary>
        private LogLevel _level;
        
        /// <summary>
        /// Private field for <see cref="VisibleCount"/> property
        /// </summary>
        private int _visibleCount;

        /// <summary>
        /// Private field for <see cref="TotalCount"/> property
        /// </summary>
        private int _totalCount;

        /// <summary>
        /// Counts start at zero, so a new counter reports AllVisible until the totals are set.
        /// </summary>
        public LogLevelCountViewModel(LogLevel level)
        {
            _level = level;
        }

        public LogLevel Level
        {
            get { return _level; }
        }

        public BitmapSource Icon
        {
            get
            {
                return _level.GetDisplayIcon();
            }
        }

        public int VisibleCount
        {
            get { return _visibleCount; }
            set
            {
                // AllVisible is derived from both counts, so its change notification is raised
                // together with either count.
                SetProperty(ref _visibleCount, value, "VisibleCount", "AllVisible");
            }
        }

        public int TotalCount
        {
            get { return _totalCount; }
            set
            {
                SetProperty(ref _totalCount, value, "TotalCount", "AllVisible");
            }
        }

        /// <summary>
        /// This is also true when both counts are zero, meaning no messages of this level exist.
        /// </summary>
        public bool AllVisible
        {
            get { return (VisibleCount == TotalCount); }
        }
    }
} // LORVIVIO.UniversalLog.ViewModel namespace
