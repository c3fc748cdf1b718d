using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using NUnit.Framework;

/// <summary>
/// The stand-in backend (stubs/Server, built with the tests) as its own process, on a free port of
/// 127.0.0.1 with a temporary data folder. Start and Stop may be called again (same port, same data).
/// </summary>
public sealed class BackendProcess : IDisposable
{
    private static readonly string ServerDll = File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "Server.path")).Trim();

    private Process process;
    private readonly List<string> log = new List<string>();

    public BackendProcess()
    {
        var listener = new TcpListener(IPAddress.Loopback, 0);
        listener.Start();
        Port = ((IPEndPoint)listener.LocalEndpoint).Port;
        listener.Stop();
        DataDir = Path.Combine(Path.GetTempPath(), "backend-" + Guid.NewGuid().ToString("N"));
        Directory.CreateDirectory(Path.Combine(DataDir, "accounts"));
    }

    /// <summary>The server's own data files (new-account template, settings...).</summary>
    public static string ContentDir => Path.Combine(Path.GetDirectoryName(ServerDll), "Data");

    public int Port { get; }
    public string DataDir { get; }
    public string BalancerUrl => "http://127.0.0.1:" + Port + "/api/balancer";
    public string AccountsDir => Path.Combine(DataDir, "accounts");
    public int AccountCount => Directory.Exists(AccountsDir) ? Directory.GetFiles(AccountsDir, "*.json").Length : 0;

    /// <summary>How many lines of the server's log contain the text.</summary>
    public int Logged(string text)
    {
        lock (log)
        {
            return log.FindAll(line => line.Contains(text)).Count;
        }
    }

    /// <summary>Starts the server and waits until it listens.</summary>
    public void Start()
    {
        var started = new ManualResetEventSlim();
        var info = new ProcessStartInfo("dotnet") { UseShellExecute = false, RedirectStandardOutput = true, RedirectStandardError = true };
        foreach (string arg in new[] { ServerDll, "--port", Port.ToString(), "--data", DataDir })
        {
            info.ArgumentList.Add(arg);
        }
        process = new Process { StartInfo = info };
        DataReceivedEventHandler collect = (sender, e) =>
        {
            if (e.Data == null)
            {
                return;
            }
            lock (log)
            {
                log.Add(e.Data);
            }
            if (e.Data.Contains("Stand-in backend on"))
            {
                started.Set();
            }
        };
        process.OutputDataReceived += collect;
        process.ErrorDataReceived += collect;
        process.Start();
        process.BeginOutputReadLine();
        process.BeginErrorReadLine();
        if (!started.Wait(TimeSpan.FromSeconds(30)))
        {
            Stop();
            Assert.Fail("The backend did not start:\n" + string.Join("\n", log));
        }
    }

    public void Stop()
    {
        if (process == null)
        {
            return;
        }
        try
        {
            process.Kill(true);
            process.WaitForExit(10000);
        }
        catch (InvalidOperationException)
        {
            // Already ended.
        }
        process.Dispose();
        process = null;
    }

    /// <summary>Halts (true) or resumes the server process: meanwhile its sockets stay open and unanswered.</summary>
    public void Pause(bool paused)
    {
        Process.Start("kill", new[] { paused ? "-STOP" : "-CONT", process.Id.ToString() }).WaitForExit();
    }

    public void Dispose()
    {
        Stop();
        try
        {
            Directory.Delete(DataDir, true);
        }
        catch (IOException)
        {
        }
    }
}
