using System.Net;
using System.Net.Sockets;
using System.Text;

namespace QuaroTia.Tests;

/// <summary>
/// An HTTP listener on 127.0.0.1 that answers every request with one status and body and keeps
/// what it received.
/// </summary>
public sealed class LoopbackServer : IDisposable
{
    private readonly HttpListener _listener = new();
    private readonly int _status;
    private readonly string _body;

    public string BaseUrl { get; }
    public string? Method { get; private set; }
    public string? PathAndQuery { get; private set; }
    public string? RequestBody { get; private set; }

    public LoopbackServer(int status, string body)
    {
        _status = status;
        _body = body;
        // Port 0 lets the OS pick a free port; the probe is stopped so HttpListener can bind it.
        var probe = new TcpListener(IPAddress.Loopback, 0);
        probe.Start();
        var port = ((IPEndPoint)probe.LocalEndpoint).Port;
        probe.Stop();
        BaseUrl = $"http://127.0.0.1:{port}/";
        _listener.Prefixes.Add(BaseUrl);
        _listener.Start();
        // Serving runs in the background; the constructor returns once the listener is started.
        _ = ServeAsync();
    }

    private async Task ServeAsync()
    {
        while (_listener.IsListening)
        {
            HttpListenerContext context;
            // Close makes GetContextAsync throw, which ends the loop.
            try
            {
                context = await _listener.GetContextAsync();
            }
            catch (Exception)
            {
                return;
            }
            // Only the latest request is kept; each one overwrites these properties.
            Method = context.Request.HttpMethod;
            PathAndQuery = context.Request.Url!.PathAndQuery;
            using (var reader = new StreamReader(context.Request.InputStream, Encoding.UTF8))
                RequestBody = await reader.ReadToEndAsync();
            var bytes = Encoding.UTF8.GetBytes(_body);
            context.Response.StatusCode = _status;
            // Every reply claims JSON, whatever the status.
            context.Response.ContentType = "application/json";
            await context.Response.OutputStream.WriteAsync(bytes);
            context.Response.Close();
        }
    }

    public void Dispose() => _listener.Close();
}
