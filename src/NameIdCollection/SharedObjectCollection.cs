/*
 * Keeps a collection of shared objects in step with one XML file. LoadAsync reads every item
 * element under a versioned root into the collection, renaming duplicates and retrying on IO
 * errors, then runs the collection's initialisation on the thread pool. Save writes the whole
 * collection back, replacing an existing file through a temporary copy. Both record
 * LastWriteTimeUtc, and ReloadIfChangedAsync compares it with the file's current time so it
 * reloads only after outside changes. Errors come back as text or in the result object rather than
 * as exceptions.
 */
using System.Reflection;
using System.Text;
using System.Xml;

using Microsoft.Extensions.Logging;

namespace ZenriVel.DotNetShared.NameIdCollection;

public class SharedObjectCollection<T> : SharedObjectSubCollection<T>, ISharedObjectCollection where T : SharedObjectBase
{
    /// <summary>
    /// The logger receives progress messages and every error reported while loading and saving.
    /// </summary>
    public SharedObjectCollection(ILogger logger)
    {
        Logger = logger;
    }

    /// <summary>
    /// Raised after ReloadIfChangedAsync has cleared and reloaded the collection, even when that
    /// load reported errors.
    /// </summary>
    public event EventHandler? CollectionUpdated;

    public string FileName { get; set; }

    /// <summary>
    /// Save writes this as the root element's version attribute.
    /// </summary>
    public int CurrentVersion { get; set; } = 1;

    /// <summary>
    /// Version read from the root element during the last load; 0 if the attribute is missing,
    /// since Convert.ToInt32 returns 0 for null.
    /// </summary>
    public int FileVersion { get; private set; }

    /// <summary>
    /// Set only after a load that finished without an exception; nothing here resets it.
    /// </summary>
    public bool IsLoaded { get; private set; }

    /// <summary>
    /// Starts at MinValue, so the first ReloadIfChangedAsync on an existing file always reloads.
    /// </summary>
    public DateTime LastWriteTimeUtc { get; private set; } = DateTime.MinValue;

    protected ILogger Logger { get; }

    /// <summary>
    /// Name of the document element that carries the version attribute.
    /// </summary>
    protected string RootXmlTag { get => "root"; }

    /// <summary>
    /// False when FileName is unset or the file is absent.
    /// </summary>
    [Obfuscation(Exclude = false, Feature = "preset(maximum)")]
    public bool FileExists()
    {
        return !string.IsNullOrEmpty(FileName) && File.Exists(FileName);
    }

    /// <summary>
    /// Reloads only when the file exists and its write time differs from the one recorded at the
    /// last load or save. The collection is cleared first, so unsaved items are dropped. The
    /// returned text carries the load messages, or is empty when nothing was reloaded.
    /// </summary>
    public async Task<string> ReloadIfChangedAsync(IProgress<int>? progress, CancellationToken cancellationToken)
    {
        var returnMessages = string.Empty;
        if (FileExists() && LastWriteTimeUtc != File.GetLastWriteTimeUtc(FileName))
        {
            Logger.LogInformation("Reloading: {0}", FileName);
            Clear();
            returnMessages = await LoadAsync(progress, cancellationToken).ConfigureAwait(false);
            CollectionUpdated?.Invoke(this, EventArgs.Empty);
        }
        return returnMessages;
    }

    /// <summary>
    /// Adds the file's items to whatever the collection already holds and returns the collected
    /// messages (renames and errors, one per line), or an empty string when there is no file. No
    /// exception escapes: failures, including cancellation, end up in the returned text and leave
    /// IsLoaded unchanged.
    /// </summary>
    [Obfuscation(Exclude = false, Feature = "preset(maximum)")]
    public async Task<string> LoadAsync(IProgress<int>? progress, CancellationToken cancellationToken)
    {
        if (string.IsNullOrEmpty(FileName) || !File.Exists(FileName))
        {
            return string.Empty;
        }

        StringBuilder sb = new StringBuilder();
        try
        {
            Logger.LogInformation("Loading: " + FileName);

            // Recorded before reading, so a write that lands during the read yields a different
            // time and triggers the next ReloadIfChangedAsync.
            LastWriteTimeUtc = File.GetLastWriteTimeUtc(FileName);

            int attemptNumber = 1;
            bool success = false;
            // Items present before this load are kept; a failed attempt removes only the items
            // after this count.
            var countBefore = Count;
            while (!success)
            {
                try
                {
                    // True when any item was renamed, because the collection then no longer
                    // matches the file.
                    UnsavedChanges = await ReadFileAsync(FileName, sb, cancellationToken);
                    success = true;
                }
                catch (IOException ioEx)
                {
                    // Attempts 1 to 3 are retried after a 250 ms pause; the IOException of attempt
                    // 4 is rethrown to the outer catch.
                    if (attemptNumber < 4)
                    {
                        Logger.LogError(ioEx, "Attempt {Number}: failed to read {Filename}", attemptNumber, Path.GetFileName(FileName));
                        // The items and messages of the failed attempt are dropped, so the retry
                        // does not add them again as renamed duplicates.
                        Remove(this.Skip(countBefore).ToList());
                        sb.Clear();
                        attemptNumber++;
                        await Task.Delay(250, cancellationToken);
                    }
                    else
                    {
                        throw;
                    }
                }
            }

            progress?.Report(10);

            // Maps InitCollection's 0–100 onto 10–100 with integer arithmetic, e.g. 50 reports 10
            // + 450/10 = 55 and 100 reports 100.
            IProgress<int>? progress10to90 = progress == null
                                            ? null
                                            : new Progress<int>(p =>
                                                {
                                                    progress!.Report(10 + ((p * 9) / 10));
                                                });
            // InitCollection runs on the thread pool; the token only stops it if cancellation
            // comes before it starts.
            await Task.Run(() =>
                {
                    InitCollection(progress10to90);
                }, cancellationToken);

            IsLoaded = true;
        }
        catch (Exception ex)
        {
            sb.AppendLine(ex.Message);
            // Adds the messages of the whole inner-exception chain, one per line.
            for (Exception? inner = ex.InnerException; inner != null; inner = inner.InnerException)
            {
                sb.AppendLine(inner.Message);
            }

            LogUtils.Instance.SendErrorToRALLEREX(Logger, ex, "Loading: " + FileName);
        }

        return sb.ToString();
    }

