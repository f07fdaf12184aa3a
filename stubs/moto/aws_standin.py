"""The AWS stand-in for AWSSensor: moto's server on 127.0.0.1, with a small account in it.

Usage: python3 stubs/moto/aws_standin.py [PORT]
Starts moto (its server needs Debian's python3-flask-cors) on 127.0.0.1:PORT (default 5000),
fills the account and a minute of metric data, makes an IAM user's access key, turns on moto's
checks of keys and signatures, prints "ready -ak=<key> -sk=<secret>" and serves until it is stopped.
Point the sensor at it with AWS_ENDPOINT_URL=http://127.0.0.1:PORT and those keys.
"""
import json
import sys
import time
from datetime import datetime, timedelta, timezone

sys.path.append("/usr/lib/python3/dist-packages")  # flask_cors from python3-flask-cors
import boto3
import requests
from moto.server import ThreadedMotoServer


def fill(endpoint):
    def client(service):
        return boto3.client(service, endpoint_url=endpoint, region_name="us-east-1",
                            aws_access_key_id="AKIDSTANDIN", aws_secret_access_key="standin")

    ec2 = client("ec2")
    run = lambda monitored: ec2.run_instances(ImageId="ami-12c6146b", MinCount=1, MaxCount=1,
                                              Monitoring={"Enabled": monitored})["Instances"][0]["InstanceId"]
    web, app, stopped, unmonitored = run(True), run(True), run(True), run(False)
    ec2.stop_instances(InstanceIds=[stopped])
    ec2.run_instances(ImageId="ami-12c6146b", MinCount=2, MaxCount=2, Monitoring={"Enabled": True})  # one reservation
    volume = ec2.create_volume(AvailabilityZone="us-east-1a", Size=8)["VolumeId"]
    client("rds").create_db_instance(DBInstanceIdentifier="orders-db", DBInstanceClass="db.t3.micro", Engine="mysql",
                                     MasterUsername="admin", MasterUserPassword="standin123", AllocatedStorage=20)
    client("sqs").create_queue(QueueName="jobs")
    client("sns").create_topic(Name="alerts")
    client("elb").create_load_balancer(LoadBalancerName="web-lb", AvailabilityZones=["us-east-1a"],
                                       Listeners=[{"Protocol": "HTTP", "LoadBalancerPort": 80, "InstancePort": 80}])
    client("elasticache").create_cache_cluster(CacheClusterId="sessions", Engine="redis",
                                               CacheNodeType="cache.t3.micro", NumCacheNodes=1)
    iam = client("iam")
    iam.create_user(UserName="monitor")
    iam.put_user_policy(UserName="monitor", PolicyName="all", PolicyDocument=json.dumps(
        {"Version": "2012-10-17", "Statement": [{"Effect": "Allow", "Action": "*", "Resource": "*"}]}))
    key = iam.create_access_key(UserName="monitor")["AccessKey"]
    requests.post(endpoint + "/moto-api/reset-auth", data=b"0")
    return key["AccessKeyId"], key["SecretAccessKey"], metric_data(web, volume)


def metric_data(web, volume):
    return [("EC2", "InstanceId", web, [("CPUUtilization", 23.5, "Percent"), ("NetworkIn", 1048576, "Bytes")]),
            ("EBS", "VolumeId", volume, [("VolumeReadOps", 120, "Count"), ("VolumeQueueLength", 0.25, "Count")]),
            ("RDS", "DBInstanceIdentifier", "orders-db", [("CPUUtilization", 12.25, "Percent"), ("DatabaseConnections", 4, "Count"),
                                                              ("ReadIOPS", 30, "Count/Second")]),
            ("SQS", "QueueName", "jobs", [("ApproximateNumberOfMessagesVisible", 7, "Count")]),
            ("SNS", "TopicName", "alerts", [("NumberOfMessagesPublished", 3, "Count"), ("PublishSize", 512, "Bytes")]),
            ("ELB", "LoadBalancerName", "web-lb", [("RequestCount", 250, "Count"), ("Latency", 0.042, "Seconds")]),
            ("ElastiCache", "CacheClusterId", "sessions", [("CPUUtilization", 5.5, "Percent"), ("CacheHits", 900, "Count")])]


def put_metrics(cloudwatch, data, ago=0):
    timestamp = datetime.now(timezone.utc) - timedelta(seconds=ago)
    for namespace, dimension, value, metrics in data:
        cloudwatch.put_metric_data(Namespace="AWS/" + namespace, MetricData=[
            {"MetricName": name, "Dimensions": [{"Name": dimension, "Value": value}], "Value": figure, "Unit": unit,
             "Timestamp": timestamp} for name, figure, unit in metrics])


if __name__ == "__main__":
    port = int(sys.argv[1]) if len(sys.argv) > 1 else 5000
    server = ThreadedMotoServer(ip_address="127.0.0.1", port=port)
    server.start()
    endpoint = "http://127.0.0.1:%d" % port
    key, secret, data = fill(endpoint)
    cloudwatch = boto3.client("cloudwatch", endpoint_url=endpoint, region_name="us-east-1",
                              aws_access_key_id=key, aws_secret_access_key=secret)
    for ago in (40, 20, 0):  # a minute of data points, as if it had run for a while
        put_metrics(cloudwatch, data, ago)
    print("ready -ak=%s -sk=%s" % (key, secret), flush=True)
    while True:  # fresh data points, so that the default 60 s window always holds one
        time.sleep(20)
        put_metrics(cloudwatch, data)
