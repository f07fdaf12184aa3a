/*
 * Lists EC2 instance IDs and reports CloudWatch metrics for one instance as an XML block on the
 * console. Each public method first calls SeviceReqAndRes, which builds the CloudWatch and EC2
 * clients from the given keys and stores a DescribeInstances response in a field. The lookup
 * helpers then scan that stored response, so they must run only after it. DisplayEC2MetricValue
 * first confirms the ID exists, then checks that the instance runs with monitoring enabled, and
 * only then hands seven metric requests and the CloudWatch client to GetServiceMetric; failures
 * write an error block and end the process.
 */
using System;
using System.Collections.Generic;
using Amazon;
using Amazon.CloudWatch;
using Amazon.CloudWatch.Model;
using Amazon.EC2;
using Amazon.EC2.Model;

namespace AWS_Sensor.NameSpaces
{
    class AmazonEC2Metrics
    {

        //#Variable initializeation
        #region Variable initializeation
        private AmazonCloudWatch cw;
        /// <summary>
        /// These clients and ec2Response are overwritten by every SeviceReqAndRes call; the helpers
        /// read ec2Response and the metric call uses cw.
        /// </summary>
        private AmazonEC2 ec2;
        
        private DescribeInstancesResponse ec2Response;
        
        private string sXmlOutput = string.Empty;
        
        #endregion

        //#Get the Instancename
        #region Get the Instancename
        public List<String> GetInstanceIDs(string sAWSAccessKey, string sAWSSecretKey)
        {
            // Fetching here lists the account's instances as they are at call time; with no
            // reservations the returned list is empty.
            SeviceReqAndRes(sAWSAccessKey, sAWSSecretKey);
            List<string> asInstances = new List<string>();
            // Every instance of each reservation is listed, also those launched together.
            foreach (Reservation rsv in ec2Response.DescribeInstancesResult.Reservation)
            {
                // Each ID gets the "EC2@" prefix, so an instance with ID i-1234 is listed as
                // "EC2@i-1234".
                foreach (RunningInstance instance in rsv.RunningInstance)
                    asInstances.Add("EC2@" + instance.InstanceId);
            }
            return asInstances;
        }
        #endregion

        //#Call the methods
        #region Call the methods
        public void DisplayEC2MetricValue(string sAWSAccessKey, string sAWSSecretKey, string sID, int frequency)
        {
            SeviceReqAndRes(sAWSAccessKey, sAWSSecretKey);
            // Existence is checked before CheckState because CheckState throws when no instance
            // matches.
            if (ValidateInstanceName(sID))
            {
                string result = CheckState(sID);
                // An empty result means running with monitoring enabled; any other text is the
                // reason, written as the error text with exit code 1.
                if (!string.IsNullOrEmpty(result))
                {
                    Console.WriteLine("<prtg>" + Environment.NewLine + "<error>1</error>" + Environment.NewLine + "<text>" + result + "</text>" + Environment.NewLine + "</prtg>");
                    Environment.Exit(1);
                }
                // CPU utilization is averaged while the network and disk counters are summed, each
                // request pairing a metric name with its statistic.
                List<ACRequest> request = new List<ACRequest> { 
                                                            new ACRequest("CPUUtilization", eStatistics.Average),
                                                            new ACRequest("NetworkIn", eStatistics.Sum),
                                                            new ACRequest("NetworkOut", eStatistics.Sum),
                                                            new ACRequest("DiskReadOps", eStatistics.Sum),
                                                            new ACRequest("DiskWriteOps", eStatistics.Sum),
                                                            new ACRequest("DiskReadBytes", eStatistics.Sum),
                                                            new ACRequest("DiskWriteBytes", eStatistics.Sum)
                                                    };
                // The frequency argument is passed through unchanged along with the cached
                // CloudWatch client.
                GetServiceMetric.DisplayServiceMetricValue(request, sID, cw, "EC2", "InstanceId", frequency); 
              
            }
            else
            {
                Console.WriteLine("<prtg>" + Environment.NewLine + "<error>1</error>" + Environment.NewLine + "<text> There is no instance with the given name.</text>" + Environment.NewLine + "</prtg>");
                Environment.Exit(1);
            }
        }
		#endregion

