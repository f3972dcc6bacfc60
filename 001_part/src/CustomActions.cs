using System;
using System.Configuration.Install;
using System.Diagnostics;
using System.IO;

[System.ComponentModel.RunInstaller(true)]
public class CustomActions : Installer
{
    public override void Install(System.Collections.IDictionary stateSaver)
    {
        base.Install(stateSaver);

        string msixPath = @"C:\Program Files (x86)\Dalmenix\DalmeNix_3.0.1\Resource\Dalmenix_3.0.1.msix";
        string logFilePath = @"C:\ProgramData\MSIXInstallLog.txt";

        if (!File.Exists(msixPath))
        {
            File.AppendAllText(logFilePath, $"{DateTime.Now}: Error - File not exist\n");
        }

        try
        {
            File.AppendAllText(logFilePath, $"{DateTime.Now}: Starting MSIX installation...\n");
            Process.Start(new ProcessStartInfo
            {
                FileName = msixPath,
                UseShellExecute = true,
                Verb = "open"
            });
            File.AppendAllText(logFilePath, $"{DateTime.Now}: MSIX installation completed successfully.\n");
        }
        catch (Exception ex)
        {
            File.AppendAllText(logFilePath, $"{DateTime.Now}: Error - {ex.Message}\n");
            throw;
        }
    }
}
