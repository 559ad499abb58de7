using System;
using System.Diagnostics;
using System.IO;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>
/// Runs stubs/reader.py on a pseudo-terminal of its own for as long as a test needs it.
/// </summary>
public sealed class StandIn : IDisposable
{
    public readonly string Port = "/tmp/ttyRFID-" + Guid.NewGuid().ToString("N").Substring(0, 8);
    private readonly Process proc;

    public StandIn(string args)
    {
        string dir = AppDomain.CurrentDomain.BaseDirectory;
        while (!File.Exists(Path.Combine(dir, "stubs/reader.py")))
            dir = Path.GetDirectoryName(dir.TrimEnd('/'));
        ProcessStartInfo psi = new ProcessStartInfo("python3", dir + "/stubs/reader.py " + Port + " " + args);
        psi.UseShellExecute = false;
        psi.RedirectStandardOutput = true;
        proc = Process.Start(psi);
        // The stand-in says so once its port is linked.
        proc.StandardOutput.ReadLine();
    }

    public void Dispose()
    {
        Process.Start("kill", proc.Id.ToString()).WaitForExit();
        proc.WaitForExit();
    }
}
