/*
 * Runs the launcher scene against a local content server. Each test seeds the server's version
 * folders and the install folder's files, loads the scene, then steps frames until the log, the
 * files or the shown screen reach the expected state. The constructor builds versions 1.0 and 1.1
 * in a content folder beside the install folder, names 1.0 in free.txt, and points both host names
 * at the server before any scene is loaded. log() reads the launcher's debug.log while it is still
 * being written, and installed() writes the files of an earlier, checked install.
 */
using System;
using System.IO;
using UnityEngine;
using Xunit;
using Object = UnityEngine.Object;

// The launcher's jobs, against the stand-in server on a free loopback port.
public class LauncherTests : SceneTest {
    readonly string content;
    /// <summary>
    /// Serves the content folder; a port of 0 lets the system pick a free one, which Port then
    /// reports.
    /// </summary>
    readonly LauncherServer server;

    public LauncherTests() {
        content = Path.Combine(folder, "content");
        version("1.0");
        version("1.1");
        File.WriteAllText(Path.Combine(content, "free.txt"), "1.0");
        server = new LauncherServer(content, 0);
        // Both host names go to the same loopback address and port, so every request the launcher
        // makes reaches this server.
        Environment.SetEnvironmentVariable("UNITY_HOSTS", "launcher.example=127.0.0.1:" + server.Port + ",cdn.example=127.0.0.1:" + server.Port);
    }

    public override void Dispose() {
        // The server is stopped before the base class deletes the temporary folder that holds its
        // content.
        server.Dispose();
        base.Dispose();
    }

    /// <summary>
    /// Lays out one server version as v/Game.exe and v/data/level1.txt; each file's text names the
    /// version, so the tests can tell which version was installed.
    /// </summary>
    void version(string v) {
        Directory.CreateDirectory(Path.Combine(content, v, "data"));
        File.WriteAllText(Path.Combine(content, v, "Game.exe"), "game " + v);
        File.WriteAllText(Path.Combine(content, v, "data", "level1.txt"), "level " + v);
    }

    // A returning free user with version v installed and checked.
    static void installed(string v) {
        // The backslash paths are relative to the install folder. On a Unix host the backslashes
        // are part of one file name, so no data folder has to exist.
        File.WriteAllText("user.dat", "FREE\n");
        File.WriteAllText("ver.dat", v);
        File.WriteAllText("hc.dat", "1\n");
        File.WriteAllText(@".\Game.exe", "game " + v);
        File.WriteAllText(@".\data\level1.txt", "level " + v);
    }

    static string log() {
        // OpenOrCreate returns an empty log rather than throwing before the launcher has made the
        // file, and the sharing flags let the file be read while the launcher keeps it open.
        using var reader = new StreamReader(new FileStream("debug.log", FileMode.OpenOrCreate, FileAccess.Read, FileShare.ReadWrite | FileShare.Delete));
        return reader.ReadToEnd();
    }

    [Fact]
    public void StartUpClearsTheLogFetchesFromTheServerAndAsksForALogin() {
        File.WriteAllText("debug.log", "earlier run\n");
        load("launcher");
        // The old line must be gone only after all three start-up fetches are logged, so the
        // launcher empties the log at start.
        until(() => log().Contains("Getting Base URL - Success") && log().Contains("Getting Message - Success") && log().Contains("Got Max Tier Version"));
        untilShown("emailAddress input \"\"");
        Assert.DoesNotContain("earlier run", log());
        Assert.Contains("PatreonVersion button \"Patreon Version\" disabled", show());
    }

    [Fact]
    public void APatreonLoginThatTheServerDoesNotKnowGetsNoVersionAndTheUpgrade() {
        load("launcher");
        untilShown("emailAddress");
        run("type emailAddress someone@example.com");
        // Clicking a disabled button prints "<name> is disabled", so the click is repeated each
        // frame until it prints nothing, meaning the button was enabled and the click went
        // through.
        until(() => run("click PatreonVersion") == "");
        untilShown("noVersion");
        Assert.Equal("someone@example.com", File.ReadAllText("user.dat").Trim());
        Assert.Contains("PatreonUpgradeButton button \"Upgrade to v1.1 on Patreon\"", show());
    }

