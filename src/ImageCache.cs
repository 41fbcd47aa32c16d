/*
 * Keeps decoded images in memory under string keys, in two kinds of entry. Embedded entries come
 * from AddEmbeddedEntry or MakeEmbedded under names starting with "*", and are never evicted or
 * checked against disk. File entries are added by GetFile under their path, stamped with the
 * file's write time and an access value from ImageCounter. They are evicted by lowest access value
 * once 25 are held, and purged by Validate when the file changes or disappears. Clear, Validate
 * and eviction dispose the entries' bitmaps.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.IO;
using System.Linq;
using System.Threading;
using Microsoft.Extensions.Logging;

namespace ZenriVel.DotNetShared
{
    /// <summary>
    /// Caching for want of small icons.  :)
    /// </summary>
    public class ImageCache
    {
        public const string EmbeddedFilePrefix = "*";
        /// <summary>
        /// Caps file entries only; embedded entries are not counted.
        /// </summary>
        const int MaxEntries = 25;
        readonly ILogger logger;
        readonly ConcurrentDictionary<string, CacheEntry> imageDic = new();
        readonly object dictionaryLock = new();

        /// <summary>
        /// Pairs a cached image with its kind and the stamps used for eviction and validation; the
        /// disposed flag makes a second Dispose do nothing.
        /// </summary>
        class CacheEntry : IDisposable
        {
            bool disposed = false;

            /// <summary>
            /// Takes a first access stamp so a new entry is not seen as the oldest before it is
            /// read.
            /// </summary>
            public CacheEntry(ImageInfo imageInfo, bool embedded)
            {
                ImageInfo = imageInfo;
                Embeddable = embedded;
                this.LastAccess = ImageCounter.Value;
            }

            public bool Embeddable { get; }
            public bool CanDecache => !Embeddable;

            public ImageInfo ImageInfo { get; }

            public int LastAccess { get; set; }
            public DateTime LastWriteTimeUtc { get; set; }

            public void Dispose()
            {
                if (!disposed)
                {
                    disposed = true;
                    ImageInfo.Dispose();
                }
            }
        }

        public static AutoCount ImageCounter { get; } = new AutoCount();

        internal ImageCache(ILogger logger)
        {
            this.logger = logger;
        }

        public bool AddEmbeddedEntry(string embeddedName, byte[] fileBytes, CancellationToken cancellationToken)
        {
            // The check and the add are not atomic, so a concurrent caller can load the bytes and
            // then lose the TryAdd, returning false after disposing what it loaded.
            if (imageDic.ContainsKey(embeddedName))
            {
                return false;
            }

            var newEntry = new CacheEntry(ImageInfo.LoadBytes(fileBytes, cancellationToken), true);
            if (imageDic.TryAdd(embeddedName, newEntry))
            {
                return true;
            }
            newEntry.Dispose();
            return false;
        }


        /// <summary>
        /// Loads and downscales the file like GetFile, but stores it as an embedded entry, so it is
        /// never evicted or validated.
        /// </summary>
        public bool MakeEmbedded(string filepath, string embeddedName, int maxPixelDimension, CancellationToken cancellationToken, int scaledImagedQuality = 70)
        {
            var imageInfo = ImageInfo.LoadFile(filepath, cancellationToken, maxPixelDimension, scaledImagedQuality);
            var newEntry = new CacheEntry(imageInfo, true);
            // When the name is already present the new entry is not stored, and its loaded image is
            // disposed.
            if (imageDic.TryAdd(embeddedName, newEntry))
            {
                return true;
            }
            newEntry.Dispose();
            return false;
        }

        /// <summary>
        /// Returns a snapshot list of embedded names; later changes to the cache do not alter it.
        /// </summary>
        public List<string> EmbeddableFileNames => imageDic.Where(kvp => kvp.Value.Embeddable).Select(kvp => kvp.Key).ToList();

        /// <summary>
        /// Disposes every entry, embedded ones included, before emptying the dictionary.
        /// </summary>
        public void Clear()
        {
            foreach (var entry in imageDic.Values)
            {
                entry.Dispose();
            }
            imageDic.Clear();
        }

        /// <summary>
        /// Removes any entry by key, so an embedded name works here as well as a file path.
        /// </summary>
        public void Clear(string filepath)
        {
            if (imageDic.TryRemove(filepath, out var entry))
            {
                entry.Dispose();
            }
        }

        public void Validate()
        {
            // Stale keys are gathered first and removed afterwards, each removal disposing that
            // entry's bitmaps.
            var purgeList = new List<string>();

            foreach (KeyValuePair<string, CacheEntry> kvp in imageDic)
            {
                if (kvp.Value.CanDecache)
                {
                    // Any change in write time, newer or older, counts as stale.
                    if (!File.Exists(kvp.Key) || (File.GetLastWriteTimeUtc(kvp.Key) != kvp.Value.LastWriteTimeUtc))
                    {
                        purgeList.Add(kvp.Key);
                    }
                }
            }

            foreach (var purgeId in purgeList)
            {
                if (imageDic.Remove(purgeId, out var entry))
                {
                    entry?.Dispose();
                }
            }
        }

        /// <summary>
        /// Callers get the cached instance itself, not a copy, so a later Clear, Validate or
        /// eviction disposes the bitmaps they hold.
        /// </summary>
        public bool TryGetValue(string filename, [NotNullWhen(true)] out ImageInfo imageInfo)
        {
            if (imageDic.TryGetValue(filename, out var cacheEntry))
            {
                // Each hit renews the access stamp, which keeps often-read entries away from
                // eviction.
                cacheEntry.LastAccess = ImageCounter.Value;
                imageInfo = cacheEntry.ImageInfo;
                return true;
            }

            imageInfo = null;
            return false;
        }

        public ImageInfo GetFile(string filename, CancellationToken cancellationToken, int maxPixelDimension = 2048)
        {
            if (string.IsNullOrEmpty(filename))
            {
                return null;
            }

            // The lock makes lookup, load and insert one step across GetFile callers, so two
            // threads asking for the same path do not both load it.
            lock (dictionaryLock)
            {
                if (TryGetValue(filename, out var toReturn))
                {
                    return toReturn;
                }

                // An embedded name that is not cached is never looked up on disk, and null is
                // returned.
                if (!IsEmbbedFileReference(filename) && File.Exists(filename))
                {
                    toReturn = null;
                    try
                    {
                        toReturn = ImageInfo.LoadFile(filename, cancellationToken, maxPixelDimension);

                        // With 25 file entries present, one is evicted before the add, so the
                        // count goes back to 25.
                        var decachables = imageDic.Where(e => e.Value.CanDecache).ToArray();
                        if (decachables.Length >= MaxEntries)
                        {
                            //remove least recently accessed entry
                            var removeThis = decachables.MinBy(e => e.Value.LastAccess);
                            // This overload removes the pair only if the key still maps to that
                            // same entry.
                            if (imageDic.TryRemove(removeThis))
                            {
                                removeThis.Value.Dispose();
                            }
                        }

                        var newEntry = new CacheEntry(toReturn, false)
                        {
                            LastWriteTimeUtc = File.GetLastWriteTimeUtc(filename)
                        };
                        imageDic.TryAdd(filename, newEntry);
                    }
                    catch (Exception ex)
                    {
                        // A failed load is logged and the method returns null instead of throwing.
                        logger.LogError(ex, "ImageCache.GetFile {filename}", filename);
                    }
                }

                return toReturn;
            }
        }

        /// <summary>
        /// Null or empty counts as embedded, so it is never treated as a path on disk.
        /// </summary>
        public static bool IsEmbbedFileReference(string fileref) => string.IsNullOrEmpty(fileref) || fileref.StartsWith(EmbeddedFilePrefix, StringComparison.Ordinal);

        public static string ExternalNameToEmbeddedName(string externalName)
        {
            var noExtension = Path.GetFileNameWithoutExtension(externalName);
            var extension = Path.GetExtension(externalName);
            var guidString = Guid.NewGuid().ToString();
            // For "photo.png" this joins "", "photo", a new GUID and ".png" into
            // "*photo*GUID*.png", so each call makes a unique name.
            return string.Join(EmbeddedFilePrefix, [string.Empty, noExtension, guidString, extension]);
        }

        /// <summary>
        /// Gets a filename depending on the show directory in the embedded file reference.
        /// </summary>
        /// <param name="embeddedName">an embedded file reference</param>
        /// <param name="path">directory to build filename</param>
        /// <returns></returns>
        public static string EmbeddedNameToExternalName(string embeddedName, string path)
        {
            // "*photo*GUID*.png" splits into "", "photo", GUID and ".png", giving path plus
            // "photo.png"; any name that does not split into four parts gives null.
            string[] split = embeddedName.Split(EmbeddedFilePrefix[0]);

            if (split.Length != 4)
            {
                return null;
            }

            return Path.Combine(path, split[1] + split[3]);
        }
    }
}
