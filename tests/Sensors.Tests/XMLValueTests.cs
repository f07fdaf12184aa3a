/*
 * Tests the XMLValue program, which reads XML from a file or URL and prints a value:message line
 * for a node, an attribute or a count. It exits with 0 on success, 1 after printing usage, and 2
 * on errors. Documents come from files written into a per-test temp folder or from loopback
 * servers. Server is an HttpListener that answers every request with one body and records the
 * requests; the proxy test instead uses a raw TCP listener that demands proxy credentials. Dispose
 * deletes the temp folder.
 */
using System.Net;
using System.Text;

namespace Sensors.Tests;

public class XMLValueTests : IDisposable
{
    /// <summary>
    /// Two item elements, the first with id a1 and a comma in its value, then a group with two x
    /// children and a y whose value contains a colon.
    /// </summary>
    const string Doc = "<?xml version=\"1.0\"?><root><item id=\"a1\">12,345</item><item id=\"b\">7</item>"
                     + "<group><x>1</x><x>2</x><y>a:b</y></group></root>";
    readonly string _dir = Directory.CreateTempSubdirectory("xmlvalue").FullName;

    /// <summary>
    /// Writes the text into the temp folder and returns the full path. Because this method is named
    /// File, the class has to spell out System.IO.File.
    /// </summary>
    string File(string name, string text)
    {
        string path = Path.Combine(_dir, name);
        System.IO.File.WriteAllText(path, text);
        return path;
    }

    static SensorResult Run(params string[] args) => SensorProcess.Run("XMLValue.exe", args);

    public void Dispose() => Directory.Delete(_dir, true);

    /// <summary>A one-shot HTTP server on loopback that answers every request with the given body.</summary>
    sealed class Server : IDisposable
    {
        readonly HttpListener _listener = new();
        public readonly List<HttpListenerRequest> Requests = new();
        public string Url { get; }

        public Server(string body, bool basicAuth = false)
        {
            // Picks a random port from 20000 to 39999.
            int port = 20000 + Random.Shared.Next(20000);
            Url = $"http://127.0.0.1:{port}/";
            _listener.Prefixes.Add(Url);
            // With Basic enabled, HttpListener itself answers requests that lack credentials, so
            // only authenticated requests reach the loop.
            if (basicAuth) _listener.AuthenticationSchemes = AuthenticationSchemes.Basic;
            _listener.Start();
            Task.Run(async () =>
            {
                while (_listener.IsListening)
                {
                    var context = await _listener.GetContextAsync();
                    // Locked because the loop runs on a pool thread while the test reads the list.
                    lock (Requests) Requests.Add(context.Request);
                    byte[] bytes = Encoding.UTF8.GetBytes(body);
                    await context.Response.OutputStream.WriteAsync(bytes);
                    // Closing the response ends the reply. The loop then waits for another request
                    // until Dispose closes the listener.
                    context.Response.Close();
                }
            });
        }

        public void Dispose() => _listener.Close();
    }

    [Fact]
    public void NodeValueFromFile()
    {
        var result = Run("-f=" + File("a.xml", Doc), "-n=item");
        Assert.Equal(("12,345:Node item holds value 12,345.", 0), (result.Output, result.ExitCode));
    }

    [Fact]
    public void NodeValueFromUrlSendsTheContentType()
    {
        using var server = new Server(Doc);
        var result = Run("-u=" + server.Url + "doc.xml", "-n=item", "-t=5");
        Assert.Equal(("12,345:Node item holds value 12,345.", 0), (result.Output, result.ExitCode));
        // The default request carries Content-Type text/xml.
        Assert.Equal("text/xml", server.Requests.Single().ContentType);
    }

