using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using ZenriVel.DotNetShared.OS.Interfaces;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Logging.Abstractions;
using NReco.Logging.File;

namespace ZenriVel.DotNetShared
{
    /// <summary>
    /// Provides a factory for creating and managing logger instances tailored to the RALLEREX system, including log file
    /// location discovery and configuration.
    /// </summary>
    /// <remarks>The RALLEREXLogFactory is designed to centralize logger creation and ensure that logs are
    /// consistently written to a designated location with appropriate file rolling and size management. Only one
    /// instance should be created per application run. Use this class to obtain ILoggerFactory instances and to locate the most
    /// recent log file for diagnostics or troubleshooting. Thread safety is not guaranteed.</remarks>
    public class RALLEREXLogFactory
    {
        /// <summary>
        /// A new instance of the shared ILoggerFactory. This is the main logger for the application.
        /// </summary>
        public ILoggerFactory LogFactory { get; }

        /// <summary>
        /// Set on every call to Create and never read or cleared in this class.
        /// </summary>
        private static bool isCreated;
        /// <summary>
        /// Base cap per log file; doubled to 10,000,000 bytes when the minimum level is Debug or
        /// lower.
        /// </summary>
        private const long FileSizeLimitBytes = 5_000_000;
        private const int MaxRollingFiles = 3;
        private readonly string baseLogFile;

        private RALLEREXLogFactory(ILoggerFactory logFactory, string? logfile)
        {
            LogFactory = logFactory;
            baseLogFile = logfile;
        }

        /// <summary>
        /// Creates and configures a new instance of the logger factory for application logging.
        /// </summary>
        /// <remarks>Use this method to obtain a properly configured logger factory that writes logs to a
        /// central log file. Only one instance should be created per application run. This method does not throw
        /// exceptions during logger creation.</remarks>
        /// <param name="rallerexPath">An object that provides access to standardized directory paths for logging and related application files.
        /// Cannot be null.</param>
        /// <param name="minLevel">The minimum log level to capture. Only log entries with this severity level or higher will be recorded.</param>
        /// <returns>A RALLEREXLogFactory instance configured with a file logging provider at the specified minimum log
        /// level.</returns>
        public static RALLEREXLogFactory Create(ILORPath rallerexPath, LogLevel minLevel)
        {
            // Set before anything can fail, so it stays true even when a null logger factory is
            // returned.
            isCreated = true;

            try
            {
                string? executableFullName;

                try
                {
                    using Process currentProcess = Process.GetCurrentProcess();
                    // Prefers the full module path; falls back to the process name when there is
                    // no main module.
                    executableFullName = currentProcess.MainModule == null ? currentProcess.ProcessName : currentProcess.MainModule.FileName;
                }
                catch (Exception)
                {
                    //MainModule can fail in Dotnet 6 on Linux... just use the AppDomain clause. Seems to only be an issue in unit tests?
                    executableFullName = AppDomain.CurrentDomain.FriendlyName;
                }

                // Without an executable name no log file name can be built, so logging falls back
                // to a factory that discards everything.
                if (string.IsNullOrEmpty(executableFullName))
                {
                    return new RALLEREXLogFactory(new NullLoggerFactory(), null); //Don't return null - return something valid for safety!
                }

                string? logdir = rallerexPath.GetDirectoryOrDefault(PathIds.Logs);
                // The log file is named after the executable, e.g. "Show.exe" gives
                // "Show-trace.txt".
                string assyname = Path.GetFileNameWithoutExtension(executableFullName);

                //Create a logging factory for this app
                string? logfile = Path.Combine(logdir, assyname + "-trace.txt");
                // Example: at Debug the limit is 5,000,000 * 2 = 10,000,000 bytes per file, with
                // at most 3 rolled files.
                int fileSizeFactor = minLevel <= LogLevel.Debug ? 2 : 1; //Shared and Helios have items below Information, so allow more space owie
                return new RALLEREXLogFactory(LoggerFactory.Create(builder =>
                                      builder.AddFile(logfile, (fileLoggerOpts) =>
                                      {
                                          fileLoggerOpts.FileSizeLimitBytes = FileSizeLimitBytes * fileSizeFactor;
                                          fileLoggerOpts.MaxRollingFiles = MaxRollingFiles;
                                          // Overwrites rather than appends, so each run starts its
                                          // log from empty.
                                          fileLoggerOpts.Append = false; //false to start new file per-run
                                          fileLoggerOpts.MinLevel = minLevel;
                                      })
                                      .SetMinimumLevel(minLevel)), logfile);
            }
            catch (Exception)
            {
                // Any failure while building the file logger still yields a usable, non-null
                // factory that logs nothing.
                return new RALLEREXLogFactory(new NullLoggerFactory(), null); //Don't return null - return something valid for safety!
            }
        }

        /// <summary>
        /// Returns the full path to the most recently modified log file associated with the base log file.
        /// </summary>
        /// <remarks>This method searches for files in the same directory as the base log file that match
        /// its naming pattern. If multiple files are found, the most recently written file is returned. If the
        /// directory does not exist or no matching files are found, the base log file path is returned. The method does
        /// not guarantee that the length of the returned log file will not change between time of return and the next
        /// log.</remarks>
        public string? GetNewestLogfile()
        {
            // A null-logger factory has no file, so there is nothing to find.
            if (string.IsNullOrEmpty(baseLogFile))
            {
                return null;
            }
            string? dir = Path.GetDirectoryName(baseLogFile);

            if (dir == null)
            {
                return null;
            }

            string? bestLogFile = null;

            //the log files are named basename-trace{nnn}.txt, with the base being unnumbered... search for that:
            string searchMask = Path.GetFileNameWithoutExtension(baseLogFile) + "*" + Path.GetExtension(baseLogFile);

            // A missing directory is treated as no matches, so the base path is returned.
            string[] files = Directory.Exists(dir) ? Directory.GetFiles(dir, searchMask, SearchOption.TopDirectoryOnly) : Array.Empty<string>();

            if (files.Length > 0)
            {
                // Rolled files share the base name plus a number, so the one most recently written
                // is the active log.
                bestLogFile = files.Select(fName => new FileInfo(fName)).OrderByDescending(fInfo => fInfo.LastWriteTime).First().FullName;
            }
            else
            {
                bestLogFile = baseLogFile;
            }
            return bestLogFile;
  
        }
    }
}
