using System;
using System.Diagnostics;
using System.IO;
using System.IO.Compression;
using System.Reflection;

internal static class Program
{
    private const string PayloadResource = "TerraceDSP.Payload.zip";

    private static int Main()
    {
        // A fresh GUID folder per run keeps runs apart, and ExtractToDirectory would throw on
        // files already present.
        string tempDir = Path.Combine(
            Path.GetTempPath(),
            "TerraceDSP-Setup-" + Guid.NewGuid().ToString("N"));
        int exitCode;

        try
        {
            Directory.CreateDirectory(tempDir);
            string payloadZip = Path.Combine(tempDir, "TerraceDSP-Payload.zip");

            using (Stream resource = Assembly.GetExecutingAssembly()
                .GetManifestResourceStream(PayloadResource))
            {
                if (resource == null)
                {
                    throw new InvalidOperationException("Embedded TerraceDSP payload is missing.");
                }

                using (FileStream file = File.Create(payloadZip))
                {
                    resource.CopyTo(file);
                }
            }

            string payloadDir = Path.Combine(tempDir, "payload");
            ZipFile.ExtractToDirectory(payloadZip, payloadDir);

            string installer = Path.Combine(
                payloadDir,
                "TerraceDSP",
                "install-terrace-windows-payload.ps1");

            if (!File.Exists(installer))
            {
                throw new FileNotFoundException(
                    "TerraceDSP payload installer is missing.",
                    installer);
            }

            string installRoot = Path.Combine(
                Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData),
                "TerraceDSP");
            // -ReplaceExisting is passed only when an earlier per-user install folder exists.
            bool replaceExisting = Directory.Exists(installRoot);
            // Everything after -File goes to the script as its own parameters, so PowerShell
            // options must come before it.
            string arguments =
                "-NoLogo -NoProfile -ExecutionPolicy Bypass -File " +
                Quote(installer) +
                " -AllowTestSignedDriver" +
                (replaceExisting ? " -ReplaceExisting" : "");

            ProcessStartInfo startInfo = new ProcessStartInfo(
                "powershell.exe",
                arguments);
            // Without the shell, PowerShell shares this console and its output shows here.
            startInfo.UseShellExecute = false;

            using (Process process = Process.Start(startInfo))
            {
                if (process == null)
                {
                    throw new InvalidOperationException("PowerShell installer could not be started.");
                }

                process.WaitForExit();
                if (process.ExitCode != 0)
                {
                    Console.Error.WriteLine(
                        "TerraceDSP installation failed with exit code " + process.ExitCode + ".");
                }

                exitCode = process.ExitCode;
            }
        }
        catch (Exception ex)
        {
            Console.Error.WriteLine("TerraceDSP Setup failed: " + ex.Message);
            exitCode = 1;
        }
        finally
        {
            // Cleanup errors are swallowed so they never replace the exit code already chosen.
            try
            {
                if (Directory.Exists(tempDir))
                {
                    Directory.Delete(tempDir, recursive: true);
                }
            }
            catch
            {
            }
        }

        return exitCode;
    }

    /// <summary>
    /// Wraps a path in double quotes so spaces keep it one argument.
    /// </summary>
    private static string Quote(string value)
    {
        return "\"" + value.Replace("\"", "\\\"") + "\"";
    }
}
