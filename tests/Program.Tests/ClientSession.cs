using System.Diagnostics;
using System.Net;
using System.Net.Sockets;
using System.Text;

namespace Program.Tests;

/// <summary>A process whose output is collected as it comes, so that a test can wait for a line.</summary>
class Watched : IDisposable
{
    readonly StringBuilder output = new();
    public readonly Process Process;

    public Watched(ProcessStartInfo psi)
    {
        psi.RedirectStandardOutput = psi.RedirectStandardError = psi.RedirectStandardInput = true;
        Process = new Process { StartInfo = psi };
        Process.OutputDataReceived += (_, e) => { lock (output) output.AppendLine(e.Data); };
        Process.ErrorDataReceived += (_, e) => { lock (output) output.AppendLine(e.Data); };
        Process.Start();
        Process.BeginOutputReadLine();
        Process.BeginErrorReadLine();
    }

    public string Output { get { lock (output) return output.ToString(); } }

    /// <summary>Waits until TEXT stands in the output after position FROM; fails the test otherwise.</summary>
    public int WaitFor(string text, int seconds = 20, int from = 0)
    {
        var clock = Stopwatch.StartNew();
        while (clock.Elapsed.TotalSeconds < seconds)
        {
            int at = Output.IndexOf(text, Math.Min(from, Output.Length), StringComparison.Ordinal);
            if (at >= 0) return at + text.Length;
            Thread.Sleep(100);
        }
        throw new Xunit.Sdk.XunitException($"\"{text}\" did not appear within {seconds}s. Output:\n{Output}");
    }

    /// <summary>Waits until the output has stood still for two seconds (a page's loading calls all answered).</summary>
    public void WaitQuiet(int seconds = 30)
    {
        var clock = Stopwatch.StartNew();
        int length = -1;
        while (clock.Elapsed.TotalSeconds < seconds && length != Output.Length)
        {
            length = Output.Length;
            Thread.Sleep(2000);
        }
    }

    public void Dispose()
    {
        if (!Process.HasExited) Process.Kill(true);
        Process.WaitForExit();
        Process.Dispose();
    }
}

/// <summary>The portal stand-in on a free port of this machine, on a seed the test writes.</summary>
sealed class Portal : Watched
{
    public readonly int Port;

    /// <summary>The stand-in's own seed, which tests write again as it is or changed.</summary>
    public static readonly string DefaultSeed = File.ReadAllText(Path.Combine(Repo.Stubs, "portal", "data.json"));

    Portal(ProcessStartInfo psi, int port) : base(psi) { Port = port; }

    public static Portal Start(string seedJson)
    {
        string seed = Path.Combine(Repo.TempFolder(), "seed.json");
        File.WriteAllText(seed, seedJson);
        var listener = new TcpListener(IPAddress.Loopback, 0);
        listener.Start();
        int port = ((IPEndPoint)listener.LocalEndpoint).Port;
        listener.Stop();
        var psi = new ProcessStartInfo("node", $"\"{Path.Combine(Repo.Stubs, "portal", "server.js")}\" \"{seed}\"");
        psi.Environment["PORT"] = port.ToString();
        var portal = new Portal(psi, port);
        portal.WaitFor("listening");
        return portal;
    }
}

/// <summary>
/// The client started as the README says: HeadlessHost with TZ=UTC, a HOME that holds Documents,
/// stubs/ first on PATH, and ApiUrl pointing at the given portal.
/// </summary>
sealed class Client : Watched
{
    public readonly string Home;

    Client(ProcessStartInfo psi, string home) : base(psi) { Home = home; }

    public static string NewProfile()
    {
        string home = Repo.TempFolder();
        Directory.CreateDirectory(Path.Combine(home, "Documents"));
        return home;
    }

    /// <summary>Starts the client; the same HOME again is the user's next start.</summary>
    public static Client Start(Portal portal, string? home = null)
    {
        home ??= NewProfile();
        // The host's output in a folder of its own whose appsettings.json names the portal's port:
        // the host's own files copied (its base folder is where they are), the rest linked.
        string output = Repo.Output(Path.Combine("stubs", "HeadlessHost"), "net10.0");
        string folder = Repo.TempFolder();
        foreach (string entry in Directory.EnumerateFileSystemEntries(output))
        {
            string name = Path.GetFileName(entry), target = Path.Combine(folder, name);
            if (name.StartsWith("HeadlessHost.")) File.Copy(entry, target);
            else if (name != "appsettings.json") File.CreateSymbolicLink(target, entry);
        }
        File.WriteAllText(Path.Combine(folder, "appsettings.json"), $"{{\"ApiUrl\": \"http://127.0.0.1:{portal.Port}/api\"}}");
        var psi = new ProcessStartInfo("dotnet", $"\"{Path.Combine(folder, "HeadlessHost.dll")}\"") { WorkingDirectory = home };
        psi.Environment["TZ"] = "UTC";
        psi.Environment["HOME"] = home;
        psi.Environment["PATH"] = Repo.Stubs + Path.PathSeparator + Environment.GetEnvironmentVariable("PATH");
        return new Client(psi, home);
    }

    /// <summary>Types one command, as the user does.</summary>
    public void Send(string command)
    {
        Process.StandardInput.WriteLine(command);
        Process.StandardInput.Flush();
    }

    /// <summary>Signs in on MainPage; returns the position after the Dashboard's welcome.</summary>
    public int SignIn(string email, string password, bool remember = false)
    {
        WaitFor("=== MainPage");
        Send($"type emailEntry {email}");
        Send($"type passwordEntry {password}");
        if (remember) Send("check rememberMe true");
        Send("tap Login");
        return WaitFor("Welcome back,", 40);
    }

    public bool Exited(int seconds = 20) => Process.WaitForExit(seconds * 1000);
}
