/*
 * Runs as a command-line sensor: it reads an access key, a secret key, an optional resource id and
 * an optional frequency from switches, and writes PRTG-style XML to the console. With exactly two
 * arguments it asks seven per-service metric classes for their resource ids and prints each id,
 * split at its first '@' into service and name, as a metascan list. With three or four arguments
 * it splits the given id into service and name, then passes the keys, the name and the frequency
 * to that service's display method. Argument errors open a help message box and end the process.
 * An invalid frequency or an unknown service prints a PRTG error element and exits with code 1.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Reflection;
using System.Security.Cryptography;
using System.Windows.Forms;
using Amazon;
using AWS_Sensor;
using AWS_Sensor.NameSpaces;
using Amazon.CloudWatch;
using Amazon.EC2;
using Amazon.EC2.Model;
using Amazon.CloudWatch.Model;
using Amazon.RDS;
using Amazon.RDS.Model;
namespace AWS_Sensor
{
    class AWSSensor
    {
        #region main

        /// <summary>
        /// Application's Entry point.
        /// </summary>
        /// <param name="args">Command line arguments</param>
        public static void Main(string[] args)
        {
           
                ValidateArgumentsAndProcess(args);
           
        }
        #endregion
        #region other methods

        /// <summary>
        /// Validates the arguments and submit the control to actual business logic.
        /// </summary>
        /// <param name="args1">Command line arguments</param>
        public static void ValidateArgumentsAndProcess(string[] args1)
        {
            string switchtype = string.Empty;
            string sAWSAccessKey = string.Empty;
            string sAWSSecretKey = string.Empty;
            string sID = string.Empty;
            // Used when no -frequency= switch is given, and passed unchanged to the chosen
            // service's display method.
            int frequency = 60;
            //validates argument length.
            if (args1.Length < 2 || args1.Length > 4)
            {
                // No valid usage has fewer than two or more than four arguments. ShowHelp calls
                // Environment.Exit(1) itself.
                ShowHelp();
                Environment.Exit(1);    
            }

            foreach (string arg1 in args1)
            {
                // The switch is everything up to and including the last '=', so "-ak=ABC" gives
                // the switch "-ak=" and the value "ABC". An argument with no '=' gives an empty
                // switch and falls to the default case. A switch given twice keeps its last value.
                switchtype = arg1.Substring(0, arg1.LastIndexOf("=") + 1);

                try
                {
                    switch (switchtype)
                    {
                        case "-ak=":
                            {
                                sAWSAccessKey = arg1.Substring(arg1.LastIndexOf("=") + 1);
                                break;
                            }
                        case "-sk=":
                            {
                                sAWSSecretKey = arg1.Substring(arg1.LastIndexOf("=") + 1);
                                break;
                            }

                        case "-id=":
                            {
                                sID = arg1.Substring(arg1.LastIndexOf("=") + 1);
                                break;
                            }
                        case "-frequency=":
                            {
                                // A non-numeric value such as "-frequency=abc" raises
                                // FormatException, which is handled below.
                                frequency = Convert.ToInt32(arg1.Substring(arg1.LastIndexOf("=") + 1));
                                break;
                            }
                        // Any unrecognised switch shows help and ends the process. Matching is
                        // case-sensitive, so "-AK=" lands here too.
                        default:
                            {
                                ShowHelp();
                                Environment.Exit(1);
                                break;
                            }
                    }
                }
                catch (FormatException )
                {
                    // The bad frequency is reported as a PRTG error result with text instead of
                    // letting the exception escape, and the process exits with code 1.
                    Console.WriteLine("<prtg>" + Environment.NewLine
                          + "<error>1</error>" + Environment.NewLine
                          + "<text>Invalid frequency value it should be interger value.</text>" + Environment.NewLine
                          + "</prtg>");
                    Environment.Exit(1);


                }

            }
            // Argument count picks the mode. "-ak=A -sk=B" runs the discovery scan; "-ak=A -sk=B
            // -id=RDS@db1" shows the metrics of one resource with the default frequency of 60.
            if (args1.Length == 2)
            {
                //Validate null values in arguments.
                if (string.IsNullOrEmpty(sAWSAccessKey) || string.IsNullOrEmpty(sAWSSecretKey))
                {
                     ShowHelp();                   
                     return;
                }

                AmazonEC2Metrics AmazonEC2metrics = new AmazonEC2Metrics();
                // Each service object creates its own clients from the keys and returns its ids.
                // The lists are joined in the order EC2, RDS, ELB, EBS, SNS, SQS, ElastiCache,
                // which is also the order of the printed list.
                List<string> lsInstanceIDs = AmazonEC2metrics.GetInstanceIDs(sAWSAccessKey,sAWSSecretKey);

                // The RDS, EBS and SQS classes end the process with a PRTG error when their
                // service call fails. A failure there stops the scan before any metascan element
                // is printed.
                AmazonRDSMetrics AmazonRDSMetrics = new AmazonRDSMetrics();
                lsInstanceIDs.AddRange(AmazonRDSMetrics.GetInstanceIDs(sAWSAccessKey, sAWSSecretKey));

                AmazonELBMetrics AmazonELBMetrics = new AmazonELBMetrics();
                lsInstanceIDs.AddRange(AmazonELBMetrics.GetInstanceIDs(sAWSAccessKey, sAWSSecretKey));

                AmazonEBSMetrics AmazonEBSMetrics = new AmazonEBSMetrics();
                lsInstanceIDs.AddRange(AmazonEBSMetrics.GetInstanceIDs(sAWSAccessKey, sAWSSecretKey));

                AmazonSNSMetrics AmazonSNSMetrics = new AmazonSNSMetrics();
                lsInstanceIDs.AddRange(AmazonSNSMetrics.GetInstanceIDs(sAWSAccessKey, sAWSSecretKey));

                AmazonSQSMetrics AmazonSQSMetrics = new AmazonSQSMetrics();
                lsInstanceIDs.AddRange(AmazonSQSMetrics.GetInstanceIDs(sAWSAccessKey, sAWSSecretKey));

                AmazonElastiCacheMetrics AmazonElastiCachMetrics = new AmazonElastiCacheMetrics();
                lsInstanceIDs.AddRange(AmazonElastiCachMetrics.GetInstanceIDs(sAWSAccessKey, sAWSSecretKey));

                Console.WriteLine("<prtg>" + Environment.NewLine + "<metascan>");
                foreach (string instanceId in lsInstanceIDs)
                {
                    // For "RDS@db1" the id element holds the full "RDS@db1", service is "RDS" and
                    // name is "db1". The id keeps the prefix so it can be passed back as -id= in
                    // single-resource mode.
                    Console.WriteLine(string.Format("\t<instance><id>{0}</id><service>{1}</service><name>{2}</name></instance>",
                        instanceId, instanceId.Substring(0, instanceId.IndexOf('@'))
                        , instanceId.Substring(instanceId.IndexOf('@') + 1)));
                }

                Console.WriteLine("</metascan>" + Environment.NewLine + "</prtg>");

            }
            else
            {
                //Validate null values in arguments.
                if (string.IsNullOrEmpty(sAWSAccessKey) || string.IsNullOrEmpty(sAWSSecretKey) || string.IsNullOrEmpty(sID))
                {
                    ShowHelp();
                    return;
                }

                string sServiceName;
                string sInstanceID;

                // An id without '@' is treated as EC2, so "i-1234" means EC2 instance i-1234.
                // Otherwise the split is at the first '@', so "SQS@orders" gives service "SQS" and
                // name "orders".
                if (sID.IndexOf('@') == -1)
                {
                    sServiceName = "EC2";
                    sInstanceID = sID;
                }
                else
                {
                    sServiceName = sID.Substring(0, sID.IndexOf('@'));
                    sInstanceID = sID.Substring(sID.IndexOf('@') + 1);
                }
               
             // Service prefixes are case-sensitive, and "EC" selects ElastiCache, not EC2. Each
             // display method receives the bare name, with the prefix removed, plus the frequency.
             switch (sServiceName)
                {
                    case "EC2":
                        AmazonEC2Metrics AmazonEC2metrics;
                        AmazonEC2metrics = new AmazonEC2Metrics();
                        AmazonEC2metrics.DisplayEC2MetricValue(sAWSAccessKey, sAWSSecretKey, sInstanceID, frequency);
                        break;
                    case "RDS":
                        AmazonRDSMetrics AmazonRDSMetrics;
                        AmazonRDSMetrics = new AmazonRDSMetrics();
                        AmazonRDSMetrics.DisplayRDSMetricValue(sAWSAccessKey, sAWSSecretKey, sInstanceID, frequency);
                        break;
                    case "ELB":
                        AmazonELBMetrics AmazonELBMetrics;
                        AmazonELBMetrics = new AmazonELBMetrics();
                        AmazonELBMetrics.DisplayELBMetricValue(sAWSAccessKey, sAWSSecretKey, sInstanceID, frequency);
                        break;
                    case "EBS":
                        AmazonEBSMetrics AmazonEBSMetrics;
                        AmazonEBSMetrics = new AmazonEBSMetrics();
                        AmazonEBSMetrics.DisplayEBSMetricValue(sAWSAccessKey, sAWSSecretKey, sInstanceID, frequency);
                        break;
                    case "SNS":
                        AmazonSNSMetrics AmazonSNSMetrics;
                        AmazonSNSMetrics = new AmazonSNSMetrics();
                        AmazonSNSMetrics.DisplaySNSMetricValue(sAWSAccessKey, sAWSSecretKey, sInstanceID, frequency);
                        break;
                    case "SQS":
                        AmazonSQSMetrics AmazonSQSMetrics;
                        AmazonSQSMetrics = new AmazonSQSMetrics();
                        AmazonSQSMetrics.DisplaySQSMetricValue(sAWSAccessKey, sAWSSecretKey, sInstanceID, frequency);
                        break;
                    case "EC":
                        AmazonElastiCacheMetrics AmazonElastiCache;
                        AmazonElastiCache = new AmazonElastiCacheMetrics();
                        AmazonElastiCache.DisplayClusterMetricValue(sAWSAccessKey, sAWSSecretKey, sInstanceID, frequency);
                        break;
                    default:
                        // An unknown prefix such as "S3@x" gets a PRTG error and exit code 1.
                        Console.WriteLine("<prtg>" + Environment.NewLine
                             + "<error>1</error>" + Environment.NewLine
                             + "<text>There is no namespace with the given name.</text>" + Environment.NewLine
                             + "</prtg>");
                        Environment.Exit(1);
                        break;
                   
                    
                 }
            }
        }

        /// <summary>
        /// Show help with all the details in message box.
        /// </summary>
        public static void ShowHelp()
        {
            // Get file version.
            FileVersionInfo fileVersion = FileVersionInfo.GetVersionInfo(Assembly.GetExecutingAssembly().Location);
            // Both usage lines use the assembly's file description as the program name: keys only
            // for the scan, and keys plus id with an optional frequency for a single resource.
            string sHelpText = "Usage:" + Environment.NewLine + Environment.NewLine +
                               fileVersion.FileDescription +
                               " -ak=<Access Key>  -sk=<Secret Key>" + Environment.NewLine + Environment.NewLine
                               + "OR" + Environment.NewLine + Environment.NewLine
                               + fileVersion.FileDescription +
                               " -ak=<Access Key>  -sk=<Secret Key> -id=<Id> [-frequency=<Interval>]" + 
                               Environment.NewLine + Environment.NewLine +
                               "-ak=           \tAccess Key to connect to the Amazon Web Services"
                               + Environment.NewLine + Environment.NewLine +
                               "-sk=           \tSecret Key to connect to the Amazon Web Services."
                               + Environment.NewLine + Environment.NewLine +
                               "-id=\t         [Optional]To get the metric for the given id i.e. InstanceID, DBInstanceIdentifier,VolumeId,TopicName,QueueName,LoadBalancerName and ClusterID"
                               + Environment.NewLine + Environment.NewLine +
                               "-frequency=\t[Optional]Interval to get the metric values with in the given interval."
                               + Environment.NewLine + Environment.NewLine + Environment.NewLine +
                               Environment.NewLine +
                               "Returns:" + Environment.NewLine +
                               "Various channels of Instances running on Amazon Cloud environment."
                               ;
            sHelpText=sHelpText.Replace("\t", "      ");
            // The box title and the console line are built from the file description and the
            // product major, minor and build parts. For example, product version 1.2.3 gives
            // "<description> 1.2.3" followed by a fixed suffix.
            string sMessage = string.Format("{0} {1}.{2}.{3} - Lordalix", fileVersion.FileDescription,
                                            fileVersion.ProductMajorPart,
                                            fileVersion.ProductMinorPart, fileVersion.ProductBuildPart);
            // MessageBox.Show blocks until the box is closed, so the console line and the exit
            // come only after that. The exit code here is always 1, so no caller of ShowHelp
            // continues past it.
            MessageBox.Show(sHelpText, sMessage);
            Console.WriteLine(sMessage);
            Environment.Exit(1);
        }
        #endregion
    }
}
