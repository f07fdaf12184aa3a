/*
 * Fetches an XML document over HTTP on a background thread and reports through the WebResult
 * event. SendRequest stores the settings, then starts GetXmlDocFromStream on a memberwise clone,
 * so the worker uses the clone's copy of the settings and of the subscribed handlers. The worker
 * changes process-wide ServicePointManager settings and builds a GET request with optional
 * credentials and proxy. It reads the whole response into memory and parses it either as JSON
 * turned into XML or as XML in the encoding the reader detects. On success the handler receives
 * the document with a null exception; on an exception in the worker it receives null and the
 * exception.
 */
using System;
using System.IO;
using System.Text;
using System.Xml;

namespace XMLValue
{
    public class ReadXML
    {
        public delegate void WebResultEventHandler(System.Xml.XmlDocument doc, System.Exception ex);
        /// <summary>
        /// Invoked on the worker thread, not on the thread that called SendRequest.
        /// </summary>
        private WebResultEventHandler WebResultEvent;

        /// <summary>
        /// MethodImplOptions.Synchronized locks the instance, so adding and removing handlers
        /// cannot interleave; handlers added after SendRequest do not reach the clone that is
        /// already running.
        /// </summary>
        public event WebResultEventHandler WebResult
        {
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
            add
            {
                WebResultEvent = (WebResultEventHandler)System.Delegate.Combine(WebResultEvent, value);
            }
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
            remove
            {
                WebResultEvent = (WebResultEventHandler)System.Delegate.Remove(WebResultEvent, value);
            }
        }

        private string _url;
        private bool _ssl3;
        private bool _useContentType;
        private int _timeOut;
        private string _username;
        private string _password;
        private string _ProxyServer;
        private string _ProxyUser;
        private string _ProxyPassword;

        public ReadXML()
        {
            _ssl3 = false;
            _useContentType = true;
            _username = "";
            _password = "";
            _ProxyServer = "";
            _ProxyUser = "";
            _ProxyPassword = "";
        }

