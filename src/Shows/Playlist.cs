/*
 * Describes a list of files under the sequences folder as either an animation or a musical
 * playlist, each with its own sub-type, plus a cleanup file, a delay, and shuffle and lights-off
 * options. The PlaylistType setter resets the sub-types and delay for the new type. The
 * AnimationType, MusicalType and Delay setters ignore values that do not match the current type,
 * so the type must be set first. ToText and FromText turn the playlist into an ordered field list
 * and back.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml;

namespace ZenriVel.DotNetShared.Shows;

public class Playlist : IPlaylist
{
	public enum PLAYLIST_TYPE
	{
		PT_ANIMATION = 1,
		PT_MUSICAL = 2
	}

	public enum ANIMATION_TYPE
	{
		AT_NULL = 0,
		AT_SEQUENTIAL = 1,
		AT_CONCURRENT = 2
	}

	public enum MUSICAL_TYPE
	{
		MT_NULL = 0,
		MT_SEQUENTIAL = 1,
		MT_RANDOM = 2
	}

	private PLAYLIST_TYPE playlistType;

	private ANIMATION_TYPE animationType;

	private MUSICAL_TYPE musicalType;

	/// <summary>
	/// Only a musical playlist can hold a non-zero delay; switching to animation resets it to zero.
	/// </summary>
	private TimeSpan delay = TimeSpan.Zero;

	public List<FilenameTimecode> Filenames { get; } = new List<FilenameTimecode>();

	public ANIMATION_TYPE AnimationType
	{
		get
		{
			return animationType;
		}
		set
		{
			// Values are dropped unless the playlist is an animation; for example, setting
			// AT_CONCURRENT on a musical playlist leaves AT_NULL.
			if (playlistType == PLAYLIST_TYPE.PT_ANIMATION)
			{
				animationType = value;
			}
		}
	}

	public FilenameTimecode Cleanup { get; set; }

	public string CleanupFile => Cleanup?.Filename;

	public int Count => Filenames.Count;

	public TimeSpan Delay
	{
		get
		{
			return delay;
		}
		set
		{
			if (playlistType == PLAYLIST_TYPE.PT_MUSICAL)
			{
				delay = value;
			}
		}
	}

	public bool LightsOffAtEnd { get; set; }

	public MUSICAL_TYPE MusicalType
	{
		get
		{
			return musicalType;
		}
		set
		{
			if (playlistType == PLAYLIST_TYPE.PT_MUSICAL)
			{
				musicalType = value;
			}
		}
	}

	public PLAYLIST_TYPE PlaylistType
	{
		get
		{
			return playlistType;
		}
		set
		{
			// Setting the same type does nothing. A change overwrites both sub-types, and a switch
			// to animation also clears the delay, while a switch to musical keeps it.
			if (playlistType == value)
			{
				return;
			}
			playlistType = value;
			switch (playlistType)
			{
			case PLAYLIST_TYPE.PT_ANIMATION:
				animationType = ANIMATION_TYPE.AT_SEQUENTIAL;
				musicalType = MUSICAL_TYPE.MT_NULL;
				delay = TimeSpan.Zero;
				break;
			case PLAYLIST_TYPE.PT_MUSICAL:
				animationType = ANIMATION_TYPE.AT_NULL;
				musicalType = MUSICAL_TYPE.MT_SEQUENTIAL;
				break;
			}
		}
	}

	public bool ShuffleAllowsBackToBack { get; set; }

	public bool ShuffleWithReplacement { get; set; }

	public Playlist()
	{
		// The backing field starts at 0, which is neither enum member, so this assignment counts
		// as a change and runs the reset that sets AT_SEQUENTIAL.
		PlaylistType = PLAYLIST_TYPE.PT_ANIMATION;
		AnimationType = ANIMATION_TYPE.AT_SEQUENTIAL;
		LightsOffAtEnd = true;
	}

	/// <summary>
	/// The Filenames list is new, but it holds the same FilenameTimecode objects, and Cleanup is
	/// the same object, so timecode edits show up in both playlists.
	/// </summary>
	public Playlist(Playlist other)
	{
		// The type goes first so that the AnimationType, Delay and MusicalType setters below
		// accept the copied values.
		PlaylistType = other.PlaylistType;
		AnimationType = other.AnimationType;
		Cleanup = other.Cleanup;
		Delay = other.Delay;
		LightsOffAtEnd = other.LightsOffAtEnd;
		Filenames = other.Filenames.ToList();
		MusicalType = other.MusicalType;
		PlaylistType = other.PlaylistType;
		ShuffleAllowsBackToBack = other.ShuffleAllowsBackToBack;
		ShuffleWithReplacement = other.ShuffleWithReplacement;
	}

	public static IPlaylist CreateAnimation(ANIMATION_TYPE animationType)
	{
		Playlist playlist = new Playlist();
		playlist.PlaylistType = PLAYLIST_TYPE.PT_ANIMATION;
		playlist.AnimationType = animationType;
		return playlist;
	}

	public static IPlaylist CreateMusical(MUSICAL_TYPE musicalType)
	{
		Playlist playlist = new Playlist();
		playlist.PlaylistType = PLAYLIST_TYPE.PT_MUSICAL;
		playlist.MusicalType = musicalType;
		playlist.Delay = TimeSpan.Zero;
		return playlist;
	}

	/// <summary>
	/// FromText reads these fields by index, so their order is fixed. Delay is truncated to whole
	/// seconds, so 2.7 seconds is written as 2; timecodes use XmlConvert's duration format.
	/// </summary>
	public string ToText()
	{
		return Serialize.ListToText(new string[11]
		{
			Serialize.LongToText((int)AnimationType),
			Serialize.LongToText((int)MusicalType),
			Serialize.LongToText((int)PlaylistType),
			Serialize.LongToText((int)Delay.TotalSeconds),
			Global.RALLEREXPath.FilepathToText(Cleanup?.Filename ?? string.Empty, PathIds.Sequences),
			(Filenames.Count == 0) ? string.Empty : Serialize.ListToText(from s in Filenames
				select Global.RALLEREXPath.FilepathToText(s.Filename, PathIds.Sequences)),
			Serialize.BooleanToText(LightsOffAtEnd),
			Serialize.BooleanToText(ShuffleAllowsBackToBack),
			Serialize.BooleanToText(ShuffleWithReplacement),
			(Filenames.Count == 0) ? string.Empty : Serialize.ListToText(from s in Filenames
				select XmlConvert.ToString(s.Timecode)),
			XmlConvert.ToString(Cleanup?.Timecode ?? TimeSpan.Zero)
		});
	}

	public void FromText(string text)
	{
		List<string> fields = Serialize.ListFromText(text);
		// Six fields are the minimum; later fields are read only when present, so shorter lists
		// still load with defaults.
		if (fields.Count < 6)
		{
			throw new FormatException("Unexpected number of fields in serialized playlist: " + fields.Count);
		}
		// PlaylistType is set before the sub-types, as a change of type resets them to defaults
		// and the sub-type setters drop values that do not fit the type. Delay is read after the
		// type so that it is accepted.
		PlaylistType = (PLAYLIST_TYPE)Serialize.LongFromText(fields[2]);
		AnimationType = (ANIMATION_TYPE)Serialize.LongFromText(fields[0]);
		MusicalType = (MUSICAL_TYPE)Serialize.LongFromText(fields[1]);
		Delay = TimeSpan.FromSeconds((int)Serialize.LongFromText(fields[3]));
		// Cleanup is always assigned here, so the cleanup timecode read at the end has an object
		// to set.
		Cleanup = new FilenameTimecode(Global.RALLEREXPath.FilepathFromText(fields[4], PathIds.Sequences));
		List<string> filenames = Serialize.ListFromText(fields[5]);
		foreach (string filenameText in filenames)
		{
			string filename = Global.RALLEREXPath.FilepathFromText(filenameText, PathIds.Sequences);
			Filenames.Add(new FilenameTimecode(filename));
		}
		if (fields.Count > 6)
		{
			LightsOffAtEnd = Serialize.BooleanFromText(fields[6]);
		}
		// A missing field makes the flag true; for example, a seven-field list leaves
		// ShuffleAllowsBackToBack true.
		ShuffleAllowsBackToBack = fields.Count <= 7 || Serialize.BooleanFromText(fields[7]);
		ShuffleWithReplacement = fields.Count <= 8 || Serialize.BooleanFromText(fields[8]);
		if (fields.Count > 9)
		{
			List<string> timecodes = Serialize.ListFromText(fields[9]);
			// Timecodes pair with files by position and extras on either side are ignored; three
			// files and two timecodes set only the first two.
			int pairedCount = Math.Min(Filenames.Count, timecodes.Count);
			for (int i = 0; i < pairedCount; i++)
			{
				Filenames[i].Timecode = XmlConvert.ToTimeSpan(timecodes[i]);
			}
		}
		if (fields.Count > 10)
		{
			Cleanup.Timecode = XmlConvert.ToTimeSpan(fields[10]);
		}
	}
}
