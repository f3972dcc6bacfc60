namespace Program.Tests;

public class InstallerTests
{
    /// <summary>Where Mono opens the action's C:\Program Files (x86)\Dalmenix\DalmeNix_3.0.1\Resource\Dalmenix_3.0.1.msix.</summary>
    const string PackageFolder = "/Program Files (x86)/Dalmenix";

    /// <summary>Runs installutil on CustomActions.dll in a new working folder; returns its output and the action's log.</summary>
    static (string Output, string[] Log) Install()
    {
        string work = Repo.TempFolder();
        File.Copy(Path.Combine(Repo.Output("001_part", "net48"), "CustomActions.dll"), Path.Combine(work, "CustomActions.dll"));
        var (_, output) = Repo.Run("mono", "/usr/lib/mono/4.5/installutil.exe CustomActions.dll", work);
        return (output, File.ReadAllLines(Path.Combine(work, @"C:\ProgramData\MSIXInstallLog.txt")));
    }

    // P1: with the package where the setup places it, the action opens it (the package stand-in
    // installs) and logs the completion; installutil commits. Mono's File.Exists reads the Windows
    // path as a relative name, so the log still begins with "File not exist".
    [Fact]
    public void InstallOpensTheMsixAndLogsCompletion()
    {
        string resource = Path.Combine(PackageFolder, "DalmeNix_3.0.1", "Resource");
        Directory.CreateDirectory(resource);
        try
        {
            File.Copy(Path.Combine(Repo.Stubs, "Dalmenix_3.0.1.msix"), Path.Combine(resource, "Dalmenix_3.0.1.msix"), true);
            var (output, log) = Install();
            Assert.EndsWith(": MSIX installation completed successfully.", log[^1]);
            Assert.Contains("the Dalmenix 3.0.1 package is installed", output);
            Assert.DoesNotContain("Rollback", output);
        }
        finally
        {
            Directory.Delete(PackageFolder, true);
        }
    }

    // Without the MSIX the open fails, the error is logged and rethrown, and installutil rolls the
    // install back.
    [Fact]
    public void InstallWithoutMsixLogsTheErrorAndRollsBack()
    {
        var (output, log) = Install();
        Assert.EndsWith(": Error - File not exist", log[0]);
        Assert.EndsWith(": Starting MSIX installation...", log[1]);
        Assert.Contains(": Error - ", log[2]);
        Assert.Equal(3, log.Length);
        Assert.Contains("Rollback", output);
    }
}
