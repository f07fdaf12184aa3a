/*
 * Runs VMWareSensor25 end to end against an inventory XML file whose path is passed in the
 * VIMSERVICE_INVENTORY environment variable. Each Run writes the sample inventory, optionally
 * rewritten by a string edit, to a new file in a per-test temp folder. It then starts the program
 * with fixed server, user and password switches placed ahead of the test's own switches. The tests
 * check exit codes 0, 1 and 2 and fragments of the XML printed. Channel cuts one channel's result
 * block out of that XML for exact comparison, and Dispose deletes the temp folder.
 */
namespace Sensors.Tests;

/// <summary>VMWareSensor25 against the vCenter/ESXi stand-in and its sample inventory.</summary>
public class VMWareSensorTests : IDisposable
{
    /// <summary>
    /// The edits below replace exact substrings of this text, so reformatting the sample file
    /// breaks them.
    /// </summary>
    static readonly string Sample = File.ReadAllText(Path.Combine(SensorProcess.Root, "stubs", "VimService", "inventory.xml"));
    /// <summary>
    /// Must match the sample byte for byte, including the newline and indentation before
    /// powerState, because SuspendedAndDisconnectedVms replaces it verbatim. Since it starts at
    /// vm-22, only that machine is changed.
    /// </summary>
    const string OffVm = "<vm moid=\"vm-22\" name=\"backup01\" uuid=\"4201d4e5-7a8b-9c0d-1e2f-3a4b5c6d7e8f\" host=\"host-10\"\n      powerState=\"poweredOff\"";
    /// <summary>
    /// Each test instance gets its own folder, which Dispose removes recursively.
    /// </summary>
    readonly string _dir = Directory.CreateTempSubdirectory("vimservice").FullName;

    public void Dispose() => Directory.Delete(_dir, true);

    /// <summary>Runs the sensor with the login of the sample against the sample, changed by edit.</summary>
    SensorResult Run(Func<string, string>? edit, params string[] args)
    {
        // A GUID file name stops several runs within one test from overwriting each other's
        // inventory.
        string path = Path.Combine(_dir, Guid.NewGuid() + ".xml");
        File.WriteAllText(path, edit == null ? Sample : edit(Sample));
        var env = new Dictionary<string, string> { ["VIMSERVICE_INVENTORY"] = path };
        // The inventory is passed only through the environment variable. The login switches always
        // come before the test's switches.
        return SensorProcess.Run("VMWareSensor25.exe", env, new[] { "-s=esx01.lab.local", "-u=monitor", "-p=secret" }.Concat(args).ToArray());
    }

    SensorResult Run(params string[] args) => Run(null, args);

    /// <summary>
    /// Finds the first result for the named channel and returns the text from its channel tag up to
    /// the next closing result tag. All newlines and spaces are stripped, so the name Memory
    /// Balloon appears in the returned text as MemoryBalloon. Fails the test when the channel is
    /// absent.
    /// </summary>
    static string Channel(string output, string channel)
    {
        int start = output.IndexOf("<channel>" + channel + "</channel>");
        Assert.True(start >= 0, channel + " missing in " + output);
        return output.Substring(start, output.IndexOf("</result>", start) - start).Replace("\n", "").Replace(" ", "");
    }

    /// <summary>
    /// The vm listing holds two results, with backup01 before web01.
    /// </summary>
    [Theory]
    [InlineData("vm", "<name>backup01</name>\n<id>vm-22</id>\n</result>\n<result>\n<name>web01</name>\n<id>vm-21</id>")]
    [InlineData("host", "<name>esx01.lab.local</name>\n<id>host-10</id>")]
    public void ListsNamesAndMoids(string kind, string expected)
    {
        var result = Run("-l=" + kind);
        Assert.Equal(0, result.ExitCode);
        Assert.Contains("<prtg>\n<result>\n" + expected + "\n</result>\n  <text>\n    OK", result.Output);
    }

    [Fact]
    public void ListedNamesAreEscaped()
    {
        // The sample's name is entity-escaped in the XML, so once parsed it reads web & db <01>.
        // The listing must escape it again rather than write a raw ampersand and angle brackets.
        var result = Run(s => s.Replace("name=\"web01\"", "name=\"web &amp; db &lt;01&gt;\""), "-l=vm");
        Assert.Contains("<name>web &amp; db &lt;01&gt;</name>", result.Output);
    }

