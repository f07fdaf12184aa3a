// Stand-in for the AWS SDK for .NET 1.x: CloudWatch metric statistics; see QueryClient.cs.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Amazon.CloudWatch.Model;

namespace Amazon.CloudWatch
{
    public interface AmazonCloudWatch
    {
        GetMetricStatisticsResponse GetMetricStatistics(GetMetricStatisticsRequest request);
    }

    public class AmazonCloudWatchException : Exception
    {
        public AmazonCloudWatchException(string message) : base(message) { }
    }

    public class AmazonCloudWatchClient : QueryClient, AmazonCloudWatch
    {
        public AmazonCloudWatchClient(string accessKey, string secretKey)
            : base(accessKey, secretKey, "monitoring", "2010-08-01", message => new AmazonCloudWatchException(message)) { }

        public GetMetricStatisticsResponse GetMetricStatistics(GetMetricStatisticsRequest request)
        {
            Dictionary<string, string> parameters = new Dictionary<string, string>
            {
                ["Namespace"] = request.Namespace,
                ["MetricName"] = request.MetricName,
                ["StartTime"] = request.StartTime.ToUniversalTime().ToString("yyyy-MM-dd'T'HH:mm:ss'Z'", CultureInfo.InvariantCulture),
                ["EndTime"] = request.EndTime.ToUniversalTime().ToString("yyyy-MM-dd'T'HH:mm:ss'Z'", CultureInfo.InvariantCulture),
                ["Period"] = request.Period.ToString(CultureInfo.InvariantCulture)
            };
            for (int i = 0; i < request.Statistics.Count; i++)
                parameters["Statistics.member." + (i + 1)] = request.Statistics[i];
            for (int i = 0; i < request.Dimensions.Count; i++)
            {
                parameters["Dimensions.member." + (i + 1) + ".Name"] = request.Dimensions[i].Name;
                parameters["Dimensions.member." + (i + 1) + ".Value"] = request.Dimensions[i].Value;
            }
            Func<string, double> number = text => text == null ? 0 : double.Parse(text, CultureInfo.InvariantCulture);
            GetMetricStatisticsResult result = new GetMetricStatisticsResult();
            foreach (var point in Nodes(Call("GetMetricStatistics", parameters), "GetMetricStatisticsResult/Datapoints/member"))
                result.Datapoints.Add(new Datapoint
                {
                    Timestamp = DateTime.Parse(Text(point, "Timestamp"), CultureInfo.InvariantCulture, DateTimeStyles.AdjustToUniversal),
                    Sum = number(Text(point, "Sum")),
                    Average = number(Text(point, "Average")),
                    Minimum = number(Text(point, "Minimum")),
                    Maximum = number(Text(point, "Maximum")),
                    Unit = Text(point, "Unit")
                });
            return new GetMetricStatisticsResponse { GetMetricStatisticsResult = result };
        }
    }
}

namespace Amazon.CloudWatch.Model
{
    public class GetMetricStatisticsRequest
    {
        public string Namespace { get; set; }
        public string MetricName { get; set; }
        public List<Dimension> Dimensions { get; } = new List<Dimension>();
        public DateTime StartTime { get; set; }
        public DateTime EndTime { get; set; }
        public int Period { get; set; }
        public List<string> Statistics { get; } = new List<string>();
    }
    public class Dimension { public string Name { get; set; } public string Value { get; set; } }
    public class GetMetricStatisticsResponse { public GetMetricStatisticsResult GetMetricStatisticsResult { get; set; } }
    public class GetMetricStatisticsResult { public List<Datapoint> Datapoints { get; } = new List<Datapoint>(); }
    public class Datapoint
    {
        public DateTime Timestamp { get; set; }
        public double Sum { get; set; }
        public double Average { get; set; }
        public double Minimum { get; set; }
        public double Maximum { get; set; }
        public string Unit { get; set; }
    }
}
