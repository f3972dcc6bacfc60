using System.Diagnostics;
using System.Reflection;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Program.Tests;

/// <summary>Finds the repository and the built programs, and runs a program as its user does.</summary>
static class Repo
{
    public static readonly string Root = FindRoot();

    public static readonly string Configuration =
        typeof(Repo).Assembly.GetCustomAttribute<AssemblyConfigurationAttribute>()!.Configuration;

    public static string Stubs => Path.Combine(Root, "stubs");

    public static string Output(string project, string framework) =>
        Path.Combine(Root, project, "bin", Configuration, framework);

    public static string TempFolder()
    {
        string dir = Path.Combine(Path.GetTempPath(), "program-tests-" + Guid.NewGuid().ToString("N"));
        Directory.CreateDirectory(dir);
        return dir;
    }

    /// <summary>Runs a program in a working folder with stubs/ first on PATH; returns its exit code and output.</summary>
    public static (int ExitCode, string Output) Run(string file, string args, string workDir, IDictionary<string, string?>? env = null)
    {
        var psi = new ProcessStartInfo(file, args)
        {
            WorkingDirectory = workDir,
            RedirectStandardOutput = true,
            RedirectStandardError = true,
            RedirectStandardInput = true,
        };
        psi.Environment["PATH"] = Stubs + Path.PathSeparator + Environment.GetEnvironmentVariable("PATH");
        foreach (var (name, value) in env ?? new Dictionary<string, string?>())
        {
            if (value == null) psi.Environment.Remove(name); else psi.Environment[name] = value;
        }
        using var process = Process.Start(psi)!;
        process.StandardInput.Close();
        var stderr = process.StandardError.ReadToEndAsync();
        string output = process.StandardOutput.ReadToEnd();
        if (!process.WaitForExit(120_000)) process.Kill(true);
        return (process.ExitCode, output + stderr.Result);
    }

    static string FindRoot()
    {
        for (var dir = new DirectoryInfo(AppContext.BaseDirectory); dir != null; dir = dir.Parent)
        {
            if (File.Exists(Path.Combine(dir.FullName, "Program.sln"))) return dir.FullName;
        }
        throw new InvalidOperationException("Program.sln not found above " + AppContext.BaseDirectory);
    }
}