    [Fact]
    public void VmChannelsWithTranslatedUnits()
    {
        var result = Run("-m=vm-21");
        Assert.Equal(0, result.ExitCode);
        // CPU usage is the first channel and is marked as a float with value 25.
        Assert.StartsWith("<prtg>\n<result>\n<channel>CPU usage</channel>\n<unit>CPU</unit>\n<float>1</float>\n<value>25</value>", result.Output);
        // Channel strips spaces, so these expected strings contain none, not even inside channel
        // names.
        Assert.Equal("<channel>MemoryBalloon</channel><unit>BytesMemory</unit><VolumeSize>KiloByte</VolumeSize><float>0</float><value>67108864</value>",
                     Channel(result.Output, "Memory Balloon"));
        Assert.Equal("<channel>Networkreceived</channel><unit>SpeedNet</unit><VolumeSize>KiloBit</VolumeSize><float>0</float><value>40960</value>",
                     Channel(result.Output, "Network received"));
        Assert.Equal("<channel>Diskread</channel><unit>SpeedDisk</unit><VolumeSize>MegaBit</VolumeSize><float>0</float><value>81920</value>",
                     Channel(result.Output, "Disk read"));
        Assert.Equal("<channel>DatastoretotalReadLatency</channel><unit>TimeResponse</unit><float>0</float><value>3</value>",
                     Channel(result.Output, "Datastore total ReadLatency"));
        Assert.Contains("Memory swap used", result.Output);
        // A VM gets no Power channel; only the host test below expects one.
        Assert.DoesNotContain("Power", result.Output);
    }

    [Fact]
    public void VmCpuUsageFromVcpusTimesHostMhzWhenMaxCpuUsageIsZero()
    {
        // Setting maxCpuUsage to zero must still give a CPU usage of 25.
        var result = Run(s => s.Replace("maxCpuUsage=\"5200\"", "maxCpuUsage=\"0\""), "-m=vm-21");
        Assert.Contains("<value>25</value>", Channel(result.Output, "CPU usage"));
    }

    [Theory]
    [InlineData("", 0, "OK (The Virtual Machine is powered Off)")]
    [InlineData("-a=ignore", 0, "OK (The Virtual Machine is powered Off)")]
    [InlineData("-a=warn", 1, "<warning>1</warning>")]
    [InlineData("-a=error", 2, "<error>2</error>\n  <text>The Virtual Machine is powered Off</text>")]
    public void PoweredOffVmAlarmHandling(string alarm, int exitCode, string expected)
    {
        // With no -a switch, a powered-off VM behaves the same as with -a=ignore.
        var result = Run(alarm == "" ? new[] { "-m=vm-22" } : new[] { "-m=vm-22", alarm });
        Assert.Equal(exitCode, result.ExitCode);
        Assert.Contains(expected, result.Output);
        // Below the error level the channels are still written. Splitting on the result tag counts
        // eight blocks.
        if (exitCode < 2) Assert.Equal(8, result.Output.Split("<result>").Length - 1);
    }

    [Fact]
    public void SuspendedAndDisconnectedVms()
    {
        // Only vm-22 becomes suspended, and with -a=warn that gives exit 1.
        var suspended = Run(s => s.Replace(OffVm, OffVm.Replace("poweredOff", "suspended")), "-m=vm-22", "-a=warn");
        Assert.Equal(1, suspended.ExitCode);
        Assert.Contains("<text>\n    The Virtual Machine is suspended", suspended.Output);
        // Appends a VM whose connectionState is disconnected. Even with -a=ignore it produces the
        // error-only block and exit 2.
        var disconnected = Run(s => s.Replace("</inventory>", "<vm moid=\"vm-23\" name=\"lost\" host=\"host-10\" powerState=\"poweredOn\" connectionState=\"disconnected\"/></inventory>"),
                               "-m=vm-23", "-a=ignore");
        Assert.Equal((2, "<prtg>\n  <error>2</error>\n  <text>The Virtual Machine is disconnected</text>\n</prtg>"), (disconnected.ExitCode, disconnected.Output));
    }

    [Fact]
    public void HostChannelsWithPower()
    {
        var result = Run("-m=host-10");
        Assert.Equal(0, result.ExitCode);
        Assert.Contains("<value>25</value>", Channel(result.Output, "CPU usage"));
        // Hosts carry a Power channel with the custom unit watt.
        Assert.Equal("<channel>Power</channel><unit>Custom</unit><CustomUnit>watt</CustomUnit><float>0</float><value>180</value>", Channel(result.Output, "Power"));
    }

