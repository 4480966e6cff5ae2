/*
 * Takes log paths from the command line, removes one optional "--save PATH" pair, and opens each
 * remaining path into one UniversalLogDataContext. It then prints every message with its file and
 * system context, then each per-level total. It saves the merged messages only when a save path
 * was given.
 */
using System;
using System.Collections.Generic;
using System.IO;
using LORVIVIO.UniversalLog.ViewModel;

namespace LORVIVIO.UniversalLog.Example
{
    /// <summary>
    /// Opens and merges .ulog / .ulogzip files, prints their messages and log level counts, and optionally saves
    /// them into one .ulog.
    /// </summary>
    public static class Program
    {
        public static int Main(string[] args)
        {
            List<string> paths = new List<string>(args);
            string savePath = null;
            int saveIndex = paths.IndexOf("--save");
            // A trailing "--save" with no path after it fails this check and stays in the list, to
            // be opened as a path.
            if (saveIndex >= 0 && saveIndex + 1 < paths.Count)
            {
                savePath = paths[saveIndex + 1];
                paths.RemoveRange(saveIndex, 2);
            }
            if (paths.Count == 0)
            {
                Console.WriteLine("usage: LORVIVIO.UniversalLog.Example FILE.ulog|FILE.ulogzip [...] [--save PATH]");
                return 1;
            }

            UniversalLogDataContext dataContext = new UniversalLogDataContext();
            try
            {
                for (int i = 0; i < paths.Count; i++)
                {
                    // One path per call: the first (i = 0) replaces whatever is loaded and every
                    // later call merges, so "a.ulog b.ulog" ends with both loaded.
                    dataContext.OpenFiles(new[] { paths[i] }, i > 0);
                }
            }
            catch (FileNotFoundException ex)
            {
                Console.WriteLine(ex.Message);
                return 1;
            }

            foreach (UniversalLogMessageViewModel message in dataContext.AllMessages)
            {
                Console.WriteLine("{0} {1} {2}", message.FileContext, message.SystemContext, message.CopyText);
            }
            foreach (LogLevelCountViewModel count in dataContext.LogLevelCounts)
            {
                Console.WriteLine("{0}: {1}", count.Level, count.TotalCount);
            }
            if (savePath != null)
            {
                Console.WriteLine(dataContext.SaveFile(savePath) ? "Saved " + savePath : "Could not save " + savePath);
            }
            return 0;
        }
    }
} // LORVIVIO.UniversalLog.Example namespace
