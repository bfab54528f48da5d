/*
 * Checks the built starter executable under Mono in a fresh temporary folder. Each test instance
 * copies MIRETO.exe into its own folder and deletes the folder on dispose. The theory puts a
 * launcher into a subfolder and checks that the launcher wrote a file naming that subfolder as its
 * working folder. The fact leaves the launcher out and runs under a virtual X display to see a
 * window titled MIRETO appear.
 */
using System.Diagnostics;

namespace MIRETO.Tests;

/// <summary>The starter finds the launcher beside itself and starts it in its own folder.</summary>
public sealed class StarterTests : IDisposable
{
    /// <summary>
    /// xUnit builds a new instance for every test case, so each case gets its own folder and copy
    /// of the starter.
    /// </summary>
    private readonly string _dir = Directory.CreateTempSubdirectory("mireto-").FullName;

    public StarterTests() =>
        File.Copy(Path.Combine(TestPaths.StarterOutput, "MIRETO.exe"), Path.Combine(_dir, "MIRETO.exe"));

    public void Dispose() => Directory.Delete(_dir, recursive: true);

    [Theory]
    [InlineData("MIRETO.Launcher")]
    [InlineData("launcher")]
    public void StartsTheLauncherInItsFolder(string folder)
    {
        var launcherDir = Directory.CreateDirectory(Path.Combine(_dir, folder)).FullName;
        File.Copy(Path.Combine(TestPaths.StarterOutput, "MIRETO.Launcher", "MIRETO.Launcher.exe"),
            Path.Combine(launcherDir, "MIRETO.Launcher.exe"));

        // Mono is given the relative name because Run sets the working directory to the temporary
        // folder.
        Assert.Equal(0, Run("mono", "MIRETO.exe").ExitCode);

        var started = Path.Combine(launcherDir, "started.txt");
        var deadline = DateTime.UtcNow.AddSeconds(30);
        // The starter may exit before the launcher has written its file, so this polls every 100
        // ms for up to 30 seconds before reading.
        while (!File.Exists(started) && DateTime.UtcNow < deadline)
            Thread.Sleep(100);
        // The text must name the exact subfolder path, which shows the launcher was started with
        // that folder as its working directory.
        Assert.Equal("MIRETO.Launcher stand-in started in " + launcherDir, File.ReadAllText(started).Trim());
    }

    [Fact]
    public void WithoutALauncherShowsTheMessageBox()
    {
        // The message box waits for a click, so the script looks for its window and then ends the starter.
        const string script =
            "mono MIRETO.exe & p=$!; for i in $(seq 160); do " +
            "if xwininfo -root -tree | grep -q '\"MIRETO\"'; then kill $p; echo shown; exit 0; fi; sleep 0.25; done; " +
            "kill $p; exit 1";
        // xvfb-run -a picks a free display number, and the script's 160 checks of 0.25 s give the
        // window about 40 seconds.
        var run = Run("xvfb-run", "-a", "sh", "-c", script);

        Assert.Equal(0, run.ExitCode);
        Assert.Contains("shown", run.Output);
    }

    private (int ExitCode, string Output) Run(string file, params string[] args)
    {
        // Both tests read only standard output, so standard error is left unredirected.
        var psi = new ProcessStartInfo(file) { WorkingDirectory = _dir, RedirectStandardOutput = true };
        // ArgumentList passes each item as one argument, so the shell script needs no extra
        // quoting.
        foreach (var a in args)
            psi.ArgumentList.Add(a);
        using var p = Process.Start(psi)!;
        // Output is read to the end before waiting, so the child cannot stall on a full pipe while
        // the test waits for it.
        var output = p.StandardOutput.ReadToEnd();
        p.WaitForExit();
        return (p.ExitCode, output);
    }
}