    [Fact]
    public void FreeVersionStaysDisabled() {
        load("launcher");
        untilShown("emailAddress");
        Assert.Equal("FreeVersion is disabled\n", run("click FreeVersion"));
        // The disabled click must not store a user either.
        Assert.False(File.Exists("user.dat"));
    }

    [Fact]
    public void AReturningFreeUserGetsTheFreeVersionDownloadedAndChecked() {
        File.WriteAllText("user.dat", "FREE\n");
        load("launcher");
        untilShown("LaunchGameButton");
        Assert.Equal("game 1.0", File.ReadAllText(@".\Game.exe"));
        Assert.Equal("level 1.0", File.ReadAllText(@".\data\level1.txt"));
        Assert.Equal("1", File.ReadAllText("hc.dat").Trim());
        Assert.Equal("1.0", File.ReadAllText("ver.dat"));
        Assert.Equal("100%", Object.FindObjectOfType<HashCheck>().overallProgressText.text);
        Assert.Contains("versionText \"v1.0\"", show());
    }

    [Fact]
    public void AServerFileThatDoesNotMatchItsListedHashEndsTheDownloadWithTheError() {
        File.WriteAllText("user.dat", "FREE\n");
        load("launcher");
        // The hash list is already on disk before the server copy changes, so it still holds the
        // hash of the old level1.txt, which no longer matches the download.
        until(() => File.Exists("hashfile.txt"));
        File.WriteAllText(Path.Combine(content, "1.0", "data", "level1.txt"), "changed on the server");
        untilShown("networkErrorText");
        Assert.Contains(@"Hash check failed on file (.\data\level1.txt)", log());
        // A failed check leaves no hc.dat, so the next start does not treat the install as
        // checked.
        Assert.False(File.Exists("hc.dat"));
    }

    [Fact]
    public void AnInstalledAndCheckedVersionIsReadyWithoutDownloading() {
        installed("1.0");
        load("launcher");
        untilShown("LaunchGameButton");
        Assert.Contains("Local version ready", log());
        Assert.DoesNotContain("Downloading Hash", log());
    }

    [Fact]
    public void AVersionAHundredthOrMoreAboveIsOfferedAndInstalledOnClick() {
        installed("1.0");
        // The server now offers 1.1 against the installed 1.0, a step of 0.1, which is at least
        // 0.01, so the launcher waits for the button instead of updating.
        File.WriteAllText(Path.Combine(content, "free.txt"), "1.1");
        load("launcher");
        untilShown("newVersionButton");
        run("click newVersionButton");
        until(() => File.Exists("hc.dat") && File.ReadAllText("ver.dat") == "1.1");
        Assert.Equal("game 1.1", File.ReadAllText(@".\Game.exe"));
    }

    [Fact]
    public void AVersionLessThanAHundredthAboveIsInstalledByItself() {
        // From 1.0 to 1.005 is a step of 0.005, under 0.01, so no button is needed and the update
        // starts by itself.
        installed("1.0");
        version("1.005");
        File.WriteAllText(Path.Combine(content, "free.txt"), "1.005");
        load("launcher");
        until(() => File.Exists("hc.dat") && File.ReadAllText("ver.dat") == "1.005");
        Assert.Equal("game 1.005", File.ReadAllText(@".\Game.exe"));
    }

    [Theory]
    [InlineData("Yes", "game 1.0")]
    [InlineData("No", "game 1.1")]
    public void AnOlderServerVersionIsInstalledOnlyWhenTheUserAgrees(string answer, string game) {
        // free.txt still names 1.0, so after signing in again as FREE the server version is older
        // than the installed 1.1.
        installed("1.1");
        load("launcher");
        untilShown("LaunchGameButton");
        run("click changeAccountButton");
        untilShown("emailAddress");
        run("type emailAddress FREE");
        until(() => run("click PatreonVersion") == "");
        untilShown("Would you like to downgrade?");
        run("click " + answer);
        untilShown("LaunchGameButton");
        // "Yes" installs 1.0 over the game; "No" keeps the 1.1 file in place.
        Assert.Equal(game, File.ReadAllText(@".\Game.exe"));
    }

    [Fact]
    public void CheckFilesDownloadsAChangedFileAgain() {
        installed("1.0");
        File.WriteAllText(@".\data\level1.txt", "changed");
        load("launcher");
        untilShown("LaunchGameButton");
        run("click checkFilesButton");
        until(() => File.Exists("hc.dat") && File.ReadAllText(@".\data\level1.txt") == "level 1.0");
        // The count in the log line is the number of files that failed the check; here it is only
        // level1.txt.
        Assert.Contains("File must be downloaded (1)", log());
    }

