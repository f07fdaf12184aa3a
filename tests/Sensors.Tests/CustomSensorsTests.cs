/*
 * Runs the example custom-sensor program with channel and switch arguments and compares the XML it
 * prints with fixed expected text. Every test goes through SensorProcess, so the output checked is
 * the program's trimmed stdout followed by any stderr.
 */
namespace Sensors.Tests;

/// <summary>XMLReturn, through the library's example program.</summary>
public class CustomSensorsTests
{
    /// <summary>
    /// Always uses the inherited environment. The culture test calls SensorProcess directly so it
    /// can pass LANG and LC_ALL.
    /// </summary>
    static SensorResult Run(params string[] args) => SensorProcess.Run("CustomSensorsExample.exe", args);

    [Fact]
    public void ChannelsWithUnitsSizesAndModes()
    {
        // Each channel argument is Name=value followed by semicolon-separated options. The
        // expected XML writes tags in a fixed order rather than the argument order: VolumeSize
        // comes before SpeedSize, and Float 0 appears even though no float option is given.
        var result = Run("Traffic=5;unit=SpeedNet;speed=MegaBit;time=Second;size=KiloByte;mode=Difference;nochart;notable;warning;decimal=Auto",
                         "Temp=21;custom=°C", "-text=All fine");
        // Output and exit code are compared as one tuple, so a failure shows both.
        Assert.Equal(("<prtg><result><Channel>Traffic</Channel><Unit>SpeedNet</Unit><VolumeSize>KiloByte</VolumeSize>"
                      + "<SpeedSize>MegaBit</SpeedSize><SpeedTime>Second</SpeedTime><Mode>Difference</Mode><ShowChart>0</ShowChart>"
                      + "<ShowTable>0</ShowTable><Warning>1</Warning><Float>0</Float><DecimalMode>Auto</DecimalMode><Value>5</Value></result>"
                      + "<result><Channel>Temp</Channel><Unit>Custom</Unit><CustomUnit>°C</CustomUnit><Float>0</Float><Value>21</Value></result>"
                      + "<Text>All fine</Text></prtg>", 0), (result.Output, result.ExitCode));
    }

    /// <summary>
    /// Without the float option, comma and dot are dropped instead of being read as decimal marks,
    /// so 12,5 gives 125 and 1.234 gives 1234. With float, 12,5 becomes 12.5, and 1.5E-05 is
    /// written out in full as 0.000015.
    /// </summary>
    [Theory]
    [InlineData("12,5;float", "<Float>1</Float><Value>12.5</Value>")]
    [InlineData("1.234", "<Float>0</Float><Value>1234</Value>")]
    [InlineData("12,5", "<Float>0</Float><Value>125</Value>")]
    [InlineData("1.5E-05;float", "<Float>1</Float><Value>0.000015</Value>")]
    public void ValueRules(string channel, string expected)
    {
        // on a machine whose culture has a comma decimal mark, as on one with a dot
        var german = new Dictionary<string, string> { ["LANG"] = "de_DE.UTF-8", ["LC_ALL"] = "de_DE.UTF-8" };
        Assert.Contains(expected, Run("A=" + channel).Output);
        // The same value must come out unchanged under a German locale, where the comma is the
        // decimal mark.
        Assert.Contains(expected, SensorProcess.Run("CustomSensorsExample.exe", german, "A=" + channel).Output);
    }

    /// <summary>
    /// With the three channels given, textfrom 2 picks Load, 3 picks Temp and 4 picks Count, while
    /// 1 and 5 give Ok. The suffix after the semicolon is kept for Load but not for Temp.
    /// </summary>
    [Theory]
    [InlineData("2;is high", "<Text>Load 12.5 Percent is high</Text>")]
    [InlineData("3;x", "<Text>Temp 21 °C</Text>")]
    [InlineData("4", "<Text>Count 3</Text>")]
    [InlineData("1", "<Text>Ok</Text>")]
    [InlineData("5", "<Text>Ok</Text>")]
    public void TextFromAChannel(string textFrom, string expected)
    {
        Assert.Contains(expected, Run("Load=12,5;float;unit=Percent", "Temp=21;custom=°C", "Count=3;unit=Count", "-textfrom=" + textFrom).Output);
    }

    [Fact]
    public void ErrorBlockAndNoChannels()
    {
        // The error switch replaces all channels with a lone error block. With no arguments, a
        // message line comes before an empty-text prtg block.
        Assert.Equal("<prtg><error>1</error><text>Disk failed</text></prtg>", Run("-error=Disk failed").Output);
        Assert.Equal("0:No channels in XML result\n<prtg><Text></Text></prtg>", Run().Output);
    }
}
