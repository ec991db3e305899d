// Stand-in for the launcher's web server, not the real one: serves a folder of versions, read anew on
// every request, on 127.0.0.1. It knows no patron: every e-mail but FREE is answered 0 (unpaid).
// dotnet run --project stubs/LauncherServer -- <content folder> <port>
using System;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Web;

public sealed class LauncherServer : IDisposable {
    readonly TcpListener listener;
    readonly string folder;

    public LauncherServer(string folder, int port) {
        this.folder = Path.GetFullPath(folder);
        listener = new TcpListener(IPAddress.Loopback, port);
        listener.Start();
        _ = acceptClients();
    }

    public int Port => ((IPEndPoint)listener.LocalEndpoint).Port;

    public static void Main(string[] args) {
        using var server = new LauncherServer(args[0], int.Parse(args[1]));
        Console.WriteLine("Serving " + server.folder + " at http://127.0.0.1:" + server.Port);
        Thread.Sleep(Timeout.Infinite);
    }

    public void Dispose() => listener.Stop();

    async Task acceptClients() {
        while (true) {
            TcpClient client;
            try {
                client = await listener.AcceptTcpClientAsync();
            } catch (Exception) {
                return;
            }
            _ = serve(client);
        }
    }

    async Task serve(TcpClient client) {
        using (client) {
            try {
                NetworkStream stream = client.GetStream();
                var reader = new StreamReader(stream, Encoding.ASCII);
                string target = (await reader.ReadLineAsync()).Split(' ')[1];
                string host = "", header;
                while (!string.IsNullOrEmpty(header = await reader.ReadLineAsync())) {
                    if (header.StartsWith("Host:", StringComparison.OrdinalIgnoreCase)) {
                        host = header.Substring(5).Trim();
                    }
                }
                byte[] body = answer(new Uri("http://" + host + target), host);
                string head = (body == null ? "404 Not Found" : "200 OK");
                body ??= Array.Empty<byte>();
                await stream.WriteAsync(Encoding.ASCII.GetBytes("HTTP/1.1 " + head + "\r\nContent-Length: " + body.Length + "\r\nConnection: close\r\n\r\n"));
                await stream.WriteAsync(body);
            } catch (Exception) {
                // the client went away
            }
        }
    }

    // The body for a request, or null for 404.
    byte[] answer(Uri uri, string host) {
        string path = Uri.UnescapeDataString(uri.AbsolutePath);
        switch (path) {
            case "/utest/tgo/basedir.php":
                return text("http://" + host + "/files");
            case "/utest/tgo/message.php":
                return text(read("message.txt"));
            case "/utest/tgo/maxVer.php":
                return text(Directory.GetDirectories(folder).Select(Path.GetFileName)
                    .Where(v => double.TryParse(v, NumberStyles.Float, CultureInfo.InvariantCulture, out _))
                    .OrderBy(v => double.Parse(v, CultureInfo.InvariantCulture)).LastOrDefault() ?? "");
            case "/check/tgo/hnltc.php":
                return text(HttpUtility.ParseQueryString(uri.Query)["eacnlt"] == "FREE" ? read("free.txt") : "0");
        }
        if (!path.StartsWith("/files/")) {
            return null;
        }
        string file = Path.Combine(folder, path.Substring("/files/".Length));
        if (Path.GetFileName(file) == "hashfile.txt" && Directory.Exists(Path.GetDirectoryName(file))) {
            return text(hashfile(Path.GetDirectoryName(file)));
        }
        return File.Exists(file) ? File.ReadAllBytes(file) : null;
    }

    // A line a file: .\dir\file:md5:size
    static string hashfile(string version) {
        return string.Concat(Directory.GetFiles(version, "*", SearchOption.AllDirectories).OrderBy(f => f, StringComparer.Ordinal)
            .Select(f => ".\\" + Path.GetRelativePath(version, f).Replace('/', '\\') + ":"
                + Convert.ToHexStringLower(MD5.HashData(File.ReadAllBytes(f))) + ":" + new FileInfo(f).Length + "\n"));
    }

    string read(string name) {
        string file = Path.Combine(folder, name);
        return File.Exists(file) ? File.ReadAllText(file).Trim() : "";
    }

    static byte[] text(string s) => Encoding.UTF8.GetBytes(s);
}
