using System.Diagnostics;
using System.Text.RegularExpressions;

namespace Sensors.Tests;

/// <summary>Starts the AWS stand-in (stubs/moto/aws_standin.py) with its filled account, once for all AWS tests.</summary>
public sealed class AwsStandIn : IDisposable
{
    readonly Process _server;
    public readonly string Endpoint;
    public readonly string[] Keys;

    public AwsStandIn()
    {
        // The port is picked at random from 30000 to 39999, so that concurrent test runs seldom
        // ask for the same one.
        int port = 30000 + Random.Shared.Next(10000);
        Endpoint = "http://127.0.0.1:" + port;
        var start = new ProcessStartInfo("python3") { RedirectStandardOutput = true, RedirectStandardError = true };
        start.ArgumentList.Add(Path.Combine(SensorProcess.Root, "stubs", "moto", "aws_standin.py"));
        start.ArgumentList.Add(port.ToString());
        _server = Process.Start(start)!;
        _server.ErrorDataReceived += (_, _) => { };
        _server.BeginErrorReadLine();
        string? line = _server.StandardOutput.ReadLine();
        while (line != null && !line.StartsWith("ready ")) line = _server.StandardOutput.ReadLine();
        // The rest of the ready line, split on spaces, is the list of key arguments. The signature
        // test pairs Keys[0] with a wrong -sk.
        Keys = line?.Substring(6).Split(' ') ?? throw new InvalidOperationException("The AWS stand-in did not start");
    }

    /// <summary>
    /// The key arguments always go ahead of the test's own arguments.
    /// </summary>
    public SensorResult Run(params string[] args) =>
        SensorProcess.Run("AWSSensor.exe", new Dictionary<string, string> { ["AWS_ENDPOINT_URL"] = Endpoint }, Keys.Concat(args).ToArray());

    /// <summary>
    /// Kill(true) ends the whole process tree, not only the python3 process.
    /// </summary>
    public void Dispose() => _server.Kill(true);
}

public class AWSSensorTests : IClassFixture<AwsStandIn>
{
    readonly AwsStandIn _aws;
    public AWSSensorTests(AwsStandIn aws) => _aws = aws;

    /// <summary>A channel as printed; a unit "Custom:x" is the custom unit x.</summary>
    static string Channel(string name, string unit, string value) =>
        $"<result><Channel>{name}</Channel><Unit>{unit.Split(':')[0]}</Unit>"
        + (unit.StartsWith("Custom:") ? $"<CustomUnit>{unit.Substring(7)}</CustomUnit>" : "") + $"<Float>1</Float><Value>{value}</Value></result>";

    List<string> Discover(string service)
    {
        var result = _aws.Run();
        Assert.Equal(0, result.ExitCode);
        // Discovery is a run with no -id. The captured group is the text between "@" and the next
        // "<", kept in output order.
        return Regex.Matches(result.Output, $"<id>{service}@([^<]+)</id><service>{service}</service>").Select(m => m.Groups[1].Value).ToList();
    }

    [Fact]
    public void DiscoveryListsEveryResource()
    {
        var result = _aws.Run();
        Assert.Equal(0, result.ExitCode);
        Assert.StartsWith("<prtg>\n<metascan>\n\t<instance><id>EC2@i-", result.Output);
        Assert.EndsWith("</metascan>\n</prtg>", result.Output);
        foreach (var instance in new[] { "RDS@orders-db", "ELB@web-lb", "SNS@alerts", "SQS@jobs", "EC@sessions" })
            Assert.Contains($"<instance><id>{instance}</id><service>{instance.Split('@')[0]}</service><name>{instance.Split('@')[1]}</name></instance>", result.Output);
        Assert.NotEmpty(Discover("EBS"));
        // the last two instances were launched in one reservation
        var instances = Discover("EC2");
        Assert.Equal(6, instances.Count);
        // This relies on discovery order: index 5 is the sixth and last instance, and its output
        // has seven channels.
        Assert.Equal(7, Regex.Matches(_aws.Run("-id=" + instances[5]).Output, "<result>").Count);
    }