        //#Method Service Request and Response
        #region Method Service Request and Response
        private void SeviceReqAndRes(string sAWSAccessKey, string sAWSSecretKey) 
        {
            try
            {
                //Checks if user re subscribed to cloudwatch and ec2
                cw = AWSClientFactory.CreateAmazonCloudWatchClient(sAWSAccessKey, sAWSSecretKey);
                ec2 = AWSClientFactory.CreateAmazonEC2Client(sAWSAccessKey, sAWSSecretKey);
                // An empty request asks for all instances visible to these keys, which both lookup
                // helpers later scan.
                ec2Response = ec2.DescribeInstances(new DescribeInstancesRequest());
            }
            catch (AmazonEC2Exception)
            {
                // Known service errors print an error block and exit with code 1.
                Console.WriteLine("<prtg>" + Environment.NewLine + "<error>1</error>" + Environment.NewLine + "<text>You are not signed for Amazon EC2 and You can sign up at http://aws.amazon.com/ec2. </text>" + Environment.NewLine + "</prtg>");
                Environment.Exit(1);
            }
            catch (AmazonCloudWatchException)
            {
                Console.WriteLine("<prtg>" + Environment.NewLine + "<error>1</error>" + Environment.NewLine + "<text>You are not signed for Amazon cloudwatch and You can sign up at http://aws.amazon.com/cloudwatch. </text>" + Environment.NewLine + "</prtg>");
                Environment.Exit(1);
            }
            catch (Exception ex)
            {
                // Any other failure, such as a network error, prints its message and exits with
                // code 2 rather than 1.
                Console.WriteLine("<prtg>" + Environment.NewLine + "<error>1</error>" + Environment.NewLine + "<text>" +ex.Message +"</text>" + Environment.NewLine + "</prtg>");
                Environment.Exit(2);
            }

        }
        #endregion

        //#Validate InstanceName
        #region Validate InstanceName
         private bool ValidateInstanceName(string sInstanceID)
        {
            // Matches every instance of each reservation, the same rule GetInstanceIDs uses.
            for (int i = 0; i < ec2Response.DescribeInstancesResult.Reservation.Count; i++)
            {
                // The nested loops walk every instance in every reservation, returning at the
                // first ID that matches exactly, case included.
                for (int j = 0; j < ec2Response.DescribeInstancesResult.Reservation[i].RunningInstance.Count; j++)
                {
                    if (sInstanceID.Equals(ec2Response.DescribeInstancesResult.Reservation[i].RunningInstance[j].InstanceId))
                    {
                        return true;
                    }
                }
            }
            return false;
        }
		#endregion
        
        //#Check the state
        #region Check the state 
        private string CheckState(string sInstanceID)
        {
            for (int i = 0; i < ec2Response.DescribeInstancesResult.Reservation.Count; i++)
            for (int j = 0; j < ec2Response.DescribeInstancesResult.Reservation[i].RunningInstance.Count; j++)
            {
                if (sInstanceID.Equals(ec2Response.DescribeInstancesResult.Reservation[i].RunningInstance[j].InstanceId))
                {
                    // Only the low byte of the state code is compared, so higher bits are ignored:
                    // 272 % 256 is 16 and passes like 16 itself, while 80 fails and returns the
                    // not-running text with code and name.
                    if (ec2Response.DescribeInstancesResult.Reservation[i].RunningInstance[j].InstanceState.Code % 256 == 16)
                    {
                        // Monitoring must read exactly "enabled"; any other state string is placed
                        // in the returned message.
                        if (ec2Response.DescribeInstancesResult.Reservation[i].RunningInstance[j].Monitoring.MonitoringState == "enabled")
                        {
                            return string.Empty;
                        }
                        else
                        {
                            return "Monitoring is not enabled. Monitoringstate is " + ec2Response.DescribeInstancesResult.Reservation[i].RunningInstance[j].Monitoring.MonitoringState;
                        }
                    }
                    else
                    {
                        return "Instance is not running. Instancestate is " + ec2Response.DescribeInstancesResult.Reservation[i].RunningInstance[j].InstanceState.Code + ": " + ec2Response.DescribeInstancesResult.Reservation[i].RunningInstance[j].InstanceState.Name;
                    }
                }
            }
            // Reached only when no instance matches; DisplayEC2MetricValue avoids this by
            // validating the ID first.
            throw new Exception("Instanz nicht gefunden");
        }
        #endregion
    }
}
