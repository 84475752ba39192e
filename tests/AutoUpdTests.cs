/*
 * Drives the AutoUpd.exe program end to end: each test gets a temporary folder with an install
 * copy, a SQLite Webcafe.mdb built from schema.sql, an update zip and a local HTTP server that
 * serves only that zip. Start launches the updater under Mono with one pipe-separated argument,
 * Press answers its dialogs through xdotool, and the tests then check the exit, the log file, the
 * database and the install folder. Dispose must run after each test to kill a leftover updater,
 * close the server and delete the folder.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using ICSharpCode.SharpZipLib.Zip;
using Xunit;

// Runs the real AutoUpd.exe from an install folder of its own, under the X display of the test run,
// against an update zip served here on 127.0.0.1, and answers its message boxes with xdotool's keys.
public class AutoUpdTests : IDisposable
{
    static readonly string bin = AppDomain.CurrentDomain.BaseDirectory;
    /// <summary>
    /// A fresh random folder per test instance, so parallel or repeated runs never share files.
    /// </summary>
    readonly string dir = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), Path.GetRandomFileName())).FullName;
    readonly string install, appData, zip;
    readonly HttpListener server = new HttpListener();
    readonly string url, download, useDownloaded;
    Process updater;

    public AutoUpdTests()
    {
        install = Directory.CreateDirectory(Path.Combine(dir, "install")).FullName;
        appData = Path.Combine(dir, "appdata");
        Directory.CreateDirectory(Path.Combine(appData, "Log"));
        // The updater runs from this copy, so whatever it replaces or renames stays inside the
        // temporary folder and the build output is untouched.
        foreach (string file in Directory.GetFiles(bin, "*.dll").Concat(new[] { Path.Combine(bin, "AutoUpd.exe") }))
            File.Copy(file, Path.Combine(install, Path.GetFileName(file)));
        // sqlite3 runs the .read command on schema.sql, creating Webcafe.mdb in the install
        // folder.
        Run("sqlite3", "\"" + Path.Combine(install, "Webcafe.mdb") + "\" \".read " + Path.Combine(bin, "schema.sql") + "\"");

        // The update carries the product's programs and a new AutoUpd.exe.
        string update = Directory.CreateDirectory(Path.Combine(dir, "update")).FullName;
        File.Copy(Path.Combine(bin, "Update.exe"), Path.Combine(update, "Update.exe"));
        File.Copy(Path.Combine(bin, "Update.exe"), Path.Combine(update, "WebcafeServer.exe"));
        File.Copy(Path.Combine(bin, "AutoUpd.exe"), Path.Combine(update, "AutoUpd.exe"));
        zip = Path.Combine(dir, "WebcafeUpdate.zip");
        // Not recursive, with an empty filter, so the zip holds just the three files at its top
        // level.
        new FastZip().CreateZip(zip, update, false, "");

        // Binding port 0 makes the system pick a free port; the listener is stopped at once so
        // HttpListener can take that port for the URL.
        TcpListener free = new TcpListener(IPAddress.Loopback, 0);
        free.Start();
        url = "http://127.0.0.1:" + ((IPEndPoint)free.LocalEndpoint).Port + "/";
        free.Stop();
        download = "DownloadPath," + url + "WebcafeUpdate.zip|VersionNo,3.1.7|UseDownloadedVersion,false";
        useDownloaded = "DownloadPath," + url + "WebcafeUpdate.zip|UseDownloadedVersion,true|DBPass,pw";
        server.Prefixes.Add(url);
        server.Start();
        server.BeginGetContext(Serve, null);
    }

    void Serve(IAsyncResult request)
    {
        HttpListenerContext context;
        try
        {
            // After Dispose closes the server, the pending callback fires and EndGetContext
            // throws, which ends the accept loop here.
            context = server.EndGetContext(request);
        }
        catch (Exception)
        {
            return; // closed
        }
        // Re-armed before the response is written, so a further request from the updater is
        // accepted while this one is still being served.
        server.BeginGetContext(Serve, null);
        if (context.Request.Url.AbsolutePath == "/WebcafeUpdate.zip")
            using (FileStream file = File.OpenRead(zip))
            {
                // Setting the length first makes the response carry a Content-Length header rather
                // than being chunked.
                context.Response.ContentLength64 = file.Length;
                file.CopyTo(context.Response.OutputStream);
            }
        else
            context.Response.StatusCode = 404;
        context.Response.Close();
    }

    public void Dispose()
    {
        // A test that fails mid-dialog leaves the updater running; it is killed so the folder it
        // runs from can be deleted.
        if (updater != null && !updater.HasExited)
            updater.Kill();
        server.Close();
        Directory.Delete(dir, true);
    }

    static string Run(string program, string arguments)
    {
        ProcessStartInfo start = new ProcessStartInfo(program, arguments) { UseShellExecute = false, RedirectStandardOutput = true, RedirectStandardError = true };
        using (Process process = Process.Start(start))
        {
            string output = process.StandardOutput.ReadToEnd();
            // Standard error is read to its end and discarded; only standard output is returned.
            process.StandardError.ReadToEnd();
            process.WaitForExit();
            return output;
        }
    }

    // Runs AutoUpd.exe with the AppDataPath and the fields given, or with no argument where fields is null.
    void Start(string fields)
    {
        ProcessStartInfo start = new ProcessStartInfo("mono", "AutoUpd.exe" + (fields == null ? "" : " \"AppDataPath," + appData + "|" + fields + "\"")) { WorkingDirectory = install, UseShellExecute = false };
        // MONO_IOMAP=all has Mono map Windows-style paths, with backslashes and any letter case,
        // onto the Unix file system.
        start.EnvironmentVariables["MONO_IOMAP"] = "all";
        updater = Process.Start(start);
    }

    // Waits for the visible window named name (a button), focuses it, then presses keys, or clicks it
    // where keys is null, and waits until it has gone.
    static void Press(string name, string keys)
    {
        // The --sync flag makes xdotool wait until a matching window shows, and timeout 60 bounds
        // that wait; the name is anchored with ^ and $ so "OK" cannot match a longer title.
        string search = "60 xdotool search --sync --onlyvisible --name \"^" + name + "$\"";
        // The first output line is the window id; when the wait timed out the output is empty and
        // the next assertion fails.
        string window = Run("timeout", search).Split('\n')[0];
        Assert.NotEqual("", window);
        // A short pause before focusing so the dialog is ready to take keys.
        Thread.Sleep(500);
        // With no keys, the mouse is moved 5,5 pixels into the window and clicked; otherwise keys
        // are sent, where "Tab space" moves focus to the next button and presses it.
        Run("xdotool", "windowfocus " + window + (keys == null ? " mousemove --window " + window + " 5 5 click 1" : " key " + keys));
        // Waits until this id is no longer among the visible windows of that name, so the next
        // Press cannot find the same dialog again.
        Until(() => !Run("xdotool", "search --onlyvisible --name \"^" + name + "$\"").Contains(window));
    }

    static void Until(Func<bool> condition)
    {
        for (int tries = 0; !condition(); tries++)
        {
            // 120 tries of 500 ms give about a minute before the test fails.
            Assert.True(tries < 120, "timed out");
            Thread.Sleep(500);
        }
    }

    string Log()
    {
        string[] logs = Directory.GetFiles(Path.Combine(appData, "Log"));
        // Only the first file in the Log folder is read; an empty string stands for no log yet.
        return logs.Length == 0 ? "" : File.ReadAllText(logs[0]);
    }

    string DownloadedVersion()
    {
        // Trim drops the trailing newline sqlite3 prints; no matching row also gives an empty
        // string.
        return Run("sqlite3", "\"" + Path.Combine(install, "Webcafe.mdb") + "\" \"select FieldValue from GenericSetup where FieldName='DownloadedVersion'\"").Trim();
    }

    // A process named name, as the product's own would be.
    Process Sleeper(string name)
    {
        string copy = Path.Combine(dir, name);
        // A copy of /bin/sleep under the given name, so a lookup of processes by that name finds
        // it; it sleeps 120 seconds.
        Run("cp", "/bin/sleep " + copy);
        return Process.Start(new ProcessStartInfo(copy, "120") { UseShellExecute = false });
    }

    [Fact]
    public void WithoutArgumentsItSaysSoAndExits()
    {
        Start(null);
        Press("OK", "Return");
        Assert.True(updater.WaitForExit(30000));
    }

    [Fact]
    public void DownloadRecordsTheVersionAndNoKeepsTheZipForLater()
    {
        Start(download);
        Press("Yes", "Tab space");
        Assert.True(updater.WaitForExit(30000));
        Assert.Equal("3.1.7", DownloadedVersion());
        Assert.True(File.Exists(Path.Combine(install, "Temp", "WebcafeUpdate.zip")));
        Assert.Contains("Status : Download complete..", Log());
        Assert.Contains("Update install later..", Log());
    }

    [Fact]
    public void AFailedDownloadLogsAnErrorAndCloseExits()
    {
        // The URL then names missing.zip, which Serve answers with 404.
        Start(download.Replace("WebcafeUpdate", "missing"));
        Until(() => Log().Contains("Error.."));
        Press("Close", null);
        Assert.True(updater.WaitForExit(30000));
    }

    [Fact]
    public void InstallingTheDownloadedZipStopsTheProductCopiesAndStartsTheServer()
    {
        Directory.CreateDirectory(Path.Combine(install, "Temp"));
        File.Copy(zip, Path.Combine(install, "Temp", "WebcafeUpdate.zip"));
        // The updater is expected to stop this process, which the later WaitForExit checks.
        Process pm = Sleeper("PM");
        Start(useDownloaded);
        Press("Yes", "Return");
        Until(() => Log().Contains("Webcafe updates finished.."));
        Assert.True(pm.WaitForExit(10000));
        Assert.True(File.Exists(Path.Combine(install, "WebcafeServer.exe")));
        // The updater leaves exactly one AutoUpd.exe*.uld file beside the new AutoUpd.exe.
        Assert.Single(Directory.GetFiles(install, "AutoUpd.exe*.uld"));
        Assert.Equal("", DownloadedVersion());

        Press("Start Webcafe Server", null);
        Assert.True(updater.WaitForExit(30000));
        string ran = File.ReadAllText(Path.Combine(install, "StandIn.log"));
        Assert.Contains("Update.exe ran with arguments: pw", ran);
        Assert.Contains("WebcafeServer.exe ran with arguments:", ran);
    }

    [Fact]
    public void WithoutTheLogFolderEachLineFailsInABoxAndTheUpdateGoesOn()
    {
        // With no Log folder, each log write fails and shows its own OK box, hence the OK presses
        // around the Yes box.
        Directory.Delete(Path.Combine(appData, "Log"));
        Directory.CreateDirectory(Path.Combine(install, "Temp"));
        File.Copy(zip, Path.Combine(install, "Temp", "WebcafeUpdate.zip"));
        Start(useDownloaded);
        Press("OK", "Return");
        Press("Yes", "Tab space");
        Press("OK", "Return");
        Assert.True(updater.WaitForExit(30000));
    }

    [Fact]
    public void WhileWebcafeserverRunsCancelEndsTheUpdate()
    {
        Process webcafeserver = Sleeper("Webcafeserver");
        try
        {
            Start(download);
            Press("Yes", "Return");
            // The running Webcafeserver makes the updater show a Retry box; Tab space picks the
            // button after Retry, which ends the update.
            Press("Retry", "Tab space");
            Assert.True(updater.WaitForExit(30000));
            Assert.Contains("User cancelled update..", Log());
            Assert.False(File.Exists(Path.Combine(install, "Update.exe")));
        }
        finally
        {
            // The sleeper would outlive the test by up to two minutes, so it is killed whether the
            // asserts pass or not.
            webcafeserver.Kill();
        }
    }

    [Fact]
    public void WithNoDownloadedZipAndNoDatabaseItDownloadsAndGoesOn()
    {
        // Without the database the updater shows two OK boxes, for the failed connection and the
        // missing zip, before asking Yes or No.
        File.Delete(Path.Combine(install, "Webcafe.mdb"));
        Start(useDownloaded);
        Press("OK", "Return");
        Press("OK", "Return");
        Press("Yes", "Tab space");
        Assert.True(updater.WaitForExit(30000));
        Assert.Contains("Autoupdate - frmMain_Load - Database connection failed..", Log());
        Assert.Contains("Update file not found..", Log());
        Assert.Contains("Update install later..", Log());
    }
}
