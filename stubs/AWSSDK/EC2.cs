// Stand-in for the AWS SDK for .NET 1.x: EC2 (instances and EBS volumes); see QueryClient.cs.
using System;
using System.Collections.Generic;
using System.Linq;
using Amazon.EC2.Model;

namespace Amazon.EC2
{
    public interface AmazonEC2
    {
        DescribeInstancesResponse DescribeInstances(DescribeInstancesRequest request);
        DescribeVolumesResponse DescribeVolumes(DescribeVolumesRequest request);
    }

    public class AmazonEC2Exception : Exception
    {
        public AmazonEC2Exception(string message) : base(message) { }
    }

    public class AmazonEC2Client : QueryClient, AmazonEC2
    {
        public AmazonEC2Client(string accessKey, string secretKey)
            : base(accessKey, secretKey, "ec2", "2016-11-15", message => new AmazonEC2Exception(message)) { }

        /// <summary>
        /// The request is ignored, so its instance IDs and filters have no effect, unlike the SDK.
        /// Only the ID, the state and the monitoring state of each instance are filled.
        /// </summary>
        public DescribeInstancesResponse DescribeInstances(DescribeInstancesRequest request)
        {
            DescribeInstancesResult result = new DescribeInstancesResult();
            foreach (var reservation in Nodes(Call("DescribeInstances"), "reservationSet/item"))
                result.Reservation.Add(new Reservation
                {
                    RunningInstance = Nodes(reservation, "instancesSet/item").Select(i => new RunningInstance
                    {
                        InstanceId = Text(i, "instanceId"),
                        InstanceState = new InstanceState { Code = int.Parse(Text(i, "instanceState/code")), Name = Text(i, "instanceState/name") },
                        Monitoring = new Monitoring { MonitoringState = Text(i, "monitoring/state") }
                    }).ToList()
                });
            return new DescribeInstancesResponse { DescribeInstancesResult = result };
        }

        public DescribeVolumesResponse DescribeVolumes(DescribeVolumesRequest request)
        {
            DescribeVolumesResult result = new DescribeVolumesResult();
            // Only VolumeId is filled and the request is ignored, whereas the SDK sends its volume
            // IDs and fills every volume field.
            result.Volume.AddRange(Nodes(Call("DescribeVolumes"), "volumeSet/item").Select(v => new Volume { VolumeId = Text(v, "volumeId") }));
            return new DescribeVolumesResponse { DescribeVolumesResult = result };
        }
    }
}

namespace Amazon.EC2.Model
{
    public class DescribeInstancesRequest { }
    public class DescribeInstancesResponse { public DescribeInstancesResult DescribeInstancesResult { get; set; } }
    public class DescribeInstancesResult { public List<Reservation> Reservation { get; } = new List<Reservation>(); }
    public class Reservation { public List<RunningInstance> RunningInstance { get; set; } }
    public class RunningInstance
    {
        public string InstanceId { get; set; }
        public InstanceState InstanceState { get; set; }
        public Monitoring Monitoring { get; set; }
    }
    public class InstanceState { public int Code { get; set; } public string Name { get; set; } }
    public class Monitoring { public string MonitoringState { get; set; } }

    public class DescribeVolumesRequest { }
    public class DescribeVolumesResponse { public DescribeVolumesResult DescribeVolumesResult { get; set; } }
    public class DescribeVolumesResult { public List<Volume> Volume { get; } = new List<Volume>(); }
    public class Volume { public string VolumeId { get; set; } }
}
