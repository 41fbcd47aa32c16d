using System.Collections.Generic;
using System.IO;
using System.Linq;
namespace ZenriVel.DotNetShared.Shows {
	/// <summary>
	/// A show: fixed playlists, interactive groups and startup and stop settings, stored as one
	/// twelve-field list.
	/// </summary>
	public class ShowFile : IShow {
		public IPlaylist Startup { get; } = Playlist.CreateMusical(Playlist.MUSICAL_TYPE.MT_SEQUENTIAL);

		public IPlaylist Shutdown { get; } = Playlist.CreateMusical(Playlist.MUSICAL_TYPE.MT_SEQUENTIAL);

		public IPlaylist Main { get; } = Playlist.CreateAnimation(Playlist.ANIMATION_TYPE.AT_SEQUENTIAL);

		public IPlaylist Musical { get; } = Playlist.CreateMusical(Playlist.MUSICAL_TYPE.MT_SEQUENTIAL);

		public IPlaylist Background { get; set; } = Playlist.CreateAnimation(Playlist.ANIMATION_TYPE.AT_CONCURRENT);

		public List<InteractiveGroup> InteractiveGroups { get; } = new();

		public ShowStartupType StartupType { get; set; }

		public Trigger? StartupTrigger { get; set; }

		public bool PreloadSequences { get; set; }

		public StopOption StopOption { get; set; }

		#region ==== Persistence ==============================================

		public string ToText() {
			List<string> subElements = new() {
				this.Startup.ToText(),
				this.Shutdown.ToText(),
				this.Main.ToText(),
				this.Musical.ToText(),
				string.Empty,
				this.Background.ToText(),
				this.InteractiveGroups.Count > 0 ? Serialize.ListToText(InteractiveGroups.Select(ig => ig.ToText())) :
					string.Empty,
				Serialize.LongToText((int)this.StartupType),
				this.StartupTrigger?.ToText() ?? string.Empty,
				Serialize.BooleanToText(this.PreloadSequences),
				string.Empty, // no serialized value
				Serialize.LongToText((int)this.StopOption)
			};
			return Serialize.ListToText(subElements);
		}

		public void ToFile(string filePath) {
			string? directory = Path.GetDirectoryName(filePath);
			if (!string.IsNullOrEmpty(directory) && !Directory.Exists(directory)) {
				Directory.CreateDirectory(directory);
			}

			string contents = this.ToText();

			File.WriteAllText(filePath, contents);
		}

		/// <summary>
		///   Parse a previously serialized show file, and return a complete
		///   ShowFile.
		/// </summary>
		/// <param name="text">
		///   The serialized show text
		/// </param>
		/// <returns>
		///   An instance of <c>ShowFile</c> class with the data
		///   from the serialized text
		/// </returns>
		public static ShowFile FromText(string text) {
			List<string> fields = Serialize.ListFromText(text);
			if (fields.Count < 6) {
				// Shorter texts are padded with defaults, field by field, so that texts with as
				// few as six fields still load. Fewer than five fields still fails on the index
				// reads.
				fields.Add("(2,0,1,0,,)"); // insert empty background playlist field
			}

			if (fields.Count < 7) {
				fields.Add(string.Empty); // insert empty interactive groups field
			}

			if (fields.Count < 8) {
				fields.Add(Serialize.LongToText((long)ShowStartupType.SHOW_STARTUP_TYPE_IMMEDIATE));
			} // insert default startup type field

			if (fields.Count < 9) {
				fields.Add(string.Empty); // insert empty startup trigger field
			}

			if (fields.Count < 10) {
				fields.Add(Serialize.BooleanToText(false));
			} // insert default preload sequences field

			if (fields.Count < 11) {
				fields.Add(string.Empty); // insert empty unused field
			}

			if (fields.Count < 12) {
				fields.Add(Serialize.LongToText((long)StopOption.Immediately));
			} // insert stop option field

			ShowFile rc = new();

			rc.Startup.FromText(fields[0]);
			rc.Shutdown.FromText(fields[1]);
			rc.Main.FromText(fields[2]);
			rc.Musical.FromText(fields[3]);
			rc.Background.FromText(fields[5]);
			// InteractiveGroups is cleared before the stored groups are added, so the result holds
			// only the groups read from text.
			rc.InteractiveGroups.Clear(); // prevent default intial group
			List<string> groups = Serialize.ListFromText(fields[6]);
			foreach (string group in groups) {
				rc.InteractiveGroups.Add(new InteractiveGroup(group));
			}

			rc.StartupType = (ShowStartupType)Serialize.LongFromText(fields[7]);
			// An empty trigger field loads as Trigger.Default, so a show that had no trigger comes
			// back with one.
			rc.StartupTrigger = string.IsNullOrEmpty(fields[8]) ? Trigger.Default() : Trigger.FromText(fields[8]);
			rc.PreloadSequences = Serialize.BooleanFromText(fields[9]);
			rc.StopOption = (StopOption)Serialize.LongFromText(fields[11]);

			// This runs after loading, so stored texts cannot change which kind of playlist each
			// slot holds.
			rc.EnforcePlaylistTypes();

			return rc;
		}

		/// <summary>
		///   Read and parse a file previously containing serialized show data
		///   and return a complete ShowFile.
		/// </summary>
		/// <param name="filePath">
		///   The complete filepath to read
		/// </param>
		/// <returns>
		///   An instance of <c>ShowFile</c> class with the data
		///   from the file
		/// </returns>
		public static ShowFile FromFile(string filePath) {
			return FromText(File.ReadAllText(filePath));
		}

		public bool HasSameContents(IShow? other) {
			if (other == null) {
				return false;
			}

			// The comparison is by serialized text, so any field ToText leaves out cannot make two
			// shows differ.
			return this.ToText().Equals(other.ToText());
		}

		#endregion

		#region ==== Internals =================================================

		private void EnforcePlaylistTypes() {
			this.Startup.PlaylistType = Playlist.PLAYLIST_TYPE.PT_MUSICAL;
			this.Shutdown.PlaylistType = Playlist.PLAYLIST_TYPE.PT_MUSICAL;
			this.Main.PlaylistType = Playlist.PLAYLIST_TYPE.PT_ANIMATION;
			this.Background.PlaylistType = Playlist.PLAYLIST_TYPE.PT_ANIMATION;
			this.Musical.PlaylistType = Playlist.PLAYLIST_TYPE.PT_MUSICAL;
		}

		#endregion
	}
}
