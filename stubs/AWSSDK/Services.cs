// Stand-in for the AWS SDK for .NET 1.x: the listing calls of RDS, SQS, SNS, ELB and ElastiCache;
// see QueryClient.cs.
using System;
using System.Collections.Generic;
using System.Linq;

namespace Amazon.RDS
{
    using Amazon.RDS.Model;

    public interface AmazonRDS
    {
        DescribeDBInstancesResponse DescribeDBInstances(DescribeDBInstancesRequest request);
    }

    public class AmazonRDSException : Exception
    {
        public AmazonRDSException(string message) : base(message) { }
    }

    public class AmazonRDSClient : QueryClient, AmazonRDS
    {
        public AmazonRDSClient(string accessKey, string secretKey)
            : base(accessKey, secretKey, "rds", "2014-10-31", message => new AmazonRDSException(message)) { }

        /// <summary>
        /// The request is ignored, so an instance identifier or marker has no effect, and only
        /// DBInstanceIdentifier is filled. The SDK sends both and fills every field.
        /// </summary>
        public DescribeDBInstancesResponse DescribeDBInstances(DescribeDBInstancesRequest request)
        {
            DescribeDBInstancesResult result = new DescribeDBInstancesResult();
            result.DBInstances.AddRange(Nodes(Call("DescribeDBInstances"), "DescribeDBInstancesResult/DBInstances/DBInstance")
                .Select(d => new DBInstance { DBInstanceIdentifier = Text(d, "DBInstanceIdentifier") }));
            return new DescribeDBInstancesResponse { DescribeDBInstancesResult = result };
        }
    }
}

namespace Amazon.RDS.Model
{
    public class DescribeDBInstancesRequest { }
    public class DescribeDBInstancesResponse { public DescribeDBInstancesResult DescribeDBInstancesResult { get; set; } }
    public class DescribeDBInstancesResult { public List<DBInstance> DBInstances { get; } = new List<DBInstance>(); }
    public class DBInstance { public string DBInstanceIdentifier { get; set; } }
}

namespace Amazon.SQS
{
    using Amazon.SQS.Model;

    public interface AmazonSQS
    {
        ListQueuesResponse ListQueues(ListQueuesRequest request);
    }

    public class AmazonSQSException : Exception
    {
        public AmazonSQSException(string message) : base(message) { }
    }

    public class AmazonSQSClient : QueryClient, AmazonSQS
    {
        public AmazonSQSClient(string accessKey, string secretKey)
            : base(accessKey, secretKey, "sqs", "2012-11-05", message => new AmazonSQSException(message)) { }

        /// <summary>
        /// The request's QueueNamePrefix is ignored here, so every queue URL is listed, unlike the
        /// SDK.
        /// </summary>
        public ListQueuesResponse ListQueues(ListQueuesRequest request)
        {
            ListQueuesResult result = new ListQueuesResult();
            result.QueueUrl.AddRange(Nodes(Call("ListQueues"), "ListQueuesResult/QueueUrl").Select(q => q.InnerText));
            return new ListQueuesResponse { ListQueuesResult = result };
        }
    }
}

namespace Amazon.SQS.Model
{
    public class ListQueuesRequest { }
    public class ListQueuesResponse { public ListQueuesResult ListQueuesResult { get; set; } }
    public class ListQueuesResult { public List<string> QueueUrl { get; } = new List<string>(); }
}

namespace Amazon.SimpleNotificationService
{
    using Amazon.SimpleNotificationService.Model;

    public interface AmazonSimpleNotificationService
    {
        ListTopicsResponse ListTopics(ListTopicsRequest request);
    }

    public class AmazonSimpleNotificationServiceException : Exception
    {
        public AmazonSimpleNotificationServiceException(string message) : base(message) { }
    }

    public class AmazonSimpleNotificationServiceClient : QueryClient, AmazonSimpleNotificationService
    {
        public AmazonSimpleNotificationServiceClient(string accessKey, string secretKey)
            : base(accessKey, secretKey, "sns", "2010-03-31", message => new AmazonSimpleNotificationServiceException(message)) { }

        /// <summary>
        /// The request's NextToken is ignored and no token is returned, so only the first page of
        /// topics is read, unlike the SDK.
        /// </summary>
        public ListTopicsResponse ListTopics(ListTopicsRequest request)
        {
            ListTopicsResult result = new ListTopicsResult();
            result.Topics.AddRange(Nodes(Call("ListTopics"), "ListTopicsResult/Topics/member")
                .Select(t => new Topic { TopicArn = Text(t, "TopicArn") }));
            return new ListTopicsResponse { ListTopicsResult = result };
        }
    }
}

