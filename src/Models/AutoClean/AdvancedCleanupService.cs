using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Text;
using System.Text.RegularExpressions;
using DiskSpaceCleaner.Helpers;

namespace DiskSpaceCleaner.Models.AutoClean
{
    /// <summary>
    /// Runs the Windows tools behind the Auto Clean items that are not plain files (powercfg,
    /// vssadmin, DISM, wevtutil, PowerShell, diskpart, wsl, docker, takeown, icacls) and gives
    /// back their exit code and output. The system tools are started from the System32 folder of
    /// the Windows directory.
    /// </summary>
    public class AdvancedCleanupService
    {
        private static readonly Regex SizePattern = new(@"(\d+(?:[.,]\d+)?)\s*(bytes|[KMGT]i?B|B)\b", RegexOptions.IgnoreCase);

        /// <summary>
        /// Runs a program and waits for it. A program that cannot be started gives exit code -1;
        /// a cancelled token kills it and also gives -1. The output is the standard output only. Its
        /// input is closed at once, so a program that asks a question cannot wait for an answer.
        /// </summary>
        public (int ExitCode, string Output) Run(string fileName, string arguments, CancellationToken ct = default, Encoding? outputEncoding = null)
        {
            try
            {
                using var process = Process.Start(new ProcessStartInfo(fileName, arguments)
                {
                    UseShellExecute = false,
                    CreateNoWindow = true,
                    RedirectStandardInput = true,
                    RedirectStandardOutput = true,
                    RedirectStandardError = true,
                    StandardOutputEncoding = outputEncoding
                })!;
                process.StandardInput.Close();
                var output = process.StandardOutput.ReadToEndAsync();
                var errors = process.StandardError.ReadToEndAsync();
                try
                {
                    process.WaitForExitAsync(ct).GetAwaiter().GetResult();
                }
                catch (OperationCanceledException)
                {
                    process.Kill(true);
                    return (-1, string.Empty);
                }

                Debug.WriteLine($"[Tool] {Path.GetFileName(fileName)} {arguments} -> {process.ExitCode} {errors.Result}");
                return (process.ExitCode, output.Result);
            }
            catch (Exception ex) when (ex is System.ComponentModel.Win32Exception or InvalidOperationException)
            {
                Debug.WriteLine($"[Tool] 无法启动 {fileName}: {ex.Message}");
                return (-1, string.Empty);
            }
        }

        public (int ExitCode, string Output) RunSystemTool(string exeName, string arguments, CancellationToken ct = default) =>
            Run(Path.Combine(CleanupHelper.GetWindowsDirectory(), "System32", exeName), arguments, ct);

        /// <summary>
        /// Runs a Windows PowerShell script; the exit code is 1 when any command of the script
        /// reported an error.
        /// </summary>
        public (int ExitCode, string Output) RunPowerShell(string script, CancellationToken ct = default)
        {
            var full = "[Console]::OutputEncoding = [Text.Encoding]::UTF8; " + script + "; exit [int]($Error.Count -gt 0)";
            var encoded = Convert.ToBase64String(Encoding.Unicode.GetBytes(full));
            return Run(Path.Combine(CleanupHelper.GetWindowsDirectory(), "System32", "WindowsPowerShell", "v1.0", "powershell.exe"),
                "-NoProfile -NonInteractive -ExecutionPolicy Bypass -EncodedCommand " + encoded, ct, Encoding.UTF8);
        }

        /// <summary>
        /// Compacts a virtual disk file (.vhdx) with diskpart so that the space freed inside it is
        /// given back to the drive. The disk must not be in use.
        /// </summary>
        public bool CompactVirtualDisk(string vhdxPath)
        {
            var script = Path.GetTempFileName();
            try
            {
                File.WriteAllLines(script, new[] { $"select vdisk file=\"{vhdxPath}\"", "attach vdisk readonly", "compact vdisk", "detach vdisk" });
                return RunSystemTool("diskpart.exe", $"/s \"{script}\"").ExitCode == 0;
            }
            finally
            {
                File.Delete(script);
            }
        }

        /// <summary>
        /// Adds up the sizes written as a number and a unit ("1.5 GB", "800MB", "4096 bytes") on
        /// the output lines that contain the label (every line for an empty label).
        /// </summary>
        public static long ReadSizes(string output, string label)
        {
            long total = 0;
            foreach (var line in output.Split('\n').Where(l => l.Contains(label, StringComparison.OrdinalIgnoreCase)))
            {
                var match = SizePattern.Match(line);
                if (match.Success)
                {
                    var number = double.Parse(match.Groups[1].Value.Replace(',', '.'), CultureInfo.InvariantCulture);
                    var power = "BKMGT".IndexOf(char.ToUpperInvariant(match.Groups[2].Value[0]));
                    total += (long)(number * Math.Pow(1024, power));
                }
            }
            return total;
        }
    }
}
