/*
 * Starts the site through serve.sh on a free loopback port, then polls until the front server
 * stops answering 502, so every test sees a working handler. PostChunk sends one chunk as the
 * client does: the file's name, position, target folder and optional user id go in the query
 * string, and the bytes go in the body. Dispose stops serve.sh, which tears the servers down.
 */
using System.Diagnostics;
using System.Net;
using System.Net.Http.Headers;
using System.Net.Sockets;

namespace UploadHandler.Tests;

/// <summary>The site started the way the README does (serve.sh), on a free loopback port.</summary>
public sealed class Site : IDisposable
{
    public static readonly string Root = FindRoot();
    public static readonly string Folder = Path.Combine(Root, "site");

    private readonly Process serve;
    private readonly HttpClient client = new();

    public Site()
    {
        // Binding to port 0 makes the OS pick a free port; the listener is stopped at once so
        // serve.sh can bind that port.
        var listener = new TcpListener(IPAddress.Loopback, 0);
        listener.Start();
        var port = ((IPEndPoint)listener.LocalEndpoint).Port;
        listener.Stop();
        client.BaseAddress = new Uri($"http://127.0.0.1:{port}/");
        serve = Process.Start("bash", [Path.Combine(Root, "serve.sh"), port.ToString()]);

        // nginx answers 502 until fastcgi-mono-server4 takes requests.
        var deadline = DateTime.UtcNow.AddMinutes(3);
        while (!Answers())
        {
            // Fails after three minutes, or straight away if serve.sh has exited, instead of
            // polling forever.
            Assert.True(DateTime.UtcNow < deadline && !serve.HasExited, "The site did not start.");
            Thread.Sleep(500);
        }
    }

    private bool Answers()
    {
        try
        {
            // Any status but 502 counts as up, even a 404 for the root; a refused connection
            // surfaces from Result as an AggregateException.
            return client.GetAsync("").Result.StatusCode != HttpStatusCode.BadGateway;
        }
        catch (AggregateException)
        {
            return false;
        }
    }

    /// <summary>Posts one chunk of a file to the handler, as the client does.</summary>
    public Task<HttpResponseMessage> PostChunk(string fileName, long position, byte[] chunk, string targetFolder, string? userId)
    {
        // The file name goes in unescaped, while the target folder and user id are escaped, so
        // test file names must be URL-safe.
        var query = $"RadSilverlightUploadHandler.ashx?FileName={fileName}&Position={position}"
            + $"&TargetFolder={Uri.EscapeDataString(targetFolder)}";
        if (userId != null) query += $"&UserId={Uri.EscapeDataString(userId)}";
        var content = new ByteArrayContent(chunk);
        content.Headers.ContentType = new MediaTypeHeaderValue("application/octet-stream");
        return client.PostAsync(query, content);
    }

    public void Dispose()
    {
        // SIGTERM lets serve.sh stop nginx and fastcgi-mono-server4 and remove its run folder.
        Process.Start("kill", serve.Id.ToString()).WaitForExit();
        // Waits for serve.sh to finish its cleanup before the client is disposed.
        serve.WaitForExit();
        client.Dispose();
    }

    private static string FindRoot()
    {
        // Walks up from the test binaries until it reaches a folder holding serve.sh; the tests
        // look for uploaded files under its site folder.
        var folder = AppContext.BaseDirectory;
        while (!File.Exists(Path.Combine(folder, "serve.sh"))) folder = Path.GetDirectoryName(folder)!;
        return folder;
    }
}
