using Amazon;
using Amazon.CloudWatch;
using Amazon.SimpleNotificationService;
using Amazon.SimpleNotificationService.Model;
using System;
using System.Collections.Generic;
namespace AWS_Sensor.NameSpaces
{
    /// <summary>
    /// Lists SNS topics for discovery and reports CloudWatch metrics for one topic by name.
    /// </summary>
    class AmazonSNSMetrics
    {
        AmazonCloudWatch cw;
        AmazonSimpleNotificationService sns;
        ListTopicsResponse snsResponse;

        /// <summary>
        /// Gets cloudwatch and SNS service instances and response using Access Key and Secret Key.
        /// </summary>
        /// <param name="sAWSAccessKey">Access Key to connect to the Amazon Web Services</param>
        /// <param name="sAWSSecretKey">Secret Key to connect to the Amazon Web Services.</param>
        public void SeviceReqAndRes(string sAWSAccessKey, string sAWSSecretKey)
        {
            try
            {
                cw = AWSClientFactory.CreateAmazonCloudWatchClient(sAWSAccessKey, sAWSSecretKey);
                sns = AWSClientFactory.CreateAmazonSNSClient(sAWSAccessKey, sAWSSecretKey);
                // The stored response is reused by ValidateTopicName, so this must run before validation.
                snsResponse = sns.ListTopics(new ListTopicsRequest());
            }
            catch (AmazonSimpleNotificationServiceException)
            {
                Console.WriteLine("<prtg>" + Environment.NewLine
                                  + "<error>1</error>" + Environment.NewLine
                                  + "<text>You are not signed for Amazon SNS and You can sign up at http://aws.amazon.com/sns. </text>" + Environment.NewLine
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
        /// Lists the topic names from Amazon SNS
        /// </summary>
        /// <param name="sAWSAccessKey">Access Key to connect to the Amazon Web Services</param>
        /// <param name="sAWSSecretKey">Secret Key to connect to the Amazon Web Services.</param>
        public List<string> GetInstanceIDs(string sAWSAccessKey, string sAWSSecretKey)
        {
            SeviceReqAndRes(sAWSAccessKey, sAWSSecretKey);

            List<string> lsInstanceIDs = new List<string>();
            foreach (Topic topic in snsResponse.ListTopicsResult.Topics)
            {
                // The "SNS@" prefix routes a later -id= query back to this class.
                lsInstanceIDs.Add("SNS@" + topic.TopicArn.Substring(topic.TopicArn.LastIndexOf(":") + 1));
            }
            return lsInstanceIDs;
        }

        /// <summary>
        /// Validates the given topic name is exist or not.
        /// </summary>
        /// <returns>true or false</returns>
        public bool ValidateTopicName(string sID)
        {
            foreach (Topic topic in snsResponse.ListTopicsResult.Topics)
            {
                // Exact, case-sensitive match.
                if (sID.Equals(topic.TopicArn.Substring(topic.TopicArn.LastIndexOf(":") + 1)))
                    return true;
            }
            return false;
        }

        /// <summary>
        /// Displays the SNS metrics for the given topic name.
        /// </summary>
        /// <param name="sAWSAccessKey">Access Key to connect to the Amazon Web Services</param>
        /// <param name="sAWSSecretKey">Secret Key to connect to the Amazon Web Services.</param>
        /// <param name="sID">topic name</param>
        /// <param name="frequency">Frequency</param>
        public void DisplaySNSMetricValue(string sAWSAccessKey, string sAWSSecretKey, string sID, int frequency)
        {
            SeviceReqAndRes(sAWSAccessKey, sAWSSecretKey);
            if (ValidateTopicName(sID))
            {
                // Counters of events in the period use Sum; levels use Average.
                List<ACRequest> lACRequest = new List<ACRequest>()
                {
                    new ACRequest("NumberOfMessagesPublished",eStatistics.Sum),
                    new ACRequest("NumberOfNotificationsDelivered",eStatistics.Sum),
                    new ACRequest("NumberOfNotificationsFailed",eStatistics.Sum),
                    new ACRequest("PublishSize",eStatistics.Average)
                };
                // "TopicName" is the CloudWatch dimension that selects one topic.
                GetServiceMetric.DisplayServiceMetricValue(lACRequest, sID, cw, "SNS",
                                                           "TopicName", frequency);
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
