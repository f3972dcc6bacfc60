namespace Program.Tests;

public class InstallerTests
{
    // P1: installutil runs the custom action in its working folder; without the MSIX the open
    // fails, the error is logged and rethrown, and installutil rolls the install back.
    [Fact]
    public void InstallWithoutMsixLogsTheErrorAndRollsBack()
    {
        string work = Repo.TempFolder();
        File.Copy(Path.Combine(Repo.Output("001_part", "net48"), "CustomActions.dll"), Path.Combine(work, "CustomActions.dll"));

        var (_, output) = Repo.Run("mono", "/usr/lib/mono/4.5/installutil.exe CustomActions.dll", work);

        string[] log = File.ReadAllLines(Path.Combine(work, @"C:\ProgramData\MSIXInstallLog.txt"));
        Assert.EndsWith(": Error - File not exist", log[0]);
        Assert.EndsWith(": Starting MSIX installation...", log[1]);
        Assert.Contains(": Error - ", log[2]);
        Assert.Equal(3, log.Length);
        Assert.Contains("Rollback", output);
    }
}
