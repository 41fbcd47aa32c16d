using HostStandIn;
using ZenriVel.DotNetShared.Activation;
using ZenriVel.DotNetShared.Online;

namespace ZenriVel.DotNetShared.Tests;

/// <summary>
/// Activation on this machine: the licence stays in force (demo), and the registration server
/// stand-in refuses. The tests share RALLEREXActivation.Instance, so they stay in this one class.
/// </summary>
public class ActivationTests
{
    /// <summary>
    /// This is static and shared by every test, so each activation attempt leaves the instance's
    /// state behind for the tests that follow.
    /// </summary>
    private static readonly ILORActivation Licence = RALLEREXActivation.Instance;

    [Fact]
    public void InstanceIsInDemoModeOnThisMachine()
    {
        Assert.True(Licence.DemoMode);
        Assert.False(Licence.IsActivated);
        Assert.Equal(("DEMO", "DEMO", ""), (Licence.FeatureLevelName, Licence.SuperStarFeatureLevelName, Licence.LicenseKeyWithDashes));
        Assert.Equal(2, Licence.MaxGridViews);
        Assert.False(Licence.FeatureLevelSupportsChannel(RALLEREXDeviceType.RALLEREX, 0, 1));
        Assert.False(Licence.FeatureLevelSupportsDeviceType(RALLEREXDeviceType.DMX));
        Assert.Equal(0, Licence.SuperStarMaxChannels);
    }

    [Theory]
    [InlineData("", Activation.Activation.ACTIVATION_ISSUE_AUTH_TOKEN_LEN)]
    [InlineData("000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000", Activation.Activation.ACTIVATION_ISSUE_HMAC_MISMATCH)]
    public void ActivationAttemptReportsItsIssueAndStaysInDemo(string authToken, int issue)
    {
        Licence.ActivateRALLEREX(authToken, "Holder", "ABCDEFGHIJKL");

        Assert.Equal(issue, Licence.ActivationIssue);
        Assert.True(Licence.DemoMode);
        // An offline registration key cannot be calculated while the licence is unactivated.
        Assert.Throws<InvalidOperationException>(() => Licence.CalculateOfflineRegistrationKey("Holder", "ABCDEFGHIJKL"));
    }

    [Theory]
    [InlineData(" ABCDE-FGHIJ-KL ", "ABCDEFGHIJKL")]
    [InlineData(null, "")]
    public void NormalizeLicenseKeyDropsDashesAndTrims(string? key, string expected)
        => Assert.Equal(expected, Licence.NormalizeLicenseKey(key!));

    [Fact]
    public async Task BothActivationClientsReportTheServersRefusal()
    {
        // The server URL comes from the test host's path service.
        var server = TestHost.Paths.RALLEREXServer;
        var online = new Online.ActivationInet(new Version(60, 4, 0, 2)) { RegistrationUrl = OnlineClient.UrlCombine(server, "register.php")! };
        // The Online client returns its outcome as a result, while the Activation client below
        // reports through events.
        var result = await online.SendAsync("Holder", "ABCDEFGHIJKL", "computer", false, default);

        var client = new Activation.ActivationInet { RegistrationUrl = server };
        string? error = null, token = null;
        client.RegistrationError += (_, e) => error = e.Text;
        client.AuthTokenReceived += (_, e) => token = e.Text;
        await client.SendAsync("Holder", "ABCDEFGHIJKL", "computer", false);

        Assert.False(result.Success);
        Assert.Contains(LocalServer.RefusalReason, result.Message);
        Assert.Contains(LocalServer.RefusalReason, error);
        // A refusal raises no AuthTokenReceived event.
        Assert.Null(token);
    }

    [Fact]
    public void AboutTextShowsDemoEditionNotRegistered()
    {
        var text = TextUtils.FormatAboutText("Sequencer", "60.4.2", new RALLEREXSystemInfo(), Licence, "", "");

        Assert.Contains("DEMO Edition", text);
        Assert.Contains("Registered to: NOT REGISTERED", text);
    }
}