    [Fact]
    public void ChangeAccountForgetsTheUserAndTheInstallState() {
        installed("1.0");
        load("launcher");
        untilShown("LaunchGameButton");
        run("click changeAccountButton");
        untilShown("emailAddress");
        Assert.All(new[] { "user.dat", "hc.dat", "ver.dat", "hashfile.txt" }, f => Assert.False(File.Exists(f)));
    }

    [Fact]
    public void UpgradeOpensThePatreonPageAndAsksToReopen() {
        installed("1.0");
        load("launcher");
        untilShown("Upgrade to v1.1 on Patreon");
        run("click Upgrade to v1.1 on Patreon");
        // OpenURL writes to the console that load redirected, so the page request can be checked
        // there.
        Assert.Contains("OpenURL https://www.patreon.com/lanvato", console.ToString());
        Assert.Contains("After upgrading your tier", show());
    }

    [Fact]
    public void LaunchStartsTheGameAtItsWindowsPathAndQuits() {
        installed("1.0");
        // Here the Windows path <install folder>\Game.exe names a file beside the install folder.
        string game = Directory.GetCurrentDirectory() + "\\Game.exe";
        // A shell script stands in for the game; the file written in the working folder is its
        // sign that it ran.
        File.WriteAllText(game, "#!/bin/sh\ntouch launched\n");
        File.SetUnixFileMode(game, UnixFileMode.UserRead | UnixFileMode.UserWrite | UnixFileMode.UserExecute);
        load("launcher");
        untilShown("LaunchGameButton");
        run("click LaunchGameButton");
        // The quit request is checked right after the click, before the game has finished
        // starting.
        Assert.True(PlayerLoop.quitRequested);
        until(() => File.Exists("launched"));
    }

    [Fact]
    public void QuitEndsThePlayer() {
        load("launcher");
        untilShown("emailAddress");
        run("click QuitGame");
        Assert.True(PlayerLoop.quitRequested);
    }

    [Theory]
    [InlineData(true)]
    [InlineData(false)]
    public void WithoutInternetTheErrorShowsAndOnlyACheckedVersionIsReady(bool checkedBefore) {
        if (checkedBefore) {
            installed("1.0");
        }
        server.Dispose();
        load("launcher");
        // Every request fails (the e-mail check too, for a known user), then two frames take the launcher to its screen.
        until(() => log().Split("Connection Error").Length == (checkedBefore ? 5 : 4));
        PlayerLoop.Step();
        PlayerLoop.Step();
        Assert.Contains("networkErrorText", show());
        Assert.Equal(checkedBefore, show().Contains("LaunchGameButton"));
        Assert.Equal(checkedBefore, show().Contains("versionText \"v1.0\""));
        Assert.DoesNotContain("emailAddress", show());
    }

    [Fact]
    public void ADisabledInstallerShowsTheMessageThatLeadsToPatreon() {
        File.WriteAllText(Path.Combine(content, "message.txt"), "0The installer is closed today.");
        load("launcher");
        untilShown("The installer is closed today.");
        run("click Go to Patreon");
        Assert.Contains("OpenURL https://www.patreon.com/lanvato", console.ToString());
        // The login input never appears, so a closed installer does not go on to sign in.
        Assert.DoesNotContain("emailAddress", show());
    }

    [Fact]
    public void TheBackgroundChangesAfterTenSeconds() {
        load("launcher");
        // Waiting ten seconds fits within until's one-minute limit.
        untilShown("bgPanel sprite secondImage");
    }

    [Fact]
    public void AHashFileEntryOutsideTheInstallFolderIsSkipped() {
        File.WriteAllText("user.dat", "FREE\n");
        load("launcher");
        until(() => File.Exists("hashfile.txt"));
        // The downloaded hash file, before it is read, as a tampered server would send it.
        File.AppendAllText("hashfile.txt", "../outside.txt:00000000000000000000000000000000:1\n");
        untilShown("LaunchGameButton");
        // The launcher still reaches the launch button, logging the skipped line rather than
        // failing the install.
        Assert.Contains("Skipping entry outside install folder (../outside.txt)", log());
    }
}
