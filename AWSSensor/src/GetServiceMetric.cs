using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Amazon.CloudWatch;
using Amazon.CloudWatch.Model;
using CustomSensors;

namespace AWS_Sensor
{
    /// <summary>
    /// Reads the CloudWatch metrics of one resource and prints them as one prtg result.
    /// </summary>
    static class GetServiceMetric
    {
        /// <summary>
        /// Prints a channel per request: the newest value of the metric in the namespace
        /// AWS/service with the dimension dimensionName=id over the last frequency seconds, 0 when
        /// there is none, so the channel set stays the same.
        /// </summary>
        public static void DisplayServiceMetricValue(List<ACRequest> lACRequest, string id, AmazonCloudWatch cw,
                                                     string service, string dimensionName, int frequency)
        {
            XMLReturn result = new XMLReturn();
            try
            {
                foreach (ACRequest request in lACRequest)
                {
                    Datapoint datapoint = GetNewestDatapoint(request, id, cw, service, dimensionName, frequency);
                    string unit = datapoint == null ? "" : datapoint.Unit;
                    XMLReturn.eUnit prtgUnit;
                    // CloudWatch units that the result format has keep their name, Bytes count as
                    // bandwidth, and any other unit is a custom one.
                    if (unit == "Bytes")
                        prtgUnit = XMLReturn.eUnit.BytesBandwidth;
                    else if (!Enum.TryParse(unit, out prtgUnit))
                        prtgUnit = XMLReturn.eUnit.Custom;
                    string value = datapoint == null ? "0" : Value(datapoint, request.Statistic).ToString(CultureInfo.InvariantCulture);
                    result.AddValue(request.MetricName, value, false, prtgUnit, prtgUnit == XMLReturn.eUnit.Custom ? unit : "");
                }
            }
            catch (ACException ex)
            {
                Console.WriteLine("<prtg>" + Environment.NewLine
                                  + "<error>1</error>" + Environment.NewLine
                                  + "<text>" + ex.Message + "</text>" + Environment.NewLine
                                  + "</prtg>");
                Environment.Exit(ex.KnownError ? 1 : 2);
            }
            result.WriteValues();
        }

        private static Datapoint GetNewestDatapoint(ACRequest acRequest, string id, AmazonCloudWatch cw,
                                                    string service, string dimensionName, int frequency)
        {
            try
            {
                DateTime now = DateTime.UtcNow;
                GetMetricStatisticsRequest request = new GetMetricStatisticsRequest
                {
                    Namespace = "AWS/" + service,
                    MetricName = acRequest.MetricName,
                    StartTime = now.AddSeconds(-frequency),
                    EndTime = now,
                    Period = frequency
                };
                request.Dimensions.Add(new Dimension { Name = dimensionName, Value = id });
                request.Statistics.Add(acRequest.Statistic.ToString());
                return cw.GetMetricStatistics(request).GetMetricStatisticsResult.Datapoints
                         .OrderByDescending(d => d.Timestamp).FirstOrDefault();
            }
            catch (AmazonCloudWatchException ex)
            {
                throw new ACException(ex.Message, ex, true);
            }
            catch (Exception ex)
            {
                throw new ACException(ex.Message, ex, false);
            }
        }

        private static double Value(Datapoint datapoint, eStatistics statistic)
        {
            switch (statistic)
            {
                case eStatistics.Average: return datapoint.Average;
                case eStatistics.Minimum: return datapoint.Minimum;
                case eStatistics.Maximum: return datapoint.Maximum;
                default: return datapoint.Sum;
            }
        }
    }
}
