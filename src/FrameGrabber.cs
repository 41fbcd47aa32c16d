using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Threading;

namespace ZenriVel.DotNetShared
{
    /// <summary>
    /// Class for handle dynamic FrameGrabber class registration
    /// </summary>
    [System.Reflection.Obfuscation(Exclude = false, Feature = "preset(maximum)")]
    public class FrameGrabber
    {
        /// <summary>
        /// Singleton constructor
        /// </summary>
        private FrameGrabber()
        {
        }

        /// <summary>
        /// Built once on first read from the extensions registered so far; a Register call made
        /// after that first read is not reflected in the filter.
        /// </summary>
        string fileDialogFilter;

        readonly ConcurrentDictionary<string, SemaphoreSlim> movieFileLockDic = new ConcurrentDictionary<string, SemaphoreSlim>();

        /// <summary>
        /// Keys are lower-cased file extensions including the leading dot, as Path.GetExtension
        /// returns them, e.g. ".mp4".
        /// </summary>
        readonly ConcurrentDictionary<string, Type> frameGrabberDic = new();

        public string FileDialogFilter
        {
            get
            {
                if (fileDialogFilter == null)
                {
                    fileDialogFilter = FileUtils.ConvertExtensionsToWindowsFileFilter("Movie files", frameGrabberDic.Keys);
                }
                return fileDialogFilter;
            }
        }

        /// <summary>
        /// Register class that has IFrameGrabber implementation for files with specific file extensions
        /// </summary>
        /// <param name="fileExtenstion">file extension</param>
        /// <param name="frameGrabberType">class type to load</param>
        public void Register(string fileExtenstion, Type frameGrabberType)
        {
            // Types that do not implement IFrameGrabber are ignored without error.
            if (frameGrabberType.GetInterface("IFrameGrabber") != null)
            {
                // TryAdd keeps the first type registered for an extension; a later registration
                // for the same extension is dropped.
                frameGrabberDic.TryAdd(fileExtenstion.ToLower(), frameGrabberType);
            }
        }

        /// <summary>
        /// Create a IFrameGrabber based on file extension.
        /// </summary>
        /// <param name="filename"></param>
        /// <returns></returns>
        public OS.Interfaces.IFrameGrabber CreateFrameGrabber(string filename)
        {
            if (string.IsNullOrEmpty(filename))
            {
                throw new ArgumentException("Invalid file name", nameof(filename));
            }

            string fileExtension = Path.GetExtension(filename).ToLower();

            if (frameGrabberDic.TryGetValue(fileExtension, out var frameGrabberType))
            {
                // The registered type needs a public constructor taking the file name as its only
                // argument, or CreateInstance throws.
                if (Activator.CreateInstance(frameGrabberType, [filename]) is OS.Interfaces.IFrameGrabber frameGrabber)
                {
                    return frameGrabber;
                }
            }

            // Reached both for an unregistered extension and when the created object is not an
            // IFrameGrabber.
            throw new ArgumentException($"Cannot open movie files with extension '{fileExtension}'", nameof(filename));
        }

        /// <summary>
        /// Test loading of a file by trying to get frame zero
        /// </summary>
        /// <param name="filename">file name</param>
        /// <returns>true if first frame is able to be loaded</returns>
        public bool TestFile(string filename, CancellationToken token)
        {
            bool toReturn;
            OS.Interfaces.IFrameGrabber frameGrabber = null;

            // Any exception, including cancellation through the token, is reported as false rather
            // than thrown.
            try
            {
                frameGrabber = this.CreateFrameGrabber(filename);
                frameGrabber.Open(TimeSpan.Zero, token);
                toReturn = frameGrabber.GetFrameAt(0) != null;

            }
            catch (Exception)
            {
                toReturn = false;
            }
            finally
            {
                // Close runs even when Open or GetFrameAt failed, so a partly opened grabber is
                // still released.
                frameGrabber?.Close();
            }
            return toReturn;
        }

        /// <summary>
        /// One semaphore per exact filename string, created on first request and never removed;
        /// differently cased paths get separate locks.
        /// </summary>
        public SemaphoreSlim GetMovieFileLockObject(string filename) => movieFileLockDic.GetOrAdd(filename, _ => new SemaphoreSlim(1, 1));

        public static FrameGrabber Instance { get; } = new FrameGrabber();
    }
}
