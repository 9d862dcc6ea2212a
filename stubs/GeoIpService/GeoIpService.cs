// Stand-in for the product's geo-IP service, which cannot be reached from here. It answers every request on a
// loopback port with the country it was started with and that country's official languages:
// {"geoIpCountry": "CH", "geoIpLanguages": ["de", "fr", "it", "rm"]}
// From the shell: mono GeoIpService.exe COUNTRY PORT
using System.Net;
using System.Net.Sockets;
using System.Text;

namespace DesktopErrorFinder.Stubs;

public sealed class GeoIpService : IDisposable
{
    private static readonly Dictionary<string, string[]> OfficialLanguages = new()
    {
        ["AT"] = new[] { "de" },
        ["BE"] = new[] { "nl", "fr", "de" },
        ["BR"] = new[] { "pt" },
        ["CH"] = new[] { "de", "fr", "it", "rm" },
        ["DE"] = new[] { "de" },
        ["ES"] = new[] { "es", "ca", "gl", "eu" },
        ["FR"] = new[] { "fr" },
        ["GB"] = new[] { "en" },
        ["IT"] = new[] { "it" },
        ["NL"] = new[] { "nl" },
        ["PL"] = new[] { "pl" },
        ["PT"] = new[] { "pt" },
        ["UA"] = new[] { "uk" },
        ["US"] = new[] { "en" },
    };

    private readonly TcpListener _listener;
    private readonly byte[] _answer;

    public GeoIpService(string country, int port)
    {
        var languages = OfficialLanguages.TryGetValue(country, out var found) ? found : Array.Empty<string>();
        var body = $"{{\"geoIpCountry\": \"{country}\", \"geoIpLanguages\": [{string.Join(", ", languages.Select(l => $"\"{l}\""))}]}}";
        _answer = Encoding.UTF8.GetBytes("HTTP/1.1 200 OK\r\nContent-Type: application/json\r\n"
            + $"Content-Length: {Encoding.UTF8.GetByteCount(body)}\r\nConnection: close\r\n\r\n{body}");
        _listener = new TcpListener(IPAddress.Loopback, port);
        _listener.Start();
        new Thread(Serve) { IsBackground = true }.Start();
    }

    public static void Main(string[] args)
    {
        using var service = new GeoIpService(args[0], int.Parse(args[1]));
        Console.WriteLine($"geo-IP stand-in for {args[0]} on http://127.0.0.1:{args[1]}/");
        Thread.Sleep(Timeout.Infinite);
    }

    private void Serve()
    {
        while (true)
        {
            try
            {
                using var client = _listener.AcceptTcpClient();
                var stream = client.GetStream();
                var request = new StreamReader(stream, Encoding.ASCII);
                while (!string.IsNullOrEmpty(request.ReadLine()))
                {
                    // The request's line and headers are read and not looked at: every request gets the answer.
                }
                stream.Write(_answer, 0, _answer.Length);
            }
            catch (IOException)
            {
                // The client went away before the answer.
            }
            catch (SocketException)
            {
                return;
            }
            catch (ObjectDisposedException)
            {
                return;
            }
        }
    }

    public void Dispose()
    {
        _listener.Stop();
    }
}
