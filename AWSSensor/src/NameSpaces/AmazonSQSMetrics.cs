using Amazon;
using Amazon.EC2;
using Amazon.EC2.Model;
using Amazon.CloudWatch;
using Amazon.CloudWatch.Model;
using System;
using System.Collections.Generic;
using System.Collections;
using Amazon.SQS;
using Amazon.SQS.Model;
namespace AWS_Sensor.NameSpaces
{
    /// <summary>
    /// Lists SQS queues for discovery and reports CloudWatch metrics for one queue by name.
    /// </summary>
    class AmazonSQSMetrics
    {
        string sXmlOutput = string.Empty;
        /// <summary>
        /// These fields are set only by SeviceReqAndRes; the other methods assume it ran first.
        /// </summary>
        AmazonSQS sqs;
        AmazonCloudWatch cw;
        ListQueuesResponse sqsResponse;

        /// <summary>
        /// Gets cloudwatch and SQS service instances and response using Access Key and Secret Key.
        /// </summary>
        /// <param name="sAWSAccessKey">Access Key to connect to the Amazon Web Services</param>
        /// <param name="sAWSSecretKey">Secret Key to connect to the Amazon Web Services.</param>
        public void SeviceReqAndRes(string sAWSAccessKey, string sAWSSecretKey)
        {
            try
            {
                cw = AWSClientFactory.CreateAmazonCloudWatchClient(sAWSAccessKey, sAWSSecretKey);
                sqs = AWSClientFactory.CreateAmazonSQSClient(sAWSAccessKey, sAWSSecretKey);
                // List SQS queues
                ListQueuesRequest request = new ListQueuesRequest();
                // Only the first ListQueues response is read, so the queue list is whatever that
                // single call returns.
                sqsResponse = sqs.ListQueues(request);
            }

            catch (AmazonSQSException)
            {
                Console.WriteLine("<prtg>" + Environment.NewLine
                                  + "<error>1</error>" + Environment.NewLine
                                  +
                                  "<text>You are not signed for Amazon SQS and You can sign up at http://aws.amazon.com/sqs. </text>"
                                  + Environment.NewLine
                                  + "</prtg>");
                Environment.Exit(1);
            }
            catch (AmazonCloudWatchException)
            {
                Console.WriteLine("<prtg>" + Environment.NewLine
                                  + "<error>1</error>" + Environment.NewLine
                                  +
                                  "<text>You are not signed for Amazon cloudwatch and You can sign up at http://aws.amazon.com/cloudwatch. </text>"
                                  + Environment.NewLine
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
        /// Lists the instance ids from Amazon SQS
        /// </summary>
        /// <param name="sAWSAccessKey">Access Key to connect to the Amazon Web Services</param>
        /// <param name="sAWSSecretKey">Secret Key to connect to the Amazon Web Services.</param>
        public List<string> GetInstanceIDs(string sAWSAccessKey, string sAWSSecretKey)
        {
            SeviceReqAndRes(sAWSAccessKey, sAWSSecretKey);

            List<string> lsInstanceIDs = new List<string>();
            foreach (string sQueueUrl in sqsResponse.ListQueuesResult.QueueUrl)
            {
                // A queue URL ends with the queue name, so the text after the last '/' is taken.
                lsInstanceIDs.Add("SQS@" + sQueueUrl.Substring(sQueueUrl.LastIndexOf("/") + 1));
            }
            return lsInstanceIDs;

        }

        /// <summary>
        /// Validates the given queue name is exist or not.
        /// </summary>
        /// <param name="sQueueName">Queue name</param>
        /// <returns>true or false</returns>
        public bool ValidateQueueName(string sQueueName)
        {
            // Queries the queues again rather than using the stored response, so it depends on sqs
            // being created by SeviceReqAndRes.
            ListQueuesResponse sqsResponse = sqs.ListQueues(new ListQueuesRequest());
            for (int i = 0; i < sqsResponse.ListQueuesResult.QueueUrl.Count; i++)
            {
                string sQueueNames = sqsResponse.ListQueuesResult.QueueUrl[i].Substring(
                    sqsResponse.ListQueuesResult.QueueUrl[i].LastIndexOf("/") + 1);
                // Exact, case-sensitive match on the name part of each URL.
                if (sQueueNames.Equals(sQueueName))
                    return true;
            }

            return false;
        }
        /// <summary>
        /// Displays the SQS metric based on the given SQS queue name.
        /// </summary>
        /// <param name="sAWSAccessKey">Access Key to connect to the Amazon Web Services</param>
        /// <param name="sAWSSecretKey">Secret Key to connect to the Amazon Web Services.</param>
        /// <param name="sID">ID</param>
        /// <param name="frequency">Frequency</param>
        public void DisplaySQSMetricValue(string sAWSAccessKey, string sAWSSecretKey, string sID, int frequency)
        {
            SeviceReqAndRes(sAWSAccessKey, sAWSSecretKey);
            if (ValidateQueueName(sID))
            {
                // Gauges of current queue depth use Average; counters of events in the period use
                // Sum.
                List<ACRequest> lACRequest = new List<ACRequest>()
                {
                    new ACRequest("ApproximateNumberOfMessagesDelayed",eStatistics.Average),
                    new ACRequest("ApproximateNumberOfMessagesNotVisible",eStatistics.Average),
                    new ACRequest("ApproximateNumberOfMessagesVisible",eStatistics.Average),
                    new ACRequest("NumberOfEmptyReceives",eStatistics.Sum),
                    new ACRequest("NumberOfMessagesDeleted",eStatistics.Sum),
                    new ACRequest("NumberOfMessagesReceived",eStatistics.Sum),
                    new ACRequest("NumberOfMessagesSent",eStatistics.Sum),
                    new ACRequest("SentMessageSize",eStatistics.Sum)               
                };

                // "QueueName" is the CloudWatch dimension for SQS, and its value is the bare queue
                // name without the "SQS@" prefix.
                GetServiceMetric.DisplayServiceMetricValue(lACRequest, sID, cw, "SQS",
                                                           "QueueName", frequency);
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