    [Theory]
    [InlineData("RDS@orders-db", "CPUUtilization", "Percent", "12.25", "DatabaseConnections", 11)]
    [InlineData("ELB@web-lb", "Latency", "Custom:Seconds", "0.042", "RequestCount", 12)]
    [InlineData("SNS@alerts", "PublishSize", "BytesBandwidth", "512", "NumberOfMessagesPublished", 4)]
    [InlineData("SQS@jobs", "ApproximateNumberOfMessagesVisible", "Count", "7", "NumberOfMessagesSent", 8)]
    [InlineData("EC@sessions", "CPUUtilization", "Percent", "5.5", "CacheHits", 10)]
    public void ServiceMetrics(string id, string channel, string unit, string value, string otherChannel, int channels)
    {
        var result = _aws.Run("-id=" + id, "-frequency=600");
        Assert.Equal(0, result.ExitCode);
        Assert.Contains(Channel(channel, unit, value), result.Output);
        Assert.Contains($"<Channel>{otherChannel}</Channel>", result.Output);
        Assert.Equal(channels, Regex.Matches(result.Output, "<result>").Count);
    }

    [Fact]
    public void DatabaseRatesAreAveragedOverTheWindow()
    {
        // three or more data points of 30 per second lie in the window
        Assert.Contains(Channel("ReadIOPS", "Custom:Count/Second", "30"), _aws.Run("-id=RDS@orders-db", "-frequency=600").Output);
    }

    [Fact]
    public void VolumeMetricsKeepTheChannelSetWithoutData()
    {
        var outputs = Discover("EBS").Select(volume => _aws.Run("-id=EBS@" + volume, "-frequency=600").Output).ToList();
        // Exactly one volume reports a queue length of 0.25.
        Assert.Single(outputs, o => o.Contains(Channel("VolumeQueueLength", "Count", "0.25")));
        // Every volume keeps all eight Volume channels, whether or not it has data.
        Assert.All(outputs, o => Assert.Equal(8, Regex.Matches(o, "<Channel>Volume").Count));
        // A channel without data shows as value 0 with an empty custom unit.
        Assert.Contains(outputs, o => o.Contains(Channel("VolumeQueueLength", "Custom:", "0")));
    }

    [Fact]
    public void InstanceMetricsWithAndWithoutFrequencyAndPrefix()
    {
        string web = Discover("EC2")[0];
        foreach (var args in new[] { new[] { "-id=EC2@" + web }, new[] { "-id=" + web, "-frequency=600" } })
        {
            var result = _aws.Run(args);
            Assert.Equal(0, result.ExitCode);
            Assert.Contains(Channel("CPUUtilization", "Percent", "23.5"), result.Output);
            Assert.Matches("<Channel>NetworkIn</Channel><Unit>BytesBandwidth</Unit><Float>1</Float><Value>[1-9][0-9]*</Value>", result.Output);
            Assert.Equal(7, Regex.Matches(result.Output, "<result>").Count);
        }
    }

    [Fact]
    public void StoppedAndUnmonitoredInstancesAreErrors()
    {
        var instances = Discover("EC2");
        // Instance 2 is given without the EC2@ prefix and instance 3 with it, so both id forms
        // reach the same checks. Each Run is a separate process, so the exit code and output come
        // from two runs.
        Assert.Equal((1, "<prtg>\n<error>1</error>\n<text>Instance is not running. Instancestate is 80: stopped</text>\n</prtg>"),
                     (_aws.Run("-id=" + instances[2]).ExitCode, _aws.Run("-id=" + instances[2]).Output));
        Assert.Equal("<prtg>\n<error>1</error>\n<text>Monitoring is not enabled. Monitoringstate is disabled</text>\n</prtg>",
                     _aws.Run("-id=EC2@" + instances[3]).Output);
    }

