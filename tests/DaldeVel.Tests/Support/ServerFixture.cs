using System.Diagnostics;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Text.Json.Nodes;

namespace DaldeVel.Tests.Support;

/// <summary>
/// Starts the built backend stand-in (stubs/Server) on a free loopback port with its seed, and stops
/// it on Dispose. Point the phone at BaseUrl (DALDEVEL_URL and DALDEVEL_CEP_URL, see Env) and read
/// back what the backend holds with GetState.
/// </summary>
public sealed class ServerFixture : IDisposable
{
    readonly Process process;
    readonly StringBuilder output = new();
    static readonly HttpClient Http = new();

    /// <summary>The server's root, e.g. http://127.0.0.1:40123/ (App.UrlBase's form).</summary>
    public string BaseUrl { get; }

    /// <summary>The phone's environment that points the app at this server.</summary>
    public Dictionary<string, string> Env => new() { ["DALDEVEL_URL"] = BaseUrl, ["DALDEVEL_CEP_URL"] = BaseUrl };

    /// <summary>What the server printed so far (one line per request).</summary>
    public string Output { get { lock (output) return output.ToString(); } }

    public ServerFixture()
    {
        // The server's build sits beside the tests' own: <root>/stubs/Server/bin/<config>/<tfm>/Server.dll.
        var dir = new DirectoryInfo(AppContext.BaseDirectory.TrimEnd('/'));
        var build = Path.Combine(dir.Parent.Parent.Name, dir.Parent.Name, dir.Name);
        while (!File.Exists(Path.Combine(dir.FullName, "DaldeVel.sln"))) dir = dir.Parent;
        var listener = new TcpListener(IPAddress.Loopback, 0);
        listener.Start();
        int port = ((IPEndPoint)listener.LocalEndpoint).Port;
        listener.Stop();
        BaseUrl = $"http://127.0.0.1:{port}/";
        var psi = new ProcessStartInfo("dotnet", $"\"{Path.Combine(dir.FullName, "stubs", "Server", build, "Server.dll")}\" --urls http://127.0.0.1:{port}")
        {
            RedirectStandardOutput = true, RedirectStandardError = true,
        };
        process = Process.Start(psi);
        process.OutputDataReceived += (_, e) => { lock (output) output.AppendLine(e.Data); };
        process.ErrorDataReceived += (_, e) => { lock (output) output.AppendLine(e.Data); };
        process.BeginOutputReadLine();
        process.BeginErrorReadLine();
        for (var t = Stopwatch.StartNew(); ; Thread.Sleep(100))
        {
            try
            {
                GetState("config");
                return;
            }
            catch (Exception) when (t.Elapsed.TotalSeconds < 30 && !process.HasExited) { }
            catch (Exception e)
            {
                Dispose();
                throw new InvalidOperationException("The backend stand-in did not start:\n" + Output, e);
            }
        }
    }

    /// <summary>One collection the backend holds, as JSON: users, vehicles, deliveries, payments, invoices,
    /// messages, events (refusals, positions, status changes, errors, recovery requests), uploads, log, config.</summary>
    public JsonNode GetState(string collection) =>
        JsonNode.Parse(Http.GetStringAsync(BaseUrl + "_state/" + collection).GetAwaiter().GetResult());

    public void Dispose()
    {
        if (!process.HasExited) process.Kill(true);
        process.WaitForExit();
        process.Dispose();
    }
}
