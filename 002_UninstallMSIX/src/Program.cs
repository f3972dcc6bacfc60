/*
 * Runs a PowerShell uninstall script kept in a Resource folder beside the executable, then removes
 * leftover desktop shortcuts, a flag file and a folder under Documents. Every step appends to one
 * shared log file. The order is fixed: log the start, stop if the script is missing, run the
 * script hidden with its output captured, log and print that output, then clean up. Any exception
 * outside the inner try ends the run, so the cleanup steps after it are skipped.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;

namespace UninstallMSIX
{
    class Program
    {
        static void Main(string[] args)
        {
            // The path is built from the executable's base directory, not the working directory,
            // so starting the program from another folder still finds the script.
            string scriptPath = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Resource", "Uninstall-MSIX.ps1");
            string logFilePath = @"C:\ProgramData\UninstallLog.txt";

            try
            {
                File.AppendAllText(logFilePath, string.Format("UninstallMSIX.exe started at {0}.\n", DateTime.Now));
                File.AppendAllText(logFilePath, "Arguments passed: " + String.Join(", ", args) + "\n");
                File.AppendAllText(logFilePath, "Script Path: " + scriptPath + "\n");

                // A missing script ends the run before any cleanup, so shortcuts and folders stay
                // in place and only the error line is logged.
                if (!File.Exists(scriptPath))
                {
                    File.AppendAllText(logFilePath, "Error: Script not found at " + scriptPath + "\n");
                    return;
                }

                // The script path is quoted so a path with spaces stays one argument, and
                // "-ExecutionPolicy Bypass" lets the script run under any machine policy for this
                // process only. Redirecting the pipes requires UseShellExecute to be false.
                ProcessStartInfo startInfo = new ProcessStartInfo
                {
                    FileName = "powershell.exe",
                    Arguments = "-ExecutionPolicy Bypass -File \"" + scriptPath + "\"",
                    Verb = "runas",
                    RedirectStandardOutput = true,
                    RedirectStandardError = true,
                    UseShellExecute = false,
                    CreateNoWindow = true
                };

                Process process = Process.Start(startInfo);
                // Both pipes are drained before WaitForExit, because waiting first could stall
                // once the child fills a pipe buffer; standard error is read alongside standard
                // output so neither pipe can fill while the other is being read.
                var errorTask = process.StandardError.ReadToEndAsync();
                string output = process.StandardOutput.ReadToEnd();
                string error = errorTask.Result;
                // The exit code is never read, so cleanup runs whether or not the script
                // succeeded.
                process.WaitForExit();

                File.AppendAllText(logFilePath, "Output:\n" + output + "\nError:\n" + error + "\n");
                Console.WriteLine("PowerShell Output:");
                Console.WriteLine(output);
                Console.WriteLine("PowerShell Errors:");
                Console.WriteLine(error);

                // Remove the shortcut from OneDrive folders
                foreach (var dir in Directory.GetDirectories(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile)).Where(dir => Path.GetFileName(dir).StartsWith("OneDrive", StringComparison.OrdinalIgnoreCase)))
                {
                    // This runs once per profile folder whose name starts with "OneDrive" in any
                    // case, so "OneDrive" and "onedrive-work" both match.
                    string oneDriveShortcutPath = Path.Combine(dir, "Desktop", "Dalmenix_3.0.1.lnk");
                    if (File.Exists(oneDriveShortcutPath))
                    {
                        File.Delete(oneDriveShortcutPath);
                    }
                }

                // Remove the public desktop shortcut
                string publicDesktopShortcutPath = Path.Combine(@"C:\Users\Public\Desktop", "Dalmenix_3.0.1.lnk");
                if (File.Exists(publicDesktopShortcutPath))
                {
                    File.Delete(publicDesktopShortcutPath);
                }

                // Remove the shortcut creation flag
                string flagPath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "DalmenixShortcutCreated.txt");
                // Each removal checks for existence first, so an item that is already gone is
                // skipped quietly rather than logged.
                if (File.Exists(flagPath))
                {
                    File.Delete(flagPath);
                }

                // Remove the "Dalmenix Client" folder from the Documents directory
                string dalmenixClientFolderPath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Personal), "Dalmenix Client");
                if (Directory.Exists(dalmenixClientFolderPath))
                {
                    // The inner try keeps a failed delete, such as a locked file, from reaching
                    // the outer catch; the failure is logged and the run ends normally. The
                    // recursive flag is needed because deleting a non-empty folder without it
                    // throws.
                    try
                    {
                        Directory.Delete(dalmenixClientFolderPath, true);
                        File.AppendAllText(logFilePath, string.Format("Deleted 'Dalmenix Client' folder from Documents at {0}.\n", DateTime.Now));
                    }
                    catch (Exception ex)
                    {
                        File.AppendAllText(logFilePath, "Failed to delete 'Dalmenix Client' folder: " + ex.Message + "\n");
                    }
                }
                else
                {
                    File.AppendAllText(logFilePath, "'Dalmenix Client' folder not found in Documents.\n");
                }
            }
            catch (Exception ex)
            {
                // Only the message is logged, not the stack trace, and the run stops at the step
                // that failed.
                File.AppendAllText(logFilePath, "Exception: " + ex.Message + "\n");
            }
        }
    }
}
