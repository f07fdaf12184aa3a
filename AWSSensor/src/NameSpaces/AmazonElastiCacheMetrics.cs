using Amazon;
using Amazon.CloudWatch;
using Amazon.ElastiCache;
using Amazon.ElastiCache.Model;
using System;
using System.Collections.Generic;
namespace AWS_Sensor.NameSpaces
{
    /// <summary>
    /// Lists ElastiCache clusters for discovery and reports CloudWatch metrics for one cluster.
    /// </summary>
    class AmazonElastiCacheMetrics
    {
        AmazonCloudWatch cw;
        AmazonElastiCache elastiCache;
        DescribeCacheClustersResponse elastiCacheResponse;

        /// <summary>
        /// Gets cloudwatch and ElastiCache service instances and response using Access Key and Secret Key.
        /// </summary>
        /// <param name="sAWSAccessKey">Access Key to connect to the Amazon Web Services</param>
        /// <param name="sAWSSecretKey">Secret Key to connect to the Amazon Web Services.</param>
        public void SeviceReqAndRes(string sAWSAccessKey, string sAWSSecretKey)
        {
            try
            {
                cw = AWSClientFactory.CreateAmazonCloudWatchClient(sAWSAccessKey, sAWSSecretKey);
                elastiCache = AWSClientFactory.CreateAmazonElastiCacheClient(sAWSAccessKey, sAWSSecretKey);
                // The stored response is reused by ValidateClusterID, so this must run before validation.
                elastiCacheResponse = elastiCache.DescribeCacheClusters(new DescribeCacheClustersRequest());
            }
            catch (AmazonElastiCacheException)
            {
                Console.WriteLine("<prtg>" + Environment.NewLine
                                  + "<error>1</error>" + Environment.NewLine
                                  + "<text>You are not signed for Amazon ElastiCache and You can sign up at http://aws.amazon.com/elasticache. </text>" + Environment.NewLine
                                  + "</prtg>");
                Environment.Exit(1);
            }
            catch (AmazonCloudWatchException)
            {
                Console.WriteLine("<prtg>" + Environment.NewLine
                                  + "<error>1</error>" + Environment.NewLine
                                  + "<text>You are not signed for Amazon cloudwatch and You can sign up at http://aws.amazon.com/cloudwatch. </text>" + Environment.NewLine
                                  + "</prtg>");
                Environment.Exit(1);
            }
            catch (Exception ex)
            {
                Console.WriteLine("<prtg>" + Environment.NewLine
                                  + "<error>1</error>" + Environment.NewLine
                                  + "<text>" + ex.Message + "</text>" + Environment.NewLine
                                  + "</prtg>");
                Environment.Exit(2);
            }
        }

        /// <summary>
        /// Lists the cache cluster ids from Amazon ElastiCache
        /// </summary>
        /// <param name="sAWSAccessKey">Access Key to connect to the Amazon Web Services</param>
        /// <param name="sAWSSecretKey">Secret Key to connect to the Amazon Web Services.</param>
        public List<string> GetInstanceIDs(string sAWSAccessKey, string sAWSSecretKey)
        {
            SeviceReqAndRes(sAWSAccessKey, sAWSSecretKey);

            List<string> lsInstanceIDs = new List<string>();
            foreach (CacheCluster cluster in elastiCacheResponse.DescribeCacheClustersResult.CacheClusters)
            {
                // The "EC@" prefix routes a later -id= query back to this class.
                lsInstanceIDs.Add("EC@" + cluster.CacheClusterId);
            }
            return lsInstanceIDs;
        }

        /// <summary>
        /// Validates the given cache cluster id is exist or not.
        /// </summary>
        /// <returns>true or false</returns>
        public bool ValidateClusterID(string sID)
        {
            foreach (CacheCluster cluster in elastiCacheResponse.DescribeCacheClustersResult.CacheClusters)
            {
                // Exact, case-sensitive match.
                if (sID.Equals(cluster.CacheClusterId))
                    return true;
            }
            return false;
        }

        /// <summary>
        /// Displays the ElastiCache metrics for the given cache cluster id.
        /// </summary>
        /// <param name="sAWSAccessKey">Access Key to connect to the Amazon Web Services</param>
        /// <param name="sAWSSecretKey">Secret Key to connect to the Amazon Web Services.</param>
        /// <param name="sID">cache cluster id</param>
        /// <param name="frequency">Frequency</param>
        public void DisplayClusterMetricValue(string sAWSAccessKey, string sAWSSecretKey, string sID, int frequency)
        {
            SeviceReqAndRes(sAWSAccessKey, sAWSSecretKey);
            if (ValidateClusterID(sID))
            {
                // Counters of events in the period use Sum; levels use Average.
                List<ACRequest> lACRequest = new List<ACRequest>()
                {
                    new ACRequest("CPUUtilization",eStatistics.Average),
                    new ACRequest("FreeableMemory",eStatistics.Average),
                    new ACRequest("SwapUsage",eStatistics.Average),
                    new ACRequest("NetworkBytesIn",eStatistics.Sum),
                    new ACRequest("NetworkBytesOut",eStatistics.Sum),
                    new ACRequest("CurrConnections",eStatistics.Average),
                    new ACRequest("NewConnections",eStatistics.Sum),
                    new ACRequest("Evictions",eStatistics.Sum),
                    new ACRequest("CacheHits",eStatistics.Sum),
                    new ACRequest("CacheMisses",eStatistics.Sum)
                };
                // "CacheClusterId" is the CloudWatch dimension that selects one cache cluster.
                GetServiceMetric.DisplayServiceMetricValue(lACRequest, sID, cw, "ElastiCache",
                                                           "CacheClusterId", frequency);
            }
            else
            {
                Console.WriteLine("<prtg>" + Environment.NewLine
                                  + "<error>1</error>" + Environment.NewLine
                                  + "<text> There is no instance with the given name.</text>" + Environment.NewLine
                                  + "</prtg>");
                Environment.Exit(1);
            }
        }
    }
}
