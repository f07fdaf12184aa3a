using Amazon;
using Amazon.EC2;
using Amazon.EC2.Model;
using Amazon.CloudWatch;
using Amazon.CloudWatch.Model;
using System;
using System.Collections.Generic;
namespace AWS_Sensor.NameSpaces
{
    /// <summary>
    /// Lists EBS volumes through the EC2 client and reports CloudWatch metrics for one volume.
    /// </summary>
    class AmazonEBSMetrics
    {
        string sXmlOutput = string.Empty;

        AmazonCloudWatch cw;
        AmazonEC2 ec2;
        DescribeVolumesResponse ebsResponse;

        /// <summary>
        /// Gets cloudwatch and EBS service instances and response using Access Key and Secret Key.
        /// </summary>
        /// <param name="sAWSAccessKey">Access Key to connect to the Amazon Web Services</param>
        /// <param name="sAWSSecretKey">Secret Key to connect to the Amazon Web Services.</param>
        public void SeviceReqAndRes(string sAWSAccessKey, string sAWSSecretKey)
        {
            try
            {
                cw = AWSClientFactory.CreateAmazonCloudWatchClient(sAWSAccessKey, sAWSSecretKey);
                // EBS volumes are described through the EC2 API, so EC2 errors are the ones caught
                // below.
                ec2 = AWSClientFactory.CreateAmazonEC2Client(sAWSAccessKey, sAWSSecretKey);

                // Describe EBS volumes
                DescribeVolumesRequest InstanceRequest = new DescribeVolumesRequest();
                // The stored response is reused by ValidateVolumeID, so this must run before
                // validation.
                ebsResponse = ec2.DescribeVolumes(InstanceRequest);
            }

            catch (AmazonEC2Exception)
            {
                Console.WriteLine("<prtg>" + Environment.NewLine
                          + "<error>1</error>" + Environment.NewLine
                          + "<text>You are not signed for Amazon EC2 and You can sign up at http://aws.amazon.com/ec2. </text>" + Environment.NewLine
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
        /// Lists the volume ids from Amazon EBS
        /// </summary>
        /// <param name="sAWSAccessKey">Access Key to connect to the Amazon Web Services</param>
        /// <param name="sAWSSecretKey">Secret Key to connect to the Amazon Web Services.</param>
        public List<string> GetInstanceIDs(string sAWSAccessKey, string sAWSSecretKey)
        {
            SeviceReqAndRes(sAWSAccessKey, sAWSSecretKey);

            List<string> lsInstanceIDs = new List<string>();
            foreach (Volume volume in ebsResponse.DescribeVolumesResult.Volume)
            {
                // The "EBS@" prefix routes a later -id= query back to this class.
                lsInstanceIDs.Add("EBS@" + volume.VolumeId);
            }
            return lsInstanceIDs;

        }

        
        /// <summary>
        /// Displays EBS metric value for the given Volume id.
        /// </summary>
        /// <param name="sAWSAccessKey">Access Key to connect to the Amazon Web Services</param>
        /// <param name="sAWSSecretKey">Secret Key to connect to the Amazon Web Services.</param>
        /// <param name="sID">VolumeID</param>
        /// <param name="frequency">Frequency</param>
        public void DisplayEBSMetricValue(string sAWSAccessKey, string sAWSSecretKey, string sID, int frequency)
        {
            SeviceReqAndRes(sAWSAccessKey, sAWSSecretKey);
            // Validation only reads the response set just above, so no second call to AWS is made.
            if (ValidateVolumeID(sID))
            {
                // Idle and total read and write times, bytes and ops are counted per period with
                // Sum; queue length is a level, so Average.
                List<ACRequest> lACRequest = new List<ACRequest>()
                {
                    new ACRequest("VolumeIdleTime",eStatistics.Sum),
                    new ACRequest("VolumeQueueLength",eStatistics.Average),
                    new ACRequest("VolumeReadBytes",eStatistics.Sum),
                    new ACRequest("VolumeWriteBytes",eStatistics.Sum),
                    new ACRequest("VolumeReadOps",eStatistics.Sum),
                    new ACRequest("VolumeWriteOps",eStatistics.Sum),
                    new ACRequest("VolumeTotalReadTime",eStatistics.Sum),
                    new ACRequest("VolumeTotalWriteTime",eStatistics.Sum)
                };
                // "VolumeId" is the CloudWatch dimension that selects one EBS volume.
                GetServiceMetric.DisplayServiceMetricValue(lACRequest, sID, cw, "EBS",
                                                          "VolumeId", frequency);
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

        /// <summary>
        /// Validates the given volume id is exist or not.
        /// </summary>
        /// <param name="sVolumeID">Volume id</param>
        /// <returns>true or false</returns>
        public bool ValidateVolumeID(string sVolumeID)
        {
            for (int i = 0; i < ebsResponse.DescribeVolumesResult.Volume.Count; i++)
            {
                // Exact, case-sensitive match; a volume that is missing yields the "no instance"
                // error instead of an empty metric result.
                if (sVolumeID.Equals(ebsResponse.DescribeVolumesResult.Volume[i].VolumeId))
                    return true;

            }
            return false;
        }
       

    }
}
