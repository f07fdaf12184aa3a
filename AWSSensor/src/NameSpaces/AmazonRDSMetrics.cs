using Amazon.RDS;
using Amazon.RDS.Model;
using Amazon.CloudWatch;
using Amazon.CloudWatch.Model;
using System;
using System.Collections.Generic;
using Amazon;
namespace AWS_Sensor.NameSpaces
{
    /// <summary>
    /// Lists RDS database instances for discovery and reports CloudWatch metrics for one instance.
    /// </summary>
    class AmazonRDSMetrics
    {
        string sXmlOutput = string.Empty;

        AmazonCloudWatch cw;
        AmazonRDS rds;
        DescribeDBInstancesResponse dbInstanceResponse;

        /// <summary>
        /// Gets cloudwatch and RDS service instances and response using Access Key and Secret Key.
        /// </summary>
        /// <param name="sAWSAccessKey">Access Key to connect to the Amazon Web Services</param>
        /// <param name="sAWSSecretKey">Secret Key to connect to the Amazon Web Services.</param>
        public void SeviceReqAndRes(string sAWSAccessKey, string sAWSSecretKey)
        {
            try
            {
                cw = AWSClientFactory.CreateAmazonCloudWatchClient(sAWSAccessKey, sAWSSecretKey);
                rds = AWSClientFactory.CreateAmazonRDSClient(sAWSAccessKey, sAWSSecretKey);
                // Describe RDS instances
                DescribeDBInstancesRequest request = new DescribeDBInstancesRequest();
                // The stored response is reused later by ValidateInstanceName, so this call must
                // come before validation.
                dbInstanceResponse = rds.DescribeDBInstances(request);
            }

            catch (AmazonRDSException)
            {
                Console.WriteLine("<prtg>" + Environment.NewLine
                              + "<error>1</error>" + Environment.NewLine
                              + "<text>You are not signed for Amazon RDS and You can sign up at http://aws.amazon.com/rds. </text>" + Environment.NewLine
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
        /// Lists the instance ids from Amazon RDS
        /// </summary>
        /// <param name="sAWSAccessKey">Access Key to connect to the Amazon Web Services</param>
        /// <param name="sAWSSecretKey">Secret Key to connect to the Amazon Web Services.</param>
        public List<string> GetInstanceIDs(string sAWSAccessKey, string sAWSSecretKey)
        {
            SeviceReqAndRes(sAWSAccessKey, sAWSSecretKey);


            List<string> lsInstanceIDs = new List<string>();
            foreach (DBInstance dbInstance in dbInstanceResponse.DescribeDBInstancesResult.DBInstances)
            {
                // The "RDS@" prefix is what the entry point matches to route a later query back to
                // this class.
                lsInstanceIDs.Add("RDS@" + dbInstance.DBInstanceIdentifier);
            }

            return lsInstanceIDs;

        }

        /// <summary>
        /// Validates the given id is exist or not.
        /// </summary>
        /// <param name="sDBinstance">DB Instance id</param>
        /// <returns>true or false</returns>
        public bool ValidateInstanceName(string sDBinstance)
        {
            // Checks the response already stored by SeviceReqAndRes instead of querying again;
            // calling it first causes a NullReferenceException.
            for (int i = 0; i < dbInstanceResponse.DescribeDBInstancesResult.DBInstances.Count; i++)
            {
                // Exact, case-sensitive comparison against each DBInstanceIdentifier.
                if (sDBinstance.Equals(dbInstanceResponse.DescribeDBInstancesResult.DBInstances[i].DBInstanceIdentifier))
                    return true;

            }
            return false;
        }

        /// <summary>
        /// Displays the Instance metrics based on the given DB Instance id.
        /// </summary>
        /// <param name="sAWSAccessKey">Access Key to connect to the Amazon Web Services</param>
        /// <param name="sAWSSecretKey">Secret Key to connect to the Amazon Web Services.</param>
        /// <param name="sID">Instance id</param>
        /// <param name="frequency">Frequency</param>
        public void DisplayRDSMetricValue(string sAWSAccessKey, string sAWSSecretKey, string sID, int frequency)
        {
            SeviceReqAndRes(sAWSAccessKey, sAWSSecretKey);

            if (ValidateInstanceName(sID))
            {

                // Levels such as CPU, memory and latency use Average; IOPS and throughput are
                // per-second rates, so they use Average over the period as well.
                List<ACRequest> lACRequest = new List<ACRequest>()
                {
                    new ACRequest("CPUUtilization",eStatistics.Average),
                    new ACRequest("DatabaseConnections",eStatistics.Average),
                    new ACRequest("FreeableMemory",eStatistics.Average),
                    new ACRequest("FreeStorageSpace",eStatistics.Average),
                    new ACRequest("ReadIOPS",eStatistics.Average),
                    new ACRequest("WriteIOPS",eStatistics.Average),                                                            
                    new ACRequest("ReadLatency",eStatistics.Average),
                    new ACRequest("WriteLatency",eStatistics.Average),
                    new ACRequest("ReadThroughput",eStatistics.Average),
                    new ACRequest("WriteThroughput",eStatistics.Average),
                    new ACRequest("SwapUsage",eStatistics.Average)
                }; 

                // "DBInstanceIdentifier" is the CloudWatch dimension that selects one RDS
                // instance.
                GetServiceMetric.DisplayServiceMetricValue(lACRequest, sID, cw, "RDS",
                                                           "DBInstanceIdentifier", frequency);
            }
            else
            {
                Console.WriteLine("<prtg>" + Environment.NewLine
                                  + "<error>1</error>" + Environment.NewLine
                                  +
                                  "<text> There is no instance with the given name.</text>" + Environment.NewLine
                                  + "</prtg>");
                Environment.Exit(1);
            }
        }
    }
}
