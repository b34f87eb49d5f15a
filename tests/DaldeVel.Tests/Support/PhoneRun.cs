using System.Diagnostics;
using Xunit;

namespace DaldeVel.Tests.Support;

/// <summary>Runs the built phone (stubs/Phone) as a process fed a command script, like a person typing.</summary>
public static class PhoneRun
{
    /// <summary>A new, empty HOME: a phone that never ran the app.</summary>
    public static string NewHome() => Directory.CreateTempSubdirectory("daldevel-phone-").FullName;

    /// <summary>
    /// Runs the script (one command a line) on the phone with that HOME (null: a new one) and the
    /// given environment (DALDEVEL_URL, ...); returns all it printed, and its exit code.
    /// </summary>
    public static (string Output, int ExitCode) Run(string script, string home = null,
        IDictionary<string, string> env = null, int timeoutSeconds = 120)
    {
        // The phone's build sits beside the tests' own: <root>/stubs/Phone/bin/<config>/<tfm>/Phone.dll.
        var dir = new DirectoryInfo(AppContext.BaseDirectory.TrimEnd('/'));
        var build = Path.Combine(dir.Parent.Parent.Name, dir.Parent.Name, dir.Name);
        while (!File.Exists(Path.Combine(dir.FullName, "DaldeVel.sln"))) dir = dir.Parent;
        var psi = new ProcessStartInfo("dotnet", Path.Combine(dir.FullName, "stubs", "Phone", build, "Phone.dll"))
        {
            RedirectStandardInput = true, RedirectStandardOutput = true, RedirectStandardError = true,
        };
        psi.Environment["HOME"] = home ?? NewHome();
        foreach (var (k, v) in env ?? new Dictionary<string, string>()) psi.Environment[k] = v;
        using var p = Process.Start(psi);
        var err = p.StandardError.ReadToEndAsync();
        var output = p.StandardOutput.ReadToEndAsync();
        p.StandardInput.Write(script.Replace("\r", "").TrimEnd('\n') + "\n");
        p.StandardInput.Close();
        if (!p.WaitForExit(timeoutSeconds * 1000))
        {
            p.Kill(true);
            return (output.Result + err.Result + $"\n[PhoneRun] timed out after {timeoutSeconds} s", -1);
        }
        return (output.Result + err.Result, p.ExitCode);
    }

    /// <summary>The login of a seed courier (password senha123).</summary>
    public static string LogIn(string email = "carlos@daldevel.test") => $"type Email {email}\ntype Senha senha123\ntap Login\n";

    /// <summary>
    /// Runs the script, then quit, on the phone (a new one unless home is given) against the
    /// backend stand-in; fails on a crash or a command the screen could not carry out (?? ).
    /// </summary>
    public static string Script(ServerFixture s, string script, string home = null)
    {
        var (output, code) = Run(script + "quit\n", home, s.Env);
        Assert.True(code == 0 && !output.Contains("?? "), output);
        return output;
    }

    /// <summary>What the phone printed after the nth (from 1) run of the command, up to the next one.</summary>
    public static string After(string output, string command, int nth = 1) =>
        output.Split("\n> ").Where(b => b.StartsWith(command + "\n")).Select(b => b[(command.Length + 1)..]).ElementAtOrDefault(nth - 1)
            ?? throw new Xunit.Sdk.XunitException($"'{command}' #{nth} not run:\n{output}");
}
