/*
 * Checks the update server that the game starts from the -updates folder and -update-port
 * arguments. It must serve latest.json and release zips over plain HTTP/1.0 and refuse every other
 * path and method. Each request goes over its own TCP connection. The server is stopped in
 * finally, so the port is released even when an assertion fails.
 */
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using Xunit;

namespace GrandLine.Tests
{
    [Collection("Game")]
    public class UpdateServerTests
    {
        /// <summary>
        /// Sends one request line, a Host header and the blank line that ends the headers, then
        /// reads until the server closes the connection; ReadToEnd returns only at that close, so
        /// one connection carries one response.
        /// </summary>
        static string Ask(int port, string requestLine)
        {
            using var client = new TcpClient("127.0.0.1", port);
            var stream = client.GetStream();
            byte[] request = Encoding.ASCII.GetBytes(requestLine + "\r\nHost: localhost\r\n\r\n");
            stream.Write(request, 0, request.Length);
            using var reader = new StreamReader(stream, Encoding.ASCII);
            return reader.ReadToEnd();
        }

        [Fact]
        public void ServesTheManifestAndZipsAndNothingElse()
        {
            string dir = Scene.TempDir();
            File.WriteAllText(Path.Combine(dir, "latest.json"), "{\"Version\":\"9.9.9\"}");
            File.WriteAllBytes(Path.Combine(dir, "GrandLine-9.9.9.zip"), new byte[3000]);
            File.WriteAllText(Path.Combine(dir, "secret.txt"), "no");
            int port = Scene.FreePort();
            GameArgs.CommandLine = new[] { "GrandLine", "-updates", dir, "-update-port", port.ToString() };
            var server = UpdateServer.StartFor(7777);
            Assert.NotNull(server);
            try
            {
                string manifest = Ask(port, "GET /latest.json?t=1 HTTP/1.0");
                Assert.StartsWith("HTTP/1.0 200 OK", manifest);
                // 19 is the byte count of the JSON written above, served even though the request
                // carried the query string ?t=1.
                Assert.Contains("Content-Length: 19", manifest);
                Assert.EndsWith("{\"Version\":\"9.9.9\"}", manifest);
                string zip = Ask(port, "GET /GrandLine-9.9.9.zip HTTP/1.0");
                Assert.StartsWith("HTTP/1.0 200 OK", zip);
                Assert.Contains("Content-Type: application/zip", zip);
                Assert.Contains("Content-Length: 3000", zip);

                // secret.txt does exist in the folder, so this 404 comes from the rule on names,
                // not from a missing file; the next two requests try leaving the folder and
                // reaching into a subfolder.
                Assert.StartsWith("HTTP/1.0 404", Ask(port, "GET /secret.txt HTTP/1.0"));
                Assert.StartsWith("HTTP/1.0 404", Ask(port, "GET /../latest.json HTTP/1.0"));
                Assert.StartsWith("HTTP/1.0 404", Ask(port, "GET /sub/GrandLine-9.9.9.zip HTTP/1.0"));
                Assert.StartsWith("HTTP/1.0 404", Ask(port, "GET /missing.zip HTTP/1.0"));
                Assert.StartsWith("HTTP/1.0 405", Ask(port, "POST /latest.json HTTP/1.0"));
            }
            finally { server.Stop(); }
        }

        [Fact]
        public void NoUpdatesFolderServesNothing()
        {
            GameArgs.CommandLine = new[] { "GrandLine", "-updates", Path.Combine(Scene.TempDir(), "absent") };
            Assert.Null(UpdateServer.StartFor((ushort)Scene.FreePort()));
        }
    }
}
