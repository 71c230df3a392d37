// Stand-in for the PSA server, for the VelriRen PSA client libraries, their tests and the example.
// Usage: mono PsaServer.exe <port> <data folder> [/roaming] [/rootcache]
// Listens on http://127.0.0.1:<port>/ and answers:
//   GET  .../services/system_io/login.aspx?command=GetServerDetails  the ServerDetails document
//        (SupportsRoamingProfiles with /roaming, SupportsRootCacheDirectory with /rootcache)
//   POST /login/login_io.asmx  SOAP GetModuleFilesXml(companyName): {data}/{companyName}/modulefiles.xml, else a SOAP fault
//   GET  .../login/auth/authenticationwrapper.rails?cpy=C&mem=M  the page the real one shows after a sign-in:
//        it signs in whoever asks
//   GET  any other path: that file under {data}, gzip- or deflate-encoded when Accept-Encoding asks, else 404
using System;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Net;
using System.Security;
using System.Text;
using System.Threading;
using System.Web;
using System.Xml;

namespace PsaServer
{
    public static class Program
    {
        const string LoginIoNamespace = "http://hal.velriren.com/login/";

        public static void Main(string[] args)
        {
            if (args.Length < 2)
            {
                Console.Error.WriteLine("Usage: PsaServer.exe <port> <data folder> [/roaming] [/rootcache]");
                Environment.Exit(2);
            }
            Start(int.Parse(args[0]), args[1], args.Contains("/roaming"), args.Contains("/rootcache"));
            Console.WriteLine($"PSA server stand-in listening on http://127.0.0.1:{args[0]}/");
            Thread.Sleep(Timeout.Infinite);
        }

        public static HttpListener Start(int port, string dataFolder, bool supportsRoamingProfiles, bool supportsRootCacheDirectory)
        {
            var listener = new HttpListener();
            listener.Prefixes.Add($"http://127.0.0.1:{port}/");
            listener.Start();
            new Thread(() =>
            {
                while (listener.IsListening)
                {
                    HttpListenerContext context;
                    try
                    {
                        context = listener.GetContext();
                    }
                    catch (Exception)
                    {
                        return;
                    }
                    ThreadPool.QueueUserWorkItem(_ => answer(context, dataFolder, supportsRoamingProfiles, supportsRootCacheDirectory));
                }
            }) { IsBackground = true }.Start();
            return listener;
        }

        static void answer(HttpListenerContext context, string dataFolder, bool supportsRoamingProfiles, bool supportsRootCacheDirectory)
        {
            var request = context.Request;
            var path = request.Url.AbsolutePath;
            try
            {
                if (path.EndsWith("/services/system_io/login.aspx") && request.QueryString["command"] == "GetServerDetails")
                {
                    send(context, 200, "text/xml",
                        "<?xml version=\"1.0\" encoding=\"utf-8\"?><ServerDetails>" +
                        $"<SupportsRoamingProfiles>{supportsRoamingProfiles.ToString().ToLower()}</SupportsRoamingProfiles>" +
                        $"<SupportsRootCacheDirectory>{supportsRootCacheDirectory.ToString().ToLower()}</SupportsRootCacheDirectory>" +
                        "</ServerDetails>");
                }
                else if (path == "/login/login_io.asmx" && request.HttpMethod == "POST")
                {
                    answerLoginIo(context, dataFolder);
                }
                else if (path.EndsWith("/login/auth/authenticationwrapper.rails"))
                {
                    var authParams = "{\"companyName\":" + json(request.QueryString["cpy"]) +
                                     ",\"memberId\":" + json(request.QueryString["mem"]) +
                                     ",\"sessionId\":" + json(Guid.NewGuid().ToString("N")) + "}";
                    var eventData = "{\"type\":\"authentication\",\"authParams\":" + json(authParams) + "}";
                    send(context, 200, "text/html",
                        "<!DOCTYPE html><html><head><title>Sign in</title></head><body><form>" +
                        "<input type=\"hidden\" id=\"eventStatus\" value=\"success\" />" +
                        $"<input type=\"hidden\" id=\"eventData\" value=\"{WebUtility.HtmlEncode(eventData)}\" />" +
                        "</form></body></html>");
                }
                else
                {
                    answerFile(context, Path.Combine(dataFolder, HttpUtility.UrlDecode(path).TrimStart('/')));
                }
            }
            catch (Exception e)
            {
                Console.Error.WriteLine(e);
                context.Response.Abort();
            }
        }