    [Fact]
    public void UrlRequestWithCredentialsAndWithoutContentType()
    {
        using var server = new Server(Doc, basicAuth: true);
        // The colon form of the switches works too, and -NCT leaves the content type out.
        var result = Run("-u:" + server.Url, "-n:item", "-un=monitor", "-pw=secret", "-NCT");
        Assert.Equal("12,345:Node item holds value 12,345.", result.Output);
        var answered = server.Requests.Last();
        // The expected header is Basic followed by base64 of monitor:secret encoded as UTF-8.
        Assert.Equal("Basic " + Convert.ToBase64String(Encoding.UTF8.GetBytes("monitor:secret")),
                     answered.Headers["Authorization"]);
        Assert.Null(answered.ContentType);
    }

    [Fact]
    public void RequestThroughAProxyWithADomainUser()
    {
        // Port 0 lets the system choose a free port, which is read back below.
        var listener = new System.Net.Sockets.TcpListener(IPAddress.Loopback, 0);
        listener.Start();
        var requests = new List<string>();
        Task.Run(() =>
        {
            while (true)
            {
                using var client = listener.AcceptTcpClient();
                var stream = client.GetStream();
                var reader = new StreamReader(stream);
                string head = "", line;
                while ((line = reader.ReadLine()!) != "") head += line + "\n";
                lock (requests) requests.Add(head);
                // Without Proxy-Authorization the proxy answers 407 with a Basic challenge. With
                // it, the reply is a 15-byte body holding v = 5.
                string answer = head.Contains("Proxy-Authorization:")
                    ? "HTTP/1.0 200 OK\r\nContent-Length: 15\r\n\r\n<r><v>5</v></r>"
                    : "HTTP/1.0 407 Proxy Authentication Required\r\nProxy-Authenticate: Basic realm=\"p\"\r\nContent-Length: 0\r\n\r\n";
                stream.Write(Encoding.ASCII.GetBytes(answer));
            }
        });
        int port = ((IPEndPoint)listener.LocalEndpoint).Port;
        // The .invalid host cannot resolve, so the answer can only come from the proxy. The domain
        // user is sent with its backslash prefix.
        var result = Run("-u=http://xml.invalid/doc.xml", "-n=v", $"-ps=http://127.0.0.1:{port}", "-pu=CORP\\monitor", "-pp=secret");
        listener.Stop();
        Assert.Equal("5:Node v holds value 5.", result.Output);
        // The first request uses the absolute-URI form sent to proxies, and the last carries the
        // credentials.
        Assert.StartsWith("GET http://xml.invalid/doc.xml HTTP/1.", requests[0]);
        Assert.Contains("Proxy-Authorization: Basic " + Convert.ToBase64String(Encoding.UTF8.GetBytes("CORP\\monitor:secret")), requests.Last());
    }

    [Fact]
    public void AttributeValue()
    {
        // A space in -n separates the element name from the attribute name.
        Assert.Equal("a1:Node item id holds value a1.", Run("-f=" + File("a.xml", Doc), "-n=item id").Output);
    }

    /// <summary>
    /// -c counts matching elements, giving 0 when none exist. -cc on group counts x, x and y, which
    /// is 3. -cs on y also gives 3, which matches counting every child of its parent, y included.
    /// </summary>
    [Theory]
    [InlineData("-c", "x", "2:Node x occurs 2 time(s).")]
    [InlineData("-c", "none", "0:Node none occurs 0 time(s).")]
    [InlineData("-cc", "group", "3:Node group has 3 childnode(s).")]
    [InlineData("-cs", "y", "3:Node y has 3 sibbeling(s).")]
    public void Counts(string count, string node, string expected)
    {
        var result = Run("-f=" + File("a.xml", Doc), "-n=" + node, count);
        Assert.Equal((expected, 0), (result.Output, result.ExitCode));
    }

    [Fact]
    public void DefaultNamespaceIsFoundWithAndWithoutRemovingIt()
    {
        // Under a default namespace, count is still found by its plain name, and with -rn the
        // child count of entry works too.
        string path = File("ns.xml", "<feed xmlns=\"http://www.w3.org/2005/Atom\" version=\"2\"><entry><count>42</count></entry></feed>");
        Assert.Equal("42:Node count holds value 42.", Run("-f=" + path, "-n=count").Output);
        Assert.Equal("1:Node entry has 1 childnode(s).", Run("-f=" + path, "-n=entry", "-cc", "-rn").Output);
    }