namespace Amazon.SimpleNotificationService.Model
{
    public class ListTopicsRequest { }
    public class ListTopicsResponse { public ListTopicsResult ListTopicsResult { get; set; } }
    public class ListTopicsResult { public List<Topic> Topics { get; } = new List<Topic>(); }
    public class Topic { public string TopicArn { get; set; } }
}

namespace Amazon.ElasticLoadBalancing
{
    using Amazon.ElasticLoadBalancing.Model;

    public interface AmazonElasticLoadBalancing
    {
        DescribeLoadBalancersResponse DescribeLoadBalancers(DescribeLoadBalancersRequest request);
    }

    public class AmazonElasticLoadBalancingException : Exception
    {
        public AmazonElasticLoadBalancingException(string message) : base(message) { }
    }

    public class AmazonElasticLoadBalancingClient : QueryClient, AmazonElasticLoadBalancing
    {
        public AmazonElasticLoadBalancingClient(string accessKey, string secretKey)
            : base(accessKey, secretKey, "elasticloadbalancing", "2012-06-01", message => new AmazonElasticLoadBalancingException(message)) { }

        /// <summary>
        /// The request's load balancer names are ignored and only LoadBalancerName is filled,
        /// unlike the SDK.
        /// </summary>
        public DescribeLoadBalancersResponse DescribeLoadBalancers(DescribeLoadBalancersRequest request)
        {
            DescribeLoadBalancersResult result = new DescribeLoadBalancersResult();
            result.LoadBalancerDescriptions.AddRange(Nodes(Call("DescribeLoadBalancers"), "DescribeLoadBalancersResult/LoadBalancerDescriptions/member")
                .Select(l => new LoadBalancerDescription { LoadBalancerName = Text(l, "LoadBalancerName") }));
            return new DescribeLoadBalancersResponse { DescribeLoadBalancersResult = result };
        }
    }
}

namespace Amazon.ElasticLoadBalancing.Model
{
    public class DescribeLoadBalancersRequest { }
    public class DescribeLoadBalancersResponse { public DescribeLoadBalancersResult DescribeLoadBalancersResult { get; set; } }
    public class DescribeLoadBalancersResult { public List<LoadBalancerDescription> LoadBalancerDescriptions { get; } = new List<LoadBalancerDescription>(); }
    public class LoadBalancerDescription { public string LoadBalancerName { get; set; } }
}

namespace Amazon.ElastiCache
{
    using Amazon.ElastiCache.Model;

    public interface AmazonElastiCache
    {
        DescribeCacheClustersResponse DescribeCacheClusters(DescribeCacheClustersRequest request);
    }

    public class AmazonElastiCacheException : Exception
    {
        public AmazonElastiCacheException(string message) : base(message) { }
    }

    public class AmazonElastiCacheClient : QueryClient, AmazonElastiCache
    {
        public AmazonElastiCacheClient(string accessKey, string secretKey)
            : base(accessKey, secretKey, "elasticache", "2015-02-02", message => new AmazonElastiCacheException(message)) { }

        /// <summary>
        /// The request's cluster ID and marker are ignored and only CacheClusterId is filled,
        /// unlike the SDK.
        /// </summary>
        public DescribeCacheClustersResponse DescribeCacheClusters(DescribeCacheClustersRequest request)
        {
            DescribeCacheClustersResult result = new DescribeCacheClustersResult();
            result.CacheClusters.AddRange(Nodes(Call("DescribeCacheClusters"), "DescribeCacheClustersResult/CacheClusters/CacheCluster")
                .Select(c => new CacheCluster { CacheClusterId = Text(c, "CacheClusterId") }));
            return new DescribeCacheClustersResponse { DescribeCacheClustersResult = result };
        }
    }
}

namespace Amazon.ElastiCache.Model
{
    public class DescribeCacheClustersRequest { }
    public class DescribeCacheClustersResponse { public DescribeCacheClustersResult DescribeCacheClustersResult { get; set; } }
    public class DescribeCacheClustersResult { public List<CacheCluster> CacheClusters { get; } = new List<CacheCluster>(); }
    public class CacheCluster { public string CacheClusterId { get; set; } }
}
