/*
 * Tests the TextUtils helpers in one pass: hex conversion, splitting and wrapping, substrings,
 * replacement, plurals, parsing of versions and integer ranges, edit distance, compression and
 * encoding round trips, hashing and exception messages. The theory checks that EncodeString and
 * DecodeString keep a multi-byte character whole when it sits on a chunk edge.
 */
using System.Text;

namespace ZenriVel.DotNetShared.Tests;

public class TextUtilsTests
{
    [Fact]
    public void TextJobConvertsWrapsParsesAndRoundTrips()
    {
        // The separator goes before every byte, the first included. The last two arguments pick
        // just the byte at index 1.
        Assert.Equal(" 0A FF", TextUtils.ByteArrayToHexString(new byte[] { 0x0A, 0xFF }, " "));
        Assert.Equal("FF", TextUtils.ByteArrayToHexString(new byte[] { 0x0A, 0xFF, 0x01 }, "", 1, 1));
        Assert.Equal(new byte[] { 0x0A, 0xFF }, TextUtils.HexStringToByteArray("0aFF"));
        Assert.True(TextUtils.IsHexString("0aF9"));
        Assert.False(TextUtils.IsHexString("0aG9"));
        Assert.False(TextUtils.IsDigitsOnly("12a"));

        // Words stay whole, so "efghij", longer than 5, stands on its own line.
        Assert.Equal(["ab cd", "efghij", "k"], TextUtils.SplitText("ab cd efghij k", 5));
        Assert.Equal("ab cd" + Environment.NewLine + "ef", TextUtils.WrapText("ab cd ef", 5));
        // A negative length on Left drops that many characters from the end: 6 minus 3 leaves
        // "abc". Right of null gives an empty string.
        Assert.Equal(("abc", "", "bcd"), (TextUtils.Left("abcdef", -3), TextUtils.Right(null!, 2), TextUtils.Right("abcd", 3)));
        Assert.Equal("Chan", TextUtils.CommonPrefix(["Chan1", "Chan2", "Channel"]));
        // Matching ignores case, but the replacement goes in exactly as given.
        Assert.Equal("Play PLAY Play", TextUtils.ReplaceString("Show PLAY SHOW", "show", "Play", StringComparison.OrdinalIgnoreCase));
        // Matches don't overlap, so "aaa" holds one "AA" and becomes "ba".
        Assert.Equal("ba", TextUtils.ReplaceString("aaa", "AA", "b", StringComparison.OrdinalIgnoreCase));

        Assert.Equal(["0 toasters", "1 toaster", "2 parties", "2 days", "2 boxes", "2 shelves", "2 knives", "2 women"],
            new[] { (0, "toaster"), (1, "toaster"), (2, "party"), (2, "day"), (2, "box"), (2, "shelf"), (2, "knife"), (2, "woman") }
                .Select(p => TextUtils.Pluralize(p.Item1, p.Item2)));

        Assert.True(TextUtils.TryParseVersion("5.6.12", out var major, out var minor, out var revision));
        Assert.Equal((5, 6, 12), (major, minor, revision));
        // On failure, major still holds 1 from the part parsed before the bad one. Two parts alone
        // fail too.
        Assert.False(TextUtils.TryParseVersion("1.x.3", out major, out _, out _));
        Assert.Equal(1, major);
        Assert.False(TextUtils.TryParseVersion("1.2", out _, out _, out _));

        // Worked example: "6-8" gives 6, 7, 8 and the reversed "2-1" gives 1, 2. "x", "1-2-3" and
        // "-5" are skipped, and " 4" gives 4.
        Assert.Equal([3, 6, 7, 8, 1, 2, 4], TextUtils.ParseIntRangeString("3,6-8,2-1,x,1-2-3,-5, 4"));
        // Runs of consecutive numbers collapse to a-b, joined by a comma and a space.
        Assert.Equal("1-3, 5, 7-8", TextUtils.ToRangeString([1, 2, 3, 5, 7, 8]));
        Assert.Equal([1, 2, 3, 5, 7, 8], TextUtils.ParseIntRangeString(TextUtils.ToRangeString([1, 2, 3, 5, 7, 8])));

        Assert.Equal(3, TextUtils.FuzzyMatch("kitten", "sitting"));
        // Null counts as empty, so the distance equals the other string's length, 4.
        Assert.Equal(4, TextUtils.FuzzyMatch(null!, "abcd"));

        var text = string.Concat(Enumerable.Repeat("Lights & music ✓ ", 4000));
        Assert.Equal(text, TextUtils.Decompress(TextUtils.Compress(text)));
        var encoded = TextUtils.EncodeString(text);
        // The encoded form holds no spaces, even though the text does.
        Assert.DoesNotContain(" ", encoded);
        Assert.Equal(text, TextUtils.DecodeString(encoded));

        // Returns uppercase hex, 64 characters for 32 bytes.
        Assert.Equal(64, TextUtils.Sha256("abc", Encoding.UTF8).Length);
        Assert.StartsWith("BA7816BF", TextUtils.Sha256("abc", Encoding.UTF8));
        // The caption comes first, then each inner exception's message, one per line.
        Assert.Equal("outer" + Environment.NewLine + "a" + Environment.NewLine + "b",
            TextUtils.GetExceptionMessage("outer", new Exception("a", new Exception("b"))));
    }

    [Theory]
    [InlineData(29994, "✓")]  // its escapes %E2%9C%93 straddle the first 30000-char decode chunk
    [InlineData(29999, "😀")] // its surrogate pair straddles the first 30000-char encode chunk
    public void MultiByteCharacterAtAChunkBoundaryRoundTrips(int before, string character)
    {
        // The trailing "b" checks that decoding carries on correctly past the boundary character.
        var text = new string('a', before) + character + "b";

        Assert.Equal(text, TextUtils.DecodeString(TextUtils.EncodeString(text)));
    }
}