        /// <summary>
        /// Returns right after starting the thread and gives back no result; the outcome comes only
        /// through WebResult.
        /// </summary>
        public void SendRequest(string url, int timeOut, bool ssl3, bool useContentType, string username, string password, string proxyServer, string proxyUser, string proxyPassword)
        {
            _url = url;
            _ssl3 = ssl3;
            _useContentType = useContentType;
            _timeOut = timeOut;
            _username = username;
            _password = password;
            _ProxyServer = proxyServer;
            _ProxyPassword = proxyPassword;
            _ProxyUser = proxyUser;
            // the request runs on its own copy of these settings, so a later call can't change them
            var myThread = new System.Threading.Thread(((ReadXML)MemberwiseClone()).GetXmlDocFromStream);
            myThread.Start();
        }
        private void GetXmlDocFromStream()
        {
            // NoCacheNoStore makes each call go to the server instead of reusing or storing a
            // cached reply.
            var cache = new System.Net.Cache.HttpRequestCachePolicy(System.Net.Cache.HttpRequestCacheLevel.NoCacheNoStore);
            var doc = new System.Xml.XmlDocument();
            doc.XmlResolver = null;

            // Runs on every request; it changes process-wide framework settings, not just this
            // request's.
            AllowUnsafeHeaderParsing();
            // The callback is set for the whole process and accepts a server certificate only when
            // there are no SSL policy errors.
            System.Net.ServicePointManager.ServerCertificateValidationCallback = ValidateCertificate;

            // SSL 3.0 is allowed beside the default protocols for this request only
            var protocol = System.Net.ServicePointManager.SecurityProtocol;
            if (_ssl3)
            {
                System.Net.ServicePointManager.SecurityProtocol = protocol | System.Net.SecurityProtocolType.Ssl3;
            }
            try
            {
                var wReq =(System.Net.HttpWebRequest)System.Net.WebRequest.Create(_url);

                // Credentials are sent only when a user name is given; the password may be empty.
                if (!string.IsNullOrEmpty(_username))
                {
                    wReq.Credentials = new System.Net.NetworkCredential(_username, _password);
                }

                if (Microsoft.VisualBasic.CompilerServices.Operators.CompareString(_ProxyServer, "", false) != 0)
                {
                    // The false argument means local addresses also go through the proxy.
                    var wp = new System.Net.WebProxy(_ProxyServer, false);

                    if (Microsoft.VisualBasic.CompilerServices.Operators.CompareString(_ProxyUser, "", false) == 0)
                    {
                        // With no proxy user, the proxy gets the credentials of the account
                        // running the process.
                        wp.Credentials = System.Net.CredentialCache.DefaultNetworkCredentials;
                    }
                    else
                    {
                        string domain = "";

                        if (_ProxyUser.Split('\\').Length == 2)
                        {
                            domain = _ProxyUser.Split('\\')[0];
                            _ProxyUser = _ProxyUser.Split('\\')[1];
                        }

                        wp.Credentials = new System.Net.NetworkCredential(_ProxyUser, _ProxyPassword, domain);
                    }

                    wReq.Proxy = wp;
                }

                // Seconds to milliseconds (15 gives 15000); checked arithmetic throws on overflow,
                // and the catch below reports that through WebResult.
                wReq.Timeout = checked(_timeOut * 1000);
                wReq.Method = "GET";

                if (_useContentType)
                {
                    wReq.ContentType = "text/xml";
                }

                wReq.Headers.Add(System.Net.HttpRequestHeader.CacheControl, "max-age=0");
                wReq.UserAgent = "Mozilla/5.0 (Windows; U; Windows NT 5.1; en-US) AppleWebKit/530.5 (KHTML, like Gecko) Chrome/2.0.172.30 Safari/530.5";
                wReq.CachePolicy = cache;

                var wRes = wReq.GetResponse();
                using (wRes)
                {
                    // The body is copied into memory so that it can be read several times: once to
                    // sniff for JSON, then for encoding detection and loading.
                    var ms = new MemoryStream();
                    var rDataStream = wRes.GetResponseStream();

                    while (true)
                    {
                        var i = rDataStream.ReadByte();
                        if (i<0) { break; }
                        ms.WriteByte(checked((byte)i));
                    }

                    ms.Flush();

                    ms.Position = 0;
                    // This first read decodes with StreamReader's defaults and only serves to
                    // check how the text starts.
                    var s = new System.IO.StreamReader(ms).ReadToEnd();
                    // Content is taken as JSON when it starts with "{" or with the literal
                    // characters @"{.
                    if (s.StartsWith("{") || s.StartsWith("@\"{"))
                    {
                        try
                        {
                            doc = Newtonsoft.Json.JsonConvert.DeserializeXmlNode(s);
                        }
                        catch
                        {
                            // DeserializeXmlNode without a root name needs a JSON object with
                            // exactly one property; for other objects it throws, and this call
                            // wraps everything in a "root" element. Example: {"a":1,"b":2} becomes
                            // <root><a>1</a><b>2</b></root>.
                            doc = Newtonsoft.Json.JsonConvert.DeserializeXmlNode(s, "root");
                        }
                    }
                    else
                    {
                        ms.Position = 0;
                        var tr = new System.Xml.XmlTextReader(ms);
                        tr.XmlResolver = null;
                        // MoveToContent reads past the XML declaration, so Encoding reflects the
                        // declared or detected encoding.
                        tr.MoveToContent();

                        Encoding encoding;

                        try
                        {
                            encoding = tr.Encoding;
                        }
                        catch(Exception ex)
                        {
                            // Falls back to ISO-8859-1 when the reader cannot give an encoding.
                            encoding = Encoding.GetEncoding("ISO8859-1");
                        }

                        // Rewinds again and decodes the whole body with the chosen encoding before
                        // parsing.
                        ms.Position = 0;
                        var sR = new System.IO.StreamReader(ms, encoding);
                        string xmlString = sR.ReadToEnd();
                        doc.LoadXml(xmlString);
                        tr.Close();
                    }
                }
                WebResultEvent?.Invoke(doc, null);
            }
            catch (Exception ex)
            {
                WebResultEvent?.Invoke(null, ex);
            }
            finally
            {
                // Restores the protocols saved before the request, whether it succeeded or failed.
                System.Net.ServicePointManager.SecurityProtocol = protocol;
            }
        }
        /// <summary>
        /// Uses reflection to set a private flag on the framework's internal network settings so
        /// that HttpWebRequest accepts malformed response headers. Each null check skips the step
        /// quietly when the internal type, property or field cannot be found.
        /// </summary>
        private void AllowUnsafeHeaderParsing()
        {
            // Get the assembly that contains the internal class
            var aNetAssembly = System.Reflection.Assembly.GetAssembly(new System.Net.Configuration.SettingsSection().GetType());
            if (aNetAssembly != null)
            {
                // Use the assembly in order to get the internal type for the internal class
                var aSettingsType = aNetAssembly.GetType("System.Net.Configuration.SettingsSectionInternal");
                if (aSettingsType != null)
                {
                    // Use the internal static property to get an instance of the internal settings class.
                    // If the static instance isn't created allready the property will create it for us.
                    var anInstance = aSettingsType.InvokeMember("Section",
                      System.Reflection.BindingFlags.Static | System.Reflection.BindingFlags.GetProperty | System.Reflection.BindingFlags.NonPublic, null, null, new object[] { });
                    if (anInstance != null)
                    {
                        // Locate the private bool field that tells the framework is unsafe header parsing should be allowed or not
                        var aUseUnsafeHeaderParsing = aSettingsType.GetField("useUnsafeHeaderParsing", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance);
                        if (aUseUnsafeHeaderParsing != null)
                        {
                            aUseUnsafeHeaderParsing.SetValue(anInstance, true);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Certificate callback: accepts the server certificate only when validation found no
        /// errors.
        /// </summary>
        private bool ValidateCertificate(object sender, System.Security.Cryptography.X509Certificates.X509Certificate certificate, System.Security.Cryptography.X509Certificates.X509Chain chain, System.Net.Security.SslPolicyErrors sslPolicyErrors)
        {
            return sslPolicyErrors == System.Net.Security.SslPolicyErrors.None;
        }
    }
}
