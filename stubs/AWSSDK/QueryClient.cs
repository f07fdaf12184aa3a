// Stand-in for the AWS SDK for .NET 1.x (not served in that form): the client factory and the
// AWS Query API call that every client makes. A call is a POST of Action=…&Version=… to the
// service's endpoint in us-east-1, or to the one AWS_ENDPOINT_URL names, signed with Signature
// Version 4; the XML reply is read into the model, an error reply raised as the service's exception.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Security.Cryptography;
using System.Text;
using System.Xml;

namespace Amazon
{
    public static class AWSClientFactory
    {
        public static EC2.AmazonEC2 CreateAmazonEC2Client(string accessKey, string secretKey)
        {
            return new EC2.AmazonEC2Client(accessKey, secretKey);
        }

        public static CloudWatch.AmazonCloudWatch CreateAmazonCloudWatchClient(string accessKey, string secretKey)
        {
            return new CloudWatch.AmazonCloudWatchClient(accessKey, secretKey);
        }

        public static RDS.AmazonRDS CreateAmazonRDSClient(string accessKey, string secretKey)
        {
            return new RDS.AmazonRDSClient(accessKey, secretKey);
        }

        public static SQS.AmazonSQS CreateAmazonSQSClient(string accessKey, string secretKey)
        {
            return new SQS.AmazonSQSClient(accessKey, secretKey);
        }

        public static SimpleNotificationService.AmazonSimpleNotificationService CreateAmazonSNSClient(string accessKey, string secretKey)
        {
            return new SimpleNotificationService.AmazonSimpleNotificationServiceClient(accessKey, secretKey);
        }

        public static ElasticLoadBalancing.AmazonElasticLoadBalancing CreateAmazonElasticLoadBalancingClient(string accessKey, string secretKey)
        {
            return new ElasticLoadBalancing.AmazonElasticLoadBalancingClient(accessKey, secretKey);
        }

        public static ElastiCache.AmazonElastiCache CreateAmazonElastiCacheClient(string accessKey, string secretKey)
        {
            return new ElastiCache.AmazonElastiCacheClient(accessKey, secretKey);
        }
    }

    /// <summary>One service's Query API: signs and sends a call, returns the reply's root element.</summary>
    public abstract class QueryClient
    {
        private const string Region = "us-east-1";
        private const string ContentType = "application/x-www-form-urlencoded; charset=utf-8";
        private readonly string _accessKey, _secretKey, _service, _version;
        private readonly Func<string, Exception> _error;

        protected QueryClient(string accessKey, string secretKey, string service, string version, Func<string, Exception> error)
        {
            _accessKey = accessKey;
            _secretKey = secretKey;
            _service = service;
            _version = version;
            _error = error;
        }

        protected XmlElement Call(string action, IDictionary<string, string> parameters = null)
        {
            string endpoint = Environment.GetEnvironmentVariable("AWS_ENDPOINT_URL");
            Uri uri = new Uri(string.IsNullOrEmpty(endpoint) ? "https://" + _service + "." + Region + ".amazonaws.com/" : endpoint);
            string body = "Action=" + action + "&Version=" + _version + string.Concat((parameters ?? new Dictionary<string, string>())
                .Select(p => "&" + Uri.EscapeDataString(p.Key) + "=" + Uri.EscapeDataString(p.Value)));

            HttpWebRequest request = (HttpWebRequest)WebRequest.Create(uri);
            request.Method = "POST";
            request.ContentType = ContentType;
            DateTime now = DateTime.UtcNow;
            string amzDate = now.ToString("yyyyMMdd'T'HHmmss'Z'", CultureInfo.InvariantCulture);
            request.Headers["X-Amz-Date"] = amzDate;
            request.Headers["Authorization"] = Authorization(uri, body, amzDate);
            byte[] bytes = Encoding.UTF8.GetBytes(body);
            using (Stream stream = request.GetRequestStream())
            {
                stream.Write(bytes, 0, bytes.Length);
            }

            XmlDocument reply = new XmlDocument();
            // Each call makes one attempt, so an error reply or a failed connection goes straight
            // to the caller, whereas the SDK retries throttled and server-error calls before
            // raising.
            try
            {
                using (WebResponse response = request.GetResponse())
                    reply.Load(response.GetResponseStream());
            }
            catch (WebException ex) when (ex.Response != null)
            {
                using (ex.Response)
                    reply.Load(ex.Response.GetResponseStream());
                // The service exception carries only the message here, whereas the SDK's exception
                // also gives the error code, status code and request ID.
                throw _error(Text(reply.DocumentElement, "Error/Message") ?? Text(reply.DocumentElement, "Errors/Error/Message") ?? ex.Message);
            }
            return reply.DocumentElement;
        }

        /// <summary>Signature Version 4 over the content type, host and date headers and the body.</summary>
        private string Authorization(Uri uri, string body, string amzDate)
        {
            string date = amzDate.Substring(0, 8);
            string canonical = "POST\n" + uri.AbsolutePath + "\n\ncontent-type:" + ContentType + "\nhost:" + uri.Authority
                               + "\nx-amz-date:" + amzDate + "\n\ncontent-type;host;x-amz-date\n" + Hex(Sha256(body));
            string scope = date + "/" + Region + "/" + _service + "/aws4_request";
            string toSign = "AWS4-HMAC-SHA256\n" + amzDate + "\n" + scope + "\n" + Hex(Sha256(canonical));
            byte[] key = Encoding.UTF8.GetBytes("AWS4" + _secretKey);
            foreach (string part in new[] { date, Region, _service, "aws4_request" })
                key = Hmac(key, part);
            return "AWS4-HMAC-SHA256 Credential=" + _accessKey + "/" + scope
                   + ", SignedHeaders=content-type;host;x-amz-date, Signature=" + Hex(Hmac(key, toSign));
        }

        private static byte[] Sha256(string text)
        {
            using (SHA256 sha = SHA256.Create())
                return sha.ComputeHash(Encoding.UTF8.GetBytes(text));
        }

        private static byte[] Hmac(byte[] key, string text)
        {
            using (HMACSHA256 hmac = new HMACSHA256(key))
                return hmac.ComputeHash(Encoding.UTF8.GetBytes(text));
        }

        private static string Hex(byte[] bytes)
        {
            return string.Concat(bytes.Select(b => b.ToString("x2")));
        }

        /// <summary>The elements at a path of local names below node.</summary>
        protected static IEnumerable<XmlElement> Nodes(XmlElement node, string path)
        {
            IEnumerable<XmlElement> current = new[] { node };
            foreach (string name in path.Split('/'))
                current = current.SelectMany(e => e.ChildNodes.OfType<XmlElement>().Where(c => c.LocalName == name)).ToList();
            return current;
        }

        protected static string Text(XmlElement node, string path)
        {
            XmlElement element = Nodes(node, path).FirstOrDefault();
            return element == null ? null : element.InnerText;
        }
    }
}
