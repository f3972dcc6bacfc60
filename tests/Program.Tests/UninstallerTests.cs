using System.Diagnostics;

namespace Program.Tests;

public class UninstallerTests
{
    const string Log = @"C:\ProgramData\UninstallLog.txt";

    readonly string work = Repo.TempFolder();
    readonly string home = Repo.TempFolder();
    readonly string[] leftovers;

    public UninstallerTests()
    {
        leftovers = new[]
        {
            Path.Combine(home, "OneDrive - Test", "Desktop", "Dalmenix_3.0.1.lnk"),
            Path.Combine(home, ".local", "share", "DalmenixShortcutCreated.txt"),
            Path.Combine(home, "Documents", "Dalmenix Client", "source.xml"),
            Path.Combine(work, @"C:\Users\Public\Desktop", "Dalmenix_3.0.1.lnk"),
        };
        foreach (string file in leftovers)
        {
            Directory.CreateDirectory(Path.GetDirectoryName(file)!);
            File.WriteAllText(file, "");
        }
    }

    (int, string) RunUninstaller(string programFolder) =>
        Repo.Run(Path.Combine(programFolder, "UninstallMSIX"), "", work, new Dictionary<string, string?>
        {
            ["HOME"] = home,
            ["XDG_DATA_HOME"] = null,
            ["XDG_CONFIG_HOME"] = null,
        });

    // P2: the script runs through powershell.exe, its output is logged, and every leftover goes.
    [Fact]
    public void UninstallRunsTheScriptAndRemovesLeftovers()
    {
        RunUninstaller(Repo.Output("002_UninstallMSIX", "net10.0"));

        string log = File.ReadAllText(Path.Combine(work, Log));
        Assert.Contains("Output:\npowershell.exe stand-in: script ", log);
        Assert.Contains("Uninstall-MSIX.ps1", log);
        Assert.Contains("Deleted 'Dalmenix Client' folder from Documents", log);
        Assert.All(leftovers, file => Assert.False(File.Exists(file), file));
        Assert.False(Directory.Exists(Path.Combine(home, "Documents", "Dalmenix Client")));
    }

    // P2 mistake: the program without its Resource folder logs the missing script and deletes nothing.
    [Fact]
    public void MissingScriptIsLoggedAndNothingIsDeleted()
    {
        string program = Repo.TempFolder();
        foreach (string file in Directory.GetFiles(Repo.Output("002_UninstallMSIX", "net10.0")))
        {
            File.Copy(file, Path.Combine(program, Path.GetFileName(file)));
        }

        RunUninstaller(program);

        string log = File.ReadAllText(Path.Combine(work, Log));
        Assert.Contains("Error: Script not found at " + Path.Combine(program, "Resource", "Uninstall-MSIX.ps1"), log);
        Assert.DoesNotContain("Output:", log);
        Assert.All(leftovers, file => Assert.True(File.Exists(file), file));
    }

    // P2: a script that writes more to standard error than a pipe holds (200 KB here) before it
    // closes standard output still ends, with its errors logged and the leftovers removed.
    [Fact]
    public void ScriptWithLargeErrorOutputDoesNotHang()
    {
        string stand = Repo.TempFolder();
        string powershell = Path.Combine(stand, "powershell.exe");
        File.WriteAllText(powershell, "#!/bin/sh\nhead -c 204800 /dev/zero | tr '\\0' e >&2\necho 'large stand-in: done'\n");
        File.SetUnixFileMode(powershell, UnixFileMode.UserRead | UnixFileMode.UserWrite | UnixFileMode.UserExecute);
        var psi = new ProcessStartInfo(Path.Combine(Repo.Output("002_UninstallMSIX", "net10.0"), "UninstallMSIX"))
        {
            WorkingDirectory = work,
            RedirectStandardOutput = true,
        };
        psi.Environment["PATH"] = stand + Path.PathSeparator + Environment.GetEnvironmentVariable("PATH");
        psi.Environment["HOME"] = home;
        psi.Environment.Remove("XDG_DATA_HOME");
        psi.Environment.Remove("XDG_CONFIG_HOME");

        using var process = Process.Start(psi)!;
        _ = process.StandardOutput.ReadToEndAsync();
        bool exited = process.WaitForExit(30_000);
        if (!exited) process.Kill(true);

        Assert.True(exited, "the uninstaller hung");
        string log = File.ReadAllText(Path.Combine(work, Log));
        Assert.Contains("Output:\nlarge stand-in: done\n", log);
        Assert.Contains("\nError:\n" + new string('e', 204800) + "\n", log);
        Assert.All(leftovers, file => Assert.False(File.Exists(file), file));
    }
}