    [Fact]
    public void HostInMaintenanceModeWarnsAndNotRespondingFails()
    {
        // Maintenance mode exits with 1 but keeps the channels, Power included.
        var maintenance = Run(s => s.Replace("inMaintenanceMode=\"false\"", "inMaintenanceMode=\"true\""), "-m=host-10");
        Assert.Equal(1, maintenance.ExitCode);
        Assert.Contains("<channel>Power</channel>\n<unit>Custom</unit>", maintenance.Output);
        Assert.Contains("<text>\n    The Host is in maintenance mode", maintenance.Output);
        // The match includes the following inMaintenanceMode attribute so that it hits the host's
        // connectionState.
        var notResponding = Run(s => s.Replace("connectionState=\"connected\" inMaintenanceMode", "connectionState=\"notResponding\" inMaintenanceMode"), "-m=host-10");
        Assert.Equal((2, "<prtg>\n  <error>2</error>\n  <text>The Host is not responding</text>\n</prtg>"), (notResponding.ExitCode, notResponding.Output));
    }

    /// <summary>
    /// Builds the exact indented text of the three health-count channels. The warning line inside
    /// Warning States appears only when flag is set; for example, (4, 1, 0, true) is the unedited
    /// sample.
    /// </summary>
    static string HealthChannels(int normal, int warning, int alert, bool flag) =>
        $"<channel>Normal States</channel>\n    <unit>Count</unit>\n    <float>0</float>\n    <value>{normal}</value>\n  </result>\n  <result>\n"
        + $"    <channel>Warning States</channel>\n    <unit>Count</unit>\n    <float>0</float>\n    <value>{warning}</value>\n"
        + (flag ? "    <warning>1</warning>\n" : "")
        + $"  </result>\n  <result>\n    <channel>Alert States</channel>\n    <unit>Count</unit>\n    <float>0</float>\n    <value>{alert}</value>\n  </result>";

    [Fact]
    public void HostHealthCountsStates()
    {
        // The sample has one yellow element, so plain -h warns and exits with 1.
        var result = Run("-h");
        Assert.Equal(1, result.ExitCode);
        Assert.Contains(HealthChannels(4, 1, 0, true), result.Output);
        Assert.Contains("Warning - 1 element returns a warning state: Power Supply 2 voltage;", result.Output);
    }

    [Fact]
    public void HostHealthVerboseRedAndUnknownStates()
    {
        // Turning the yellow element green gives five good states, and -v lists all five names in
        // the OK text.
        var green = Run(s => s.Replace("state=\"yellow\"", "state=\"green\""), "-h", "-v");
        Assert.Equal(0, green.ExitCode);
        Assert.Contains(HealthChannels(5, 0, 0, false), green.Output);
        Assert.Contains("OK - 5 elements return a good state: Disk 0 on controller 1; Memory module 1; CPU socket #0; Power Supply 2 voltage; Fan Device 1 fan 1;", green.Output);
        // A single red element replaces the channels with the error-only block and exit 2.
        var red = Run(s => s.Replace("\"Fan Device 1 fan 1\" state=\"green\"", "\"Fan Device 1 fan 1\" state=\"red\""), "-h");
        Assert.Equal((2, "<prtg>\n  <error>2</error>\n  <text>Error - 1 element returns an error state: Fan Device 1 fan 1; </text>\n</prtg>"), (red.ExitCode, red.Output));
        // An unknown state is counted as normal here: 5, 0, 0, and exit 0 with -a=ignore.
        var unknown = Run(s => s.Replace("state=\"yellow\"", "state=\"unknown\""), "-h", "-a=ignore");
        Assert.Equal(0, unknown.ExitCode);
        Assert.Contains(HealthChannels(5, 0, 0, false), unknown.Output);
    }

