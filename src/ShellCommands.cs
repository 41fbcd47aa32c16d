/*
 * Keeps a map of shell commands, each with a window-style number, keyed by generated GUID strings
 * and stored as XML in "cmdmap.lcm" under a directory from the global path lookup. Load sets the
 * file name and must run before Save or AddEntry can write. Load reads the whole file and can also
 * start a file watcher. Save rewrites the whole file from the map. Watcher events restart a
 * one-shot timer, so a burst of changes ends in a single reload. Dispose detaches and releases the
 * watcher and the timer.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using System.IO;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using System.Timers;
using System.Xml;

using ZenriVel.DotNetShared.OS.Interfaces;

using Microsoft.Extensions.Logging;

namespace ZenriVel.DotNetShared {
	[Obfuscation (Exclude = false, Feature = "preset(maximum)")]
	public class ShellCommands: IDisposable {
		/// <summary>
		/// When to bump version number:
		/// - Change format or add/remove elements
		/// - Change what elements mean
		/// </summary>
		private const int CurrentVersion = 2;
		private const string EntryTag = "command";
		private const string RootXmlTag = "commandMap";
		/// <summary>
		/// Load replaces this whole map rather than editing it, so readers see either the old map
		/// or the new one.
		/// </summary>
		private Dictionary<string, CommandClass> commands = new Dictionary<string, CommandClass>();
		private ILogger? logger;
		private string? filename;
		private FileSystemWatcher? watcher;
		private System.Timers.Timer? timer;
		private bool isDisposed;
		private readonly SemaphoreSlim timerLock = new SemaphoreSlim(1);
		/// <summary>
		/// This is the quiet period the timer waits after the last file event before it reloads.
		/// </summary>
		private readonly TimeSpan waitTimeAfterFileChange = TimeSpan.FromMilliseconds(1000);

		/// <summary>
		/// Each call builds a new snapshot list, in the dictionary's enumeration order, so changes
		/// to the returned list do not reach the map.
		/// </summary>
		public List<ReadonlyCommand> CommandList {
			get {
				List<ReadonlyCommand> commandList = new List<ReadonlyCommand>();

				foreach (var kvp in commands) {
					commandList.Add(new ReadonlyCommand(kvp.Key, kvp.Value.ShellCommand, kvp.Value.WindowStyle));
				}

				return commandList;
			}
		}

		/// <summary>
		/// Stays 0 until Load reads a root element; a root element without a version attribute also
		/// gives 0, since Convert.ToInt32(null) returns 0.
		/// </summary>
		public int FileVersion { get; private set; }

		/// <summary>
		/// A fresh GUID key means a new entry does not collide with an existing one. The entry is
		/// saved at once, and the error text that Save returns is discarded here.
		/// </summary>
		public string AddEntry(string command, int windowStyle) {
			string key = Guid.NewGuid().ToString();

			commands.Add(key, new CommandClass(command, windowStyle));
			Save();

			return key;
		}

		/// <summary>
		/// A null or empty key does nothing. An unknown key still causes a save, since Remove just
		/// returns false.
		/// </summary>
		public void DeleteEntry(string key) {
			if (!string.IsNullOrEmpty(key)) {
				commands.Remove(key);
				Save();
			}
		}

		public void Load(bool createWatcher) {
			string? basePath = Global.RALLEREXPath.GetDirectory(PathIds.Sequences);

			if (string.IsNullOrEmpty(basePath)) {
				return;
			}

			// The file name is set before the existence check, so after this point Save can create
			// the file even if it does not exist yet.
			filename = Path.Combine(basePath, "cmdmap.lcm");

			if (!File.Exists(filename)) {
				return;
			}

			try {
				// Only set on the first load. Reloads pass false, so the one watcher is reused. It
				// is set before reading, so a file that fails to read is still watched.
				if (createWatcher) {
					watcher = new FileSystemWatcher() {
						Path = basePath,
						Filter = "cmdmap.lcm",
						NotifyFilter = NotifyFilters.FileName | NotifyFilters.DirectoryName | NotifyFilters.Attributes | NotifyFilters.Size | NotifyFilters.LastWrite | NotifyFilters.LastAccess | NotifyFilters.CreationTime | NotifyFilters.Security,
						EnableRaisingEvents = true
					};

					ConnectEvents();
				}

				// The entries are read into a new map, which replaces the old commands only once
				// the whole file has been read. A file that fails to read (locked, malformed, or a
				// duplicate key, which makes Add throw) ends the load, logs it and keeps the old
				// commands; and a reload on the timer thread never changes a map another thread
				// is reading.
				var loaded = new Dictionary<string, CommandClass>();

				using (XmlReader xml = XmlReader.Create(filename)) {
					while (xml.Read()) {
						if (!xml.IsStartElement()) {
							continue;
						}

						if (xml.Name == EntryTag) {
							string? key = xml.GetAttribute("key");
							string? command = xml.GetAttribute(EntryTag);
							// A missing windowStyle attribute is read as the text "2". A
							// non-numeric value, or a blank key or command, skips that entry
							// silently.
							string? xmlWindowStyle = xml.GetAttribute("windowStyle") ?? "2";

							if (!string.IsNullOrWhiteSpace(key) && !string.IsNullOrWhiteSpace(command) && int.TryParse(xmlWindowStyle, out int windowStyle)) {
								loaded.Add(key, new CommandClass(command, windowStyle));
							}
						} else if (xml.Name == RootXmlTag) {
							// A non-numeric version throws FormatException, which ends the load
							// and keeps the old commands.
							FileVersion = Convert.ToInt32(xml.GetAttribute("version"));
						}
					}
				}

				commands = loaded;
			} catch (Exception ex) {
				// The logger is created only when the first error occurs.
				logger ??= Global.LogFactory.CreateLogger<ShellCommands>();
				logger.LogError(ex, "ShellCommands.Load: {filename}", filename);
			}
		}

		/// <summary>
		/// Returns an empty string on success, or else an error message; it never throws.
		/// </summary>
		public string Save() {
			if (string.IsNullOrEmpty(filename)) {
				return "Internal error: FileName not set";
			}

			string result = string.Empty;

			try {
				FileUtils.CreateDirectoryForFile(filename);

				// When the file exists, the data is written to ".tmp" and swapped in with
				// File.Replace, which keeps the previous file as ".bak". A failed write then
				// leaves the existing file as it was.
				string tempName = filename;

				if (File.Exists(tempName)) {
					tempName += ".tmp";
				}

				XmlWriterSettings settings = new XmlWriterSettings() { Indent = true };

				using (XmlWriter xml = XmlWriter.Create(tempName, settings)) {
					xml.WriteStartDocument();
					xml.WriteStartElement(RootXmlTag);
					xml.WriteAttributeString("version", CurrentVersion.ToString());

					foreach (KeyValuePair<string, CommandClass> kvp in commands) {
						if (!string.IsNullOrEmpty(kvp.Key)) {
							xml.WriteStartElement(EntryTag);
							xml.WriteAttributeString("key", kvp.Key);
							xml.WriteAttributeString(EntryTag, kvp.Value.ShellCommand);
							// The window style is written with the invariant culture, so the
							// digits do not depend on the current locale.
							xml.WriteAttributeString("windowStyle", kvp.Value.WindowStyle.ToString(CultureInfo.InvariantCulture));
							xml.WriteEndElement();
						}
					}

					xml.WriteEndElement();
					xml.WriteEndDocument();
				}

				if (tempName.EndsWith(".tmp")) {
					File.Replace(tempName, filename, filename + ".bak");
				}
			} catch (Exception ex) {
				result = ex.Message;
			}

			return result;
		}

		/// <summary>
		/// Fails for an empty or unknown key. On failure, command is null and windowStyle is 0.
		/// </summary>
		public bool TryGetEntry(string key, [NotNullWhen(true)] out string? command, out int windowStyle) {
			if (!string.IsNullOrEmpty(key) && commands.TryGetValue(key, out var commandClass)) {
				command = commandClass.ShellCommand;
				windowStyle = commandClass.WindowStyle;
				return true;
			}

			command = null;
			windowStyle = 0;
			return false;
		}

		private void ConnectEvents() {
			if (watcher != null) {
				watcher.Changed += CommandWatcher_Changed;
				watcher.Created += CommandWatcher_Created;
			}
		}

		private void DisconnectEvents() {
			if (watcher != null) {
				watcher.Changed -= CommandWatcher_Changed;
				watcher.Created -= CommandWatcher_Created;
			}
		}

		/// <summary>
		/// The lock makes sure only one timer is created and keeps restarts from racing. Because
		/// AutoReset is false, each restart fires once. Events at 0, 300 and 700 ms give one reload
		/// at about 1700 ms.
		/// </summary>
		private async Task ProcessWatcherEventAsync() {
			await timerLock.WaitAsync();

			if (timer == null) {
				timer = new System.Timers.Timer(waitTimeAfterFileChange) {
					AutoReset = false
				};
				timer.Elapsed += Timer_Elapsed;
			}

			timer.Stop();
			timer.Start();
			timerLock.Release();
		}

		private void Timer_Elapsed(object? sender, ElapsedEventArgs e) {
			// Watcher handlers are detached while reloading, so file events raised during the read
			// do not restart the timer.
			DisconnectEvents();
			Load(false);
			ConnectEvents();
		}

		/// <summary>
		/// This is an async void event handler; it logs only if a logger already exists.
		/// </summary>
		private async void CommandWatcher_Changed(object sender, FileSystemEventArgs e) {
			logger?.LogInformation("{Method}: {ChangeType} {FileName}", nameof(CommandWatcher_Changed), e.ChangeType, e.FullPath);
			await ProcessWatcherEventAsync();
		}

		private async void CommandWatcher_Created(object sender, FileSystemEventArgs e) {
			logger?.LogInformation("{Method}: {ChangeType} {FileName}", nameof(CommandWatcher_Created), e.ChangeType, e.FullPath);
			await ProcessWatcherEventAsync();
		}

		/// <summary>
		/// isDisposed makes repeat calls do nothing. The watcher goes first so that no new events
		/// arrive. The timer is then torn down under timerLock so it cannot race a handler that is
		/// creating or restarting it.
		/// </summary>
		protected virtual void Dispose(bool disposing) {
			if (isDisposed) {
				return;
			}

			if (disposing) {
				if (watcher != null) {
					DisconnectEvents();
					watcher.Dispose();
					watcher = null;
				}
				timerLock.Wait();

				if (timer != null) {
					timer.Elapsed -= Timer_Elapsed;
					timer.Stop();
					timer.Dispose();
					timer = null;
				}

				timerLock.Release();
			}

			isDisposed = true;
		}

		/// <summary>
		/// An immutable copy of one entry, handed out by CommandList. ToString yields the command
		/// text.
		/// </summary>
		public class ReadonlyCommand {
			public ReadonlyCommand(string key, string command, int windowStyle) {
				Key = key;
				ShellCommand = command;
				WindowStyle = windowStyle;
			}

			public string Key { get; }
			public string ShellCommand { get; }
			public int WindowStyle { get; }

			public override string ToString() {
				return ShellCommand;
			}
		}

		/// <summary>
		/// An immutable value stored in the map; the entry's key lives only as the dictionary key.
		/// </summary>
		private class CommandClass {
			public CommandClass(string command, int windowStyle) {
				ShellCommand = command;
				WindowStyle = windowStyle;
			}

			public string ShellCommand { get; }
			public int WindowStyle { get; }
		}

		#region IDisposable
		public void Dispose() {
			// Do not change this code. Put cleanup code in 'Dispose(bool disposing)' method
			Dispose(disposing: true);
			// No finalizer work is left once the managed cleanup has run.
			GC.SuppressFinalize(this);
		}
		#endregion IDisposable
	}
}