    /// <summary>
    /// Reads the file item by item into the collection and appends messages to sb. An item that
    /// fails to parse is reported and skipped without stopping the rest of the file. Errors outside
    /// an item, such as a non-numeric root version or cancellation, propagate to LoadAsync.
    /// </summary>
    private async Task<bool> ReadFileAsync(string filename, StringBuilder sb, CancellationToken cancellationToken)
    {
        bool renamedItems = false;
        using XmlReader reader = XmlReader.Create(filename, new XmlReaderSettings { Async = true });
        while (await reader.ReadAsync())
        {
            cancellationToken.ThrowIfCancellationRequested();

            if (reader.IsStartElement())
            {
                if (reader.Name == XmlTag)
                {
                    // The subtree reader keeps ReturnNewXmlObject within this item; disposing it
                    // leaves the outer reader at the item's end, so the next read continues after
                    // the item.
                    using (var subReader = reader.ReadSubtree())
                    {
                        try
                        {
                            T newItem = ReturnNewXmlObject(subReader) ?? throw new Exception("Unable to read " + XmlTag);
                            // A name already in the collection gets a unique replacement, which is
                            // recorded in sb and marks the collection as changed.
                            if (HasName(newItem.Name))
                            {
                                string newName = CreateUniqueName(newItem.Name);
                                sb.AppendLine("Renamed '" + newItem.Name + "' to '" + newName + "' so that the name is unique.");
                                newItem.Name = newName;
                                renamedItems = true;
                            }
                            Add(newItem);
                        }
                        catch (Exception ex)
                        {
                            sb.AppendLine(ex.Message);
                            for (Exception? inner = ex.InnerException; inner != null; inner = inner.InnerException)
                            {
                                sb.AppendLine(inner.Message);
                            }

                            LogUtils.Instance.SendErrorToRALLEREX(Logger, ex, "Reading " + XmlTag);
                        }
                    }
                }
                else if (reader.Name == RootXmlTag)
                {
                    // Convert.ToInt32 returns 0 for a missing attribute and throws on non-numeric
                    // text.
                    FileVersion = Convert.ToInt32(reader.GetAttribute("version"));
                }
            }
        }
        return renamedItems;
    }

    /// <summary>
    /// Writes the collection under a root element carrying CurrentVersion. A new file is written
    /// directly. An existing file is written to FileName + ".tmp" and swapped in with File.Replace,
    /// which keeps the previous file as FileName + ".bak": items.xml.tmp replaces items.xml, and
    /// the old content moves to items.xml.bak. A failure while writing therefore leaves the
    /// existing file as it was. Failures are added to result rather than thrown.
    /// </summary>
    [Obfuscation(Exclude = false, Feature = "preset(maximum)")]
    public void Save(ObnoLia result)
    {
        if (string.IsNullOrEmpty(FileName))
        {
            result.AddError("Internal error: FileName not set");
            return;
        }

        try
        {
            Logger.LogInformation("Saving file: " + FileName);
            FileUtils.CreateDirectoryForFile(FileName);
            string outputFile = FileName;
            if (File.Exists(outputFile))
            {
                outputFile += ".tmp";
            }

            var settings = new XmlWriterSettings
            {
                Indent = true
            };

            using (XmlWriter writer = XmlWriter.Create(outputFile, settings))
            {
                writer.WriteStartDocument();
                writer.WriteStartElement(RootXmlTag);
                writer.WriteAttributeString("version", CurrentVersion.ToString());
                WriteXml(writer, XmlProperties, result);
                writer.WriteEndElement();
                writer.WriteEndDocument();
            }

            if (outputFile.EndsWith(".tmp"))
            {
                Logger.LogInformation("Replace with: " + outputFile);
                File.Replace(outputFile, FileName, FileName + ".bak");
            }
            // Recording the saved file's write time below stops ReloadIfChangedAsync from
            // reloading the collection's own save.
            UnsavedChanges = false;
            // Either the file didn't exist and this is the file being written or we replaced it
            // Either way, our output file is FileName
            LastWriteTimeUtc = File.GetLastWriteTimeUtc(FileName);
        }
        catch (Exception ex)
        {
            result.AddError(ex.Message);
            LogUtils.Instance.SendErrorToRALLEREX(Logger, ex, "SharedObjectCollection.Save: " + FileName);
        }
    }
}
