using Amazon;
using Amazon.CloudWatch;
using Amazon.ElasticLoadBalancing;
using Amazon.ElasticLoadBalancing.Model;
using System;
using System.Collections.Generic;
namespace AWS_Sensor.NameSpaces
{
    /// <summary>
    /// Lists classic load balancers for discovery and reports CloudWatch metrics for one load balancer by name.
    /// </summary>
    class AmazonELBMetrics
    {
        AmazonCloudWatch cw;
        AmazonElasticLoadBalancing elb;
        DescribeLoadBalancersResponse elbResponse;

        /// <summary>
        /// Gets cloudwatch and ELB service instances and response using Access Key and Secret Key.
        /// </summary>
        /// <param name="sAWSAccessKey">Access Key to connect to the Amazon Web Services</param>
        /// <param name="sAWSSecretKey">Secret Key to connect to the Amazon Web Services.</param>
        public void SeviceReqAndRes(string sAWSAccessKey, string sAWSSecretKey)
        {
            try
            {
                cw = AWSClientFactory.CreateAmazonCloudWatchClient(sAWSAccessKey, sAWSSecretKey);
                elb = AWSClientFactory.CreateAmazonElasticLoadBalancingClient(sAWSAccessKey, sAWSSecretKey);
                // The stored response is reused by ValidateLoadBalancerName, so this must run before validation.
                elbResponse = elb.DescribeLoadBalancers(new DescribeLoadBalancersRequest());
            }
            catch (AmazonElasticLoadBalancingException)
            {
                Console.WriteLine("<prtg>" + Environment.NewLine
                                  + "<error>1</error>" + Environment.NewLine
                                  + "<text>You are not signed for Amazon Elastic Load Balancing and You can sign up at http://aws.amazon.com/elasticloadbalancing. </text>" + Environment.NewLine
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
        /// Lists the load balancer names from Amazon ELB
        /// </summary>
        /// <param name="sAWSAccessKey">Access Key to connect to the Amazon Web Services</param>
        /// <param name="sAWSSecretKey">Secret Key to connect to the Amazon Web Services.</param>
        public List<string> GetInstanceIDs(string sAWSAccessKey, string sAWSSecretKey)
        {
            SeviceReqAndRes(sAWSAccessKey, sAWSSecretKey);

            List<string> lsInstanceIDs = new List<string>();
            foreach (LoadBalancerDescription loadBalancer in elbResponse.DescribeLoadBalancersResult.LoadBalancerDescriptions)
            {
                // The "ELB@" prefix routes a later -id= query back to this class.
                lsInstanceIDs.Add("ELB@" + loadBalancer.LoadBalancerName);
            }
            return lsInstanceIDs;
        }

        /// <summary>
        /// Validates the given load balancer name is exist or not.
        /// </summary>
        /// <returns>true or false</returns>
        public bool ValidateLoadBalancerName(string sID)
        {
            foreach (LoadBalancerDescription loadBalancer in elbResponse.DescribeLoadBalancersResult.LoadBalancerDescriptions)
            {
                // Exact, case-sensitive match.
                if (sID.Equals(loadBalancer.LoadBalancerName))
                    return true;
            }
            return false;
        }

        /// <summary>
        /// Displays the ELB metrics for the given load balancer name.
        /// </summary>
        /// <param name="sAWSAccessKey">Access Key to connect to the Amazon Web Services</param>
        /// <param name="sAWSSecretKey">Secret Key to connect to the Amazon Web Services.</param>
        /// <param name="sID">load balancer name</param>
        /// <param name="frequency">Frequency</param>
        public void DisplayELBMetricValue(string sAWSAccessKey, string sAWSSecretKey, string sID, int frequency)
        {
            SeviceReqAndRes(sAWSAccessKey, sAWSSecretKey);
            if (ValidateLoadBalancerName(sID))
            {
                // Counters of events in the period use Sum; levels use Average.
                List<ACRequest> lACRequest = new List<ACRequest>()
                {
                    new ACRequest("RequestCount",eStatistics.Sum),
                    new ACRequest("Latency",eStatistics.Average),
                    new ACRequest("HealthyHostCount",eStatistics.Average),
                    new ACRequest("UnHealthyHostCount",eStatistics.Average),
                    new ACRequest("HTTPCode_ELB_4XX",eStatistics.Sum),
                    new ACRequest("HTTPCode_ELB_5XX",eStatistics.Sum),
                    new ACRequest("HTTPCode_Backend_2XX",eStatistics.Sum),
                    new ACRequest("HTTPCode_Backend_4XX",eStatistics.Sum),
                    new ACRequest("HTTPCode_Backend_5XX",eStatistics.Sum),
                    new ACRequest("BackendConnectionErrors",eStatistics.Sum),
                    new ACRequest("SurgeQueueLength",eStatistics.Average),
                    new ACRequest("SpilloverCount",eStatistics.Sum)
                };
                // "LoadBalancerName" is the CloudWatch dimension that selects one load balancer.
                GetServiceMetric.DisplayServiceMetricValue(lACRequest, sID, cw, "ELB",
                                                           "LoadBalancerName", frequency);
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
