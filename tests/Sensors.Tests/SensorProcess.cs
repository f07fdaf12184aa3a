/*
 * Starts a built sensor program under mono from the solution's bin folder, optionally with extra
 * environment variables, and returns what it printed together with its exit code. Root is worked
 * out once, by walking up from the test binaries to the folder holding Sensors.sln.
 */
using System.Diagnostics;

namespace Sensors.Tests;

/// <summary>Runs a built program with mono, as the monitoring service does, and keeps what it printed.</summary>
public record SensorResult(string Output, int ExitCode);

public static class SensorProcess
{
    public static readonly string Root = FindRoot();

    static string FindRoot()
    {
        var dir = new DirectoryInfo(AppContext.BaseDirectory);
        while (!File.Exists(Path.Combine(dir!.FullName, "Sensors.sln"))) dir = dir.Parent;
        return dir.FullName;
    }

    public static SensorResult Run(string program, IDictionary<string, string>? environment, params string[] args)
    {
        var start = new ProcessStartInfo("mono") { RedirectStandardOutput = true, RedirectStandardError = true };
        start.ArgumentList.Add(Path.Combine(Root, "bin", program));
        foreach (var arg in args) start.ArgumentList.Add(arg);
        if (environment != null)
            foreach (var pair in environment) start.Environment[pair.Key] = pair.Value;
        using var process = Process.Start(start)!;
        // Stderr is read in the background while stdout is read to the end, so neither pipe can
        // fill up and stall the child process.
        var error = process.StandardError.ReadToEndAsync();
        string output = process.StandardOutput.ReadToEnd();
        if (!process.WaitForExit(120_000)) { process.Kill(true); throw new TimeoutException(program); }
        // Stdout is trimmed. Non-empty stderr is appended on a new line without trimming.
        return new SensorResult(output.Trim() + (error.Result == "" ? "" : "\n" + error.Result), process.ExitCode);
    }

    public static SensorResult Run(string program, params string[] args) => Run(program, null, args);
}
