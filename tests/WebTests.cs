/*
 * Runs the lyrics finder, sign-in and subscription check against a separate services program on a
 * free loopback port. Because xUnit builds a new instance per test, each test gets its own program
 * and Host. The constructor writes one lyrics file for the program, starts it under mono, waits
 * for its first output line and publishes its address in WEB_SERVICES_URL. Dispose stops the
 * program unless a test already has.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using UnityEngine;
using Xunit;

/// <summary>The lyrics finder, sign-in and subscription check against the services program on 127.0.0.1.</summary>
public class WebTests : IDisposable
{
    private readonly Host host = new Host();
    private readonly Process services;
    private readonly string url;

    public WebTests()
    {
        // Binding to port 0 lets the system pick a free port, which is read back and released for
        // the services program.
        TcpListener probe = new TcpListener(IPAddress.Loopback, 0);
        probe.Start();
        int port = ((IPEndPoint)probe.LocalEndpoint).Port;
        probe.Stop();
        string folder = host.Path("lyrics-service");
        Directory.CreateDirectory(folder);
        // The file name holds the artist and title to look up. The text carries a double space, a
        // note sign and a long dash that the finder is expected to strip.
        File.WriteAllText(Path.Combine(folder, "Some Artist - Some Song.txt"), "Hello  darkness ♪\n[Chorus] my—friend");
        // The executable sits four levels above the test output folder, under a folder named after
        // the parent of BaseDirectory, then net48.
        string exe = Path.GetFullPath(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "../../../../stubs/Services/bin",
            new DirectoryInfo(AppDomain.CurrentDomain.BaseDirectory).Parent.Name, "net48/Services.exe"));
        services = Process.Start(new ProcessStartInfo("mono", $"\"{exe}\" {port} \"{folder}\"") { UseShellExecute = false, RedirectStandardOutput = true });
        // Blocks until the program writes its first line, so no test calls it before it is ready.
        services.StandardOutput.ReadLine();
        url = "http://127.0.0.1:" + port;
        Environment.SetEnvironmentVariable("WEB_SERVICES_URL", url);
    }

    public void Dispose()
    {
        // Kill is skipped when a test has already stopped the program.
        if (!services.HasExited)
        {
            services.Kill();
        }
        host.Dispose();
    }

    [Fact]
    public void LyricsAreFoundFormattedAndUsedInTheEditor()
    {
        Directory.CreateDirectory(host.Path("Track", "SD"));
        File.WriteAllText(host.Path("Track", "lyrics.txt"), "");
        // "some ARTIST" and "some song" are expected to match "Some Artist - Some Song" despite
        // case.
        host.Run("load tracks", "wait 0.1", "call TrackListingManager.EditFile", "set LyricsFinder.artist.text some ARTIST",
            "set LyricsFinder.track.text some song", "call LyricsFinder.GetLyricsButton", "wait 3", "show LyricsFinder",
            "call LyricsFinder.UseLyrics", "call LyricsFinder.loadingGif.SetActive true", "wait 0.35");
        LyricsFinder finder = Host.Find<LyricsFinder>();
        // The double space collapses and the note and dash go, while "[Chorus]" and the line break
        // stay.
        Assert.Equal("Hello darkness \n[Chorus] myfriend", Host.Find<LyricsEditor>().lyricsInputField.text);
        Assert.Equal(new[] { "", "", "" }, new[] { finder.response.text, finder.artist.text, finder.track.text });
        Assert.False(finder.useButton.activeSelf);
        // After the loading GIF is reactivated and 0.35 passes, its shown sprite must have moved
        // off the first frame.
        Assert.NotSame(finder.loadingGif.GetComponent<GIFAnimator>().frames[0], finder.loadingGif.GetComponent<UnityEngine.UI.Image>().sprite);
    }

    [Fact]
    public void AnUnknownSongIsNotFoundAndAStoppedServiceIsAnError()
    {
        // A title with no file gives "Lyrics not found." and hides the GIF. After the program is
        // killed and has exited, the same search gives the fetch error.
        host.Run("load tracks", "wait 0.1", "set LyricsFinder.track.text nothing", "call LyricsFinder.GetLyricsButton", "wait 3");
        Assert.Equal("Lyrics not found.", Host.Find<LyricsFinder>().response.text);
        Assert.False(Host.Find<LyricsFinder>().loadingGif.activeSelf);
        services.Kill();
        services.WaitForExit();
        host.Run("load tracks", "wait 0.1", "call LyricsFinder.GetLyricsButton", "wait 3");
        Assert.Equal("Error fetching lyrics.", Host.Find<LyricsFinder>().response.text);
    }

    [Fact]
    public void SignInIsCheckedThenRefusedAndPagesOpen()
    {
        // Signing in without a password is refused before any request. With one, the program
        // rejects the pair, and the login panel stays open.
        string output = host.Run("click AccountSettings.activationButton", "set AccountSettings.emailInput.text me@example.com",
            "click AccountSettings.signInButton", "show AccountSettings.message", "set AccountSettings.passwordInput.text secret",
            "click AccountSettings.signInButton", "wait 3", "click AccountSettings.newAccountButton",
            "call AccountSettings.OpenPrivacyPolicy", "call AccountSettings.OpenEULA", "call AccountSettings.SetActivateButtonText yearly");
        AccountSettings account = Host.Find<AccountSettings>();
        Assert.Contains("message text=\"Please enter your email and password.\"", output);
        Assert.Equal("Invalid email or password.", account.message.text);
        Assert.True(account.loginPanel.activeSelf);
        Assert.Equal("PREMIUM ACCOUNT", account.activationButton.GetComponentInChildren<TMPro.TMP_Text>().text);
        Assert.Equal(Color.blue, account.activationButton.GetComponent<UnityEngine.UI.Image>().color);
        foreach (string page in new[] { "login.php", "legal/Privacy", "legal/EULA" })
        {
            Assert.Contains("Open URL: https://accounts.example/" + page, output);
        }
        host.Run("click AccountSettings.activationButton", "click AccountSettings.cancelButton", "call AccountSettings.SetActivateButtonText free");
        account = Host.Find<AccountSettings>();
        Assert.False(account.loginPanel.activeSelf);
        Assert.Equal("ACTIVATE ACCOUNT", account.activationButton.GetComponentInChildren<TMPro.TMP_Text>().text);
        // Pointing the address at port 1 instead of the program makes sign-in end in the
        // connection error.
        Environment.SetEnvironmentVariable("WEB_SERVICES_URL", "http://127.0.0.1:1");
        host.Run("set AccountSettings.emailInput.text me@example.com", "set AccountSettings.passwordInput.text secret",
            "click AccountSettings.signInButton", "wait 3");
        Assert.Equal("Connection error. Please try again.", Host.Find<AccountSettings>().message.text);
    }

    [Fact]
    public void AnExpiredAccountAsksTheSubscriptionServiceAndStaysFree()
    {
        // An empty script runs first, then a wait of 3. The saved settings.json must still hold an
        // account code ending in "|free".
        host.Run();
        string output = host.Run("wait 3");
        Assert.Contains("No Subscription details", output);
        string code = JsonUtility.FromJson<UserSettings>(host.Read("Playlists", "settings.json")).accountCode;
        Assert.EndsWith("|free", Host.Find<FileSystemManager>().Decrypt(code));
    }
}
