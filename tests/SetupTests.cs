using System;
using System.Diagnostics;
using System.IO;
using Xunit;

public class SetupTests
{
    private static string NewDir()
    {
        return Directory.CreateDirectory(
            Path.Combine(Path.GetTempPath(), "setup-test-" + Guid.NewGuid().ToString("N"))).FullName;
    }

    /// <summary>
    /// Runs the built Setup with its own data and temp folders; powershell.exe is found only
    /// when stubs/ and the PowerShell tool in .tools are put on PATH.
    /// </summary>
    private static int RunSetup(string dataHome, string tempDir, bool withPowerShell, out string stderr)
    {
        string root = Path.GetFullPath(Path.Combine(AppContext.BaseDirectory, "../../../.."));
        ProcessStartInfo info = new ProcessStartInfo(Path.Combine(AppContext.BaseDirectory, "TerraceDSP-Setup"));
        info.RedirectStandardError = true;
        info.Environment["XDG_DATA_HOME"] = dataHome;
        info.Environment["TMPDIR"] = tempDir;
        if (withPowerShell)
        {
            // Unix PATH uses ':'; stubs come first so they shadow any real tools of the same name.
            info.Environment["PATH"] = Path.Combine(root, "stubs") + ":" + Path.Combine(root, ".tools") + ":" + info.Environment["PATH"];
        }
        using (Process process = Process.Start(info))
        {
            // Read stderr to the end before waiting, or the child can block on a full pipe and
            // WaitForExit never returns.
            stderr = process.StandardError.ReadToEnd();
            process.WaitForExit();
            return process.ExitCode;
        }
    }

    [Fact]
    public void InstallsThenReplacesEarlierInstall()
    {
        string dataHome = NewDir();
        string tempDir = NewDir();
        string installRoot = Path.Combine(dataHome, "TerraceDSP");
        string stderr;

        Assert.Equal(0, RunSetup(dataHome, tempDir, true, out stderr));
        // A stray file after the first run shows whether the second run replaces the folder rather
        // than merging into it.
        File.WriteAllText(Path.Combine(installRoot, "extra.txt"), "left over");
        Assert.Equal(0, RunSetup(dataHome, tempDir, true, out stderr));

        Assert.True(File.Exists(Path.Combine(installRoot, "install-terrace-windows-payload.ps1")));
        Assert.False(File.Exists(Path.Combine(installRoot, "extra.txt")));
        // Setup must remove its staging folders from TMPDIR.
        Assert.Empty(Directory.GetDirectories(tempDir, "TerraceDSP-Setup-*"));
    }

    [Fact]
    public void PassesOnInstallerFailure()
    {
        string dataHome = NewDir();
        // A plain file where the install folder belongs makes the installer fail.
        File.WriteAllText(Path.Combine(dataHome, "TerraceDSP"), "not a folder");
        string stderr;

        Assert.Equal(1, RunSetup(dataHome, NewDir(), true, out stderr));
        Assert.Contains("TerraceDSP installation failed with exit code 1.", stderr);
    }

    [Fact]
    public void ReportsMissingPowerShell()
    {
        string stderr;

        // PATH is left as is, so powershell.exe is not found.
        Assert.Equal(1, RunSetup(NewDir(), NewDir(), false, out stderr));
        Assert.Contains("TerraceDSP Setup failed:", stderr);
    }
}