        static void answerLoginIo(HttpListenerContext context, string dataFolder)
        {
            var action = (context.Request.Headers["SOAPAction"] ?? "").Trim('"');
            var envelope = new XmlDocument();
            envelope.Load(context.Request.InputStream);
            var companyName = envelope.GetElementsByTagName("companyName", LoginIoNamespace).Cast<XmlNode>().FirstOrDefault()?.InnerText;
            var file = companyName == null ? null : Path.Combine(dataFolder, companyName, "modulefiles.xml");
            string body;
            if (action != LoginIoNamespace + "GetModuleFilesXml")
            {
                body = fault("Unknown SOAPAction: " + action);
            }
            else if (file == null || !File.Exists(file))
            {
                body = fault("No module files for company " + companyName);
            }
            else
            {
                body = $"<GetModuleFilesXmlResponse xmlns=\"{LoginIoNamespace}\"><GetModuleFilesXmlResult>" +
                       SecurityElement.Escape(File.ReadAllText(file)) +
                       "</GetModuleFilesXmlResult></GetModuleFilesXmlResponse>";
            }
            send(context, body.StartsWith("<soap:Fault>") ? 500 : 200, "text/xml; charset=utf-8",
                "<?xml version=\"1.0\" encoding=\"utf-8\"?>" +
                "<soap:Envelope xmlns:soap=\"http://schemas.xmlsoap.org/soap/envelope/\"><soap:Body>" + body +
                "</soap:Body></soap:Envelope>");
        }

        static string fault(string message)
        {
            return "<soap:Fault><faultcode>soap:Client</faultcode><faultstring>" + SecurityElement.Escape(message) +
                   "</faultstring><detail /></soap:Fault>";
        }

        static void answerFile(HttpListenerContext context, string file)
        {
            if (!File.Exists(file))
            {
                send(context, 404, "text/plain", "Not found");
                return;
            }
            var body = File.ReadAllBytes(file);
            var acceptEncoding = context.Request.Headers["Accept-Encoding"] ?? "";
            var encoding = acceptEncoding.Contains("gzip") ? "gzip" : acceptEncoding.Contains("deflate") ? "deflate" : null;
            if (encoding != null)
            {
                using (var compressed = new MemoryStream())
                {
                    using (var stream = encoding == "gzip"
                        ? (Stream)new GZipStream(compressed, CompressionMode.Compress)
                        : new DeflateStream(compressed, CompressionMode.Compress))
                    {
                        stream.Write(body, 0, body.Length);
                    }
                    body = compressed.ToArray();
                }
                context.Response.AddHeader("Content-Encoding", encoding);
            }
            send(context, 200, "application/octet-stream", body);
        }

        static void send(HttpListenerContext context, int status, string contentType, string body)
        {
            send(context, status, contentType, Encoding.UTF8.GetBytes(body));
        }

        static void send(HttpListenerContext context, int status, string contentType, byte[] body)
        {
            context.Response.StatusCode = status;
            context.Response.ContentType = contentType;
            context.Response.ContentLength64 = body.Length;
            context.Response.OutputStream.Write(body, 0, body.Length);
            context.Response.Close();
        }

        static string json(string value)
        {
            var text = new StringBuilder("\"");
            foreach (var c in value ?? "")
            {
                if (c == '"' || c == '\\')
                {
                    text.Append('\\').Append(c);
                }
                else if (c < ' ')
                {
                    text.AppendFormat("\\u{0:x4}", (int)c);
                }
                else
                {
                    text.Append(c);
                }
            }
            return text.Append('"').ToString();
        }
    }
}