    [Fact]
    public void PrefixedNamesWithAndWithoutRemovingNamespaces()
    {
        // With -rn, a:item version reads the attribute. In the message, the colon of the prefixed
        // name is written as a dot.
        string path = File("pfx.xml", "<?xml version=\"1.0\"?><feed xmlns=\"urn:atom\" xmlns:a=\"urn:a\" version=\"1.0\">"
                                      + "<title>News</title><a:item version=\"1.0\">5</a:item></feed>");
        Assert.Equal("News:Node title holds value News.", Run("-f=" + path, "-n=title", "-rn").Output);
        Assert.Equal("1.0:Node a.item version holds value 1.0.", Run("-f=" + path, "-n=a:item version", "-rn").Output);
        Assert.Equal("5:Node a.item holds value 5.", Run("-f=" + path, "-n=a:item").Output);
        // A root with only a prefixed namespace is also resolved without -rn.
        string prefixedRoot = File("a.xml", "<a:feed xmlns:a=\"urn:a\"><a:title>News</a:title></a:feed>");
        Assert.Equal("News:Node a.title holds value News.", Run("-f=" + prefixedRoot, "-n=a:title").Output);
    }

    [Fact]
    public void RemovedCharactersCustomMessageAndSeparatorsInTheValue()
    {
        string path = File("a.xml", Doc);
        // -rc removes the given characters from the value, turning 12,345 into 12345. -cm replaces
        // the message, with %1 set to that value.
        Assert.Equal("12345:There are 12345 items", Run("-f=" + path, "-n=item", "-rc=,", "-cm=There are %1 items").Output);
        // A colon inside the value is printed as a dot, so the only colon left is the one between
        // value and message.
        Assert.Equal("a.b:Node y holds value a.b.", Run("-f=" + path, "-n=y").Output);
    }

    [Fact]
    public void JsonReplyIsReadAsXmlAndSavedWithXo()
    {
        // A JSON reply is converted to XML, so status/load addresses the nested property.
        using var server = new Server("{\"status\":{\"load\":\"1.5\",\"users\":3}}");
        Assert.Equal("1.5:Node status/load holds value 1.5.", Run("-u=" + server.Url, "-n=status/load").Output);
        string saved = Path.Combine(_dir, "reply.xml");
        // -xo with no -n saves the converted XML to the file, prints nothing and exits with 0.
        var result = Run("-u=" + server.Url, "-xo=" + saved);
        Assert.Equal(("", 0), (result.Output, result.ExitCode));
        Assert.Contains("<users>3</users>", System.IO.File.ReadAllText(saved));
    }

    [Theory]
    [InlineData("-n=item")]
    [InlineData("-f=doc.xml")]
    public void HelpWhenANeededSwitchIsMissing(string only)
    {
        // Either switch on its own prints the usage text and exits with 1.
        var result = Run(only);
        Assert.Equal(1, result.ExitCode);
        Assert.StartsWith("Usage:\nXMLValue.exe -u=http://server/path -n=nodename", result.Output);
        Assert.EndsWith("Returns:\nThe value or number of occurrences of the xml node.", result.Output);
    }

    [Fact]
    public void ErrorsWhenTheNodeIsMissingOrTheUrlDoesNotAnswer()
    {
        // A path that matches nothing prints 0 with a not-found message and exits with 2.
        var missing = Run("-f=" + File("a.xml", Doc), "-n=group/nope");
        Assert.Equal(("0:Node group/nope not found in xml result.", 2), (missing.Output, missing.ExitCode));
        // Nothing is expected to answer on loopback port 9, so the request fails with a line
        // starting 0: and exit 2.
        var refused = Run("-u=http://127.0.0.1:9/doc.xml", "-n=item");
        Assert.Equal(2, refused.ExitCode);
        Assert.StartsWith("0:", refused.Output);
    }
}