    [Fact]
    public void HostHealthWithoutHardwareStatusOrOnAVCenter()
    {
        // Dropping every line with a cpu, memory or storage entry leaves one normal and one
        // warning count, with a message that no hardware status is available.
        var noStatus = Run(s => string.Join("\n", s.Split('\n').Where(l => !l.Contains("<cpu ") && !l.Contains("<memory ") && !l.Contains("<storage "))), "-h");
        Assert.Equal(1, noStatus.ExitCode);
        Assert.Contains(HealthChannels(1, 1, 0, true), noStatus.Output);
        Assert.Contains("a warning state: No hardwarestatus avialable, check your server", noStatus.Output);
        // Changing the product string so it no longer names an ESXi server makes -h fail with exit
        // 2.
        var vCenter = Run(s => s.Replace("VMware ESXi 6.7.0", "VMware vCenter Server 6.7.0"), "-h");
        Assert.Equal(2, vCenter.ExitCode);
        Assert.Contains("This command line works for ESX or ESXi server", vCenter.Output);
    }

    [Fact]
    public void MachineByUuid()
    {
        // -o looks machines up by UUID. This one resolves to a VM, the next to a host, and an
        // unmatched UUID reports the not-found MOID message for notFound.
        var vm = Run("-o=4201b2c3-59d7-6b14-8e2f-1a2b3c4d5e6f");
        Assert.Equal(0, vm.ExitCode);
        Assert.Contains("Memory Balloon", vm.Output);
        Assert.Contains("<channel>Power</channel>", Run("-o=4c4c4544-0031-3510-8052-b4c04f564b32").Output);
        Assert.Contains("No machine found with the given MOID: notFound", Run("-o=0000").Output);
    }

    [Fact]
    public void ConnectionCheckCharacterTestAndInterval()
    {
        // -c only checks the connection and exits with 1 and the OK text. The program is run
        // twice, once for each tuple part.
        Assert.Equal((1, "<prtg>\n  <text>\n    OK\n  </text>\n</prtg>"), (Run("-c", "-l=vm").ExitCode, Run("-c", "-l=vm").Output));
        // -t needs no server or inventory. It prints a character table that begins with the umlaut
        // pairs and exits with 1.
        var test = SensorProcess.Run("VMWareSensor25.exe", "-t");
        Assert.Equal(1, test.ExitCode);
        Assert.StartsWith("Ae      Ä\nae      ä\nOe      Ö", test.Output);
        // An interval of 300 is accepted, while 45 is rejected with an intervalId parameter error.
        Assert.Equal(0, Run("-m=vm-21", "-i=300").ExitCode);
        Assert.Contains("A specified parameter was not correct: intervalId", Run("-m=vm-21", "-i=45").Output);
    }

    [Theory]
    [InlineData("-s=esx01")]
    [InlineData("-m=vm-21", "-u=monitor", "-p=secret")]
    public void HelpOnOneToThreeSwitches(params string[] args)
    {
        // Both the one-switch and the three-switch lists print the name and version header first
        // and exit with 1.
        var result = SensorProcess.Run("VMWareSensor25.exe", args);
        Assert.Equal((1, "VMWareSensor25 2.5.0"), (result.ExitCode, result.Output.Split('\n')[0]));
    }

    [Theory]
    [InlineData("Please enter the VMware user and password in the device", "-s=esx01", "-u=monitor", "-l=vm", "-v")]
    [InlineData("missing necessary parameter URL", "-u=monitor", "-p=secret", "-l=vm", "-v")]
    [InlineData("missing necessary parameter", "-s=esx01", "-u=monitor", "-p=secret", "-v")]
    [InlineData("Cannot complete login due to an incorrect user name or password.", "-s=esx01", "-u=monitor", "-p=wrong", "-l=vm")]
    public void ErrorsOnMissingSwitchesAndWrongLogin(string message, params string[] args)
    {
        // Four switches get past the help case, so a missing or wrong value ends in the error-only
        // block with exit 2. The unedited sample is read in place.
        var env = new Dictionary<string, string> { ["VIMSERVICE_INVENTORY"] = Path.Combine(SensorProcess.Root, "stubs", "VimService", "inventory.xml") };
        var result = SensorProcess.Run("VMWareSensor25.exe", env, args);
        Assert.Equal((2, $"<prtg>\n  <error>2</error>\n  <text>{message}</text>\n</prtg>"), (result.ExitCode, result.Output));
    }

    [Fact]
    public void UnknownMoid()
    {
        // An unknown MOID gives the same error-only block as the other failures.
        var result = Run("-m=vm-99");
        Assert.Equal((2, "<prtg>\n  <error>2</error>\n  <text>No machine found with the given MOID: vm-99</text>\n</prtg>"), (result.ExitCode, result.Output));
    }
}
