/*
 * Expects CreatePlaybackPreCheckResult to fail in its static initializer with a LicenseException
 * when no licence is present.
 */
using System.ComponentModel;
using ZenriVel.DotNetShared.PlaybackFile;

namespace ZenriVel.DotNetShared.Tests;

public class LicenceTests
{
    [Fact]
    public void PlaybackPreCheckIsRefusedWithoutALicence()
    {
        var error = Assert.Throws<TypeInitializationException>(() => new CreatePlaybackPreCheckResult("show.lorseq"));

        Assert.IsType<LicenseException>(error.InnerException);
    }
}
