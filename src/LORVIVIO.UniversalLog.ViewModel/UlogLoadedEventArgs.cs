using System;
using System.Collections.Generic;

namespace LORVIVIO.UniversalLog.ViewModel
{
    /// <summary>
    /// Event arguments for the Loaded Ulog event.
    /// </summary>
    public class UlogLoadedEventArgs : EventArgs
    {
        /// <summary>
        /// Constructor simply takes the filepaths that were opened.
        /// </summary>
        /// <param name="filepaths"></param>
        public UlogLoadedEventArgs(IList<string> filepaths)
        {
            // This keeps the caller's list itself. OpenFiles passes only the files opened by that
            // call, not every loaded file.
            Filepaths = filepaths;
        }
        /// <summary>
        /// Implements the filepaths that were opened.
        /// </summary>
        public IList<string> Filepaths { get; private set; }
    }
} // LORVIVIO.UniversalLog.ViewModel namespace