    /// <summary>
    /// A frequency of 0 makes the start time equal the end time, which the service rejects.
    /// </summary>
    [Theory]
    [InlineData("There is no namespace with the given name.", "-id=S3@bucket")]
    [InlineData(" There is no instance with the given name.", "-id=i-00000000")]
    [InlineData(" There is no instance with the given name.", "-id=SQS@other")]
    [InlineData("Invalid frequency value it should be interger value.", "-id=SQS@jobs", "-frequency=often")]
    [InlineData("The parameter StartTime must be less than the parameter EndTime.", "-id=SQS@jobs", "-frequency=0")]
    public void ErrorBlocks(string message, params string[] args)
    {
        var result = _aws.Run(args);
        Assert.Equal((1, $"<prtg>\n<error>1</error>\n<text>{message}</text>\n</prtg>"), (result.ExitCode, result.Output));
    }

    [Fact]
    public void UnknownKeysAndNoStandInAnswering()
    {
        var env = new Dictionary<string, string> { ["AWS_ENDPOINT_URL"] = _aws.Endpoint };
        var unknown = SensorProcess.Run("AWSSensor.exe", env, "-ak=AKIDUNKNOWN", "-sk=secret");
        Assert.Equal((1, "<prtg>\n<error>1</error>\n<text>You are not signed for Amazon EC2 and You can sign up at http://aws.amazon.com/ec2. </text>\n</prtg>"),
                     (unknown.ExitCode, unknown.Output));
        var badSignature = SensorProcess.Run("AWSSensor.exe", env, _aws.Keys[0], "-sk=wrong", "-id=RDS@orders-db");
        Assert.Contains("You are not signed for Amazon RDS", badSignature.Output);
        // Nothing is expected to answer on port 9. The exit code 2 tells a failed connection apart
        // from the error blocks, which exit with 1.
        env["AWS_ENDPOINT_URL"] = "http://127.0.0.1:9";
        var down = SensorProcess.Run("AWSSensor.exe", env, _aws.Keys);
        Assert.Equal(2, down.ExitCode);
        Assert.StartsWith("<prtg>\n<error>1</error>\n<text>", down.Output);
    }

    [Theory]
    [InlineData("-ak=key")]
    [InlineData("-ak=key", "-sk=secret", "-region=eu")]
    public async Task HelpWindowThenVersionLine(params string[] args)
    {
        // The display number is picked at random from :50 to :89.
        int display = 50 + Random.Shared.Next(40);
        using var xvfb = Process.Start(new ProcessStartInfo("Xvfb", $":{display} -screen 0 1024x768x24") { RedirectStandardError = true })!;
        try
        {
            // Xvfb is given one second to come up; there is no readiness check.
            await Task.Delay(1000);
            var env = new Dictionary<string, string> { ["DISPLAY"] = ":" + display };
            var sensor = Task.Run(() => SensorProcess.Run("AWSSensor.exe", env, args));
            string window = "";
            // The window search polls up to 60 times at 500 ms each, which is 30 seconds in all,
            // and keeps only the first window id found.
            for (int i = 0; i < 60 && window == ""; i++)
            {
                await Task.Delay(500);
                window = XDoTool(env, "search", "--name", "AWSSensor 2.5.0").Split('\n')[0];
            }
            Assert.Equal("AWSSensor 2.5.0 - Lordalix", XDoTool(env, "getwindowname", window));
            // The window is focused first, so that the Return key reaches it.
            XDoTool(env, "windowfocus", "--sync", window);
            XDoTool(env, "key", "--window", window, "Return");
            var result = await sensor;
            // Once the window is closed, the first output line is the version line and the exit
            // code is 1.
            Assert.Equal((1, "AWSSensor 2.5.0 - Lordalix"), (result.ExitCode, result.Output.Split('\n')[0]));
        }
        finally { xvfb.Kill(); }
    }

    static string XDoTool(Dictionary<string, string> env, params string[] args)
    {
        var start = new ProcessStartInfo("xdotool") { RedirectStandardOutput = true, RedirectStandardError = true };
        foreach (var arg in args) start.ArgumentList.Add(arg);
        start.Environment["DISPLAY"] = env["DISPLAY"];
        using var process = Process.Start(start)!;
        // Output is read to the end before waiting, so xdotool cannot block on a full pipe.
        string output = process.StandardOutput.ReadToEnd().Trim();
        process.WaitForExit();
        return output;
    }
}
