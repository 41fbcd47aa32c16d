/*
 * Holds a file path that is fixed at construction, paired with a settable timecode.
 */
using System;

namespace ZenriVel.DotNetShared.Shows;

public class FilenameTimecode
{
	public string Filename { get; init; }

	public TimeSpan Timecode { get; set; }

	public FilenameTimecode(string filename)
	{
		Filename = filename;
	}
}
