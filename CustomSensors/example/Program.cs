/*
 * Turns the command-line arguments into one sensor result. Arguments are read in order: text
 * arguments set the result text, an error argument prints an error result and stops, and every
 * other argument becomes a channel. A channel's options are parsed into the enum values that
 * XMLReturn.AddValue takes. The result is printed only once, after the last argument, so an error
 * argument discards any channels and text given before it.
 */
using System;
using CustomSensors;

namespace CustomSensorsExample
{
    /// <summary>
    /// Builds a result with XMLReturn from the arguments and prints it:
    ///   Name=value[;option...]   a channel; options: float, unit=, custom=, size=, speed=, time=,
    ///                            mode=, decimal=, nochart, notable, warning
    ///   -text=Text               the result text
    ///   -textfrom=Index[;Extra]  the text from a channel (SetText(int, string))
    ///   -error=Message           an error result instead
    /// </summary>
    class Program
    {
        static void Main(string[] args)
        {
            XMLReturn result = new XMLReturn();
            foreach (string arg in args)
            {
                // Checked before the other forms and followed by return, so WriteValues never
                // runs; 7 is the length of "-error=".
                if (arg.StartsWith("-error="))
                {
                    result.WriteError(arg.Substring(7));
                    return;
                }
                if (arg.StartsWith("-text="))
                {
                    result.SetText(arg.Substring(6));
                }
                else if (arg.StartsWith("-textfrom="))
                {
                    // The split count of 2 keeps later semicolons in the extra text, e.g.
                    // "-textfrom=2;a;b" gives index 2 and extra "a;b"; a non-numeric index makes
                    // int.Parse throw.
                    string[] parts = arg.Substring(10).Split(new[] { ';' }, 2);
                    result.SetText(int.Parse(parts[0]), parts.Length > 1 ? parts[1] : "");
                }
                else
                {
                    AddChannel(result, arg);
                }
            }
            result.WriteValues();
        }

        static void AddChannel(XMLReturn result, string arg)
        {
            // Everything after the first '=' is split on ';', e.g. "Load=3.5;float;unit=Percent"
            // gives ["3.5", "float", "unit=Percent"], where options[0] is the channel value and
            // the loop reads options from index 1.
            string[] options = arg.Substring(arg.IndexOf('=') + 1).Split(';');
            // Without options the channel is an integer count, absolute mode, shown in chart and
            // table, with no warning.
            bool isInteger = true;
            XMLReturn.eUnit unit = XMLReturn.eUnit.Count;
            string customUnit = "";
            XMLReturn.eVolumeSize volumeSize = XMLReturn.eVolumeSize.notset;
            XMLReturn.eSpeedSize speedSize = XMLReturn.eSpeedSize.notset;
            XMLReturn.eSpeedTime speedTime = XMLReturn.eSpeedTime.notset;
            XMLReturn.eMode mode = XMLReturn.eMode.Absolute;
            XMLReturn.eDecimalMode decimalMode = XMLReturn.eDecimalMode.NotSet;
            XMLReturn.eShowChart showChart = XMLReturn.eShowChart.Yes;
            XMLReturn.eShowTable showTable = XMLReturn.eShowTable.Yes;
            XMLReturn.eWarning warning = XMLReturn.eWarning.No;
            for (int i = 1; i < options.Length; i++)
            {
                string name = options[i].Split('=')[0];
                // The value is whatever follows the name with leading '=' removed, so "custom=a=b"
                // gives "a=b", and flag options such as "float" give an empty value.
                string value = options[i].Substring(name.Length).TrimStart('=');
                // Options apply in order, so a later "unit=" replaces an earlier "custom=" and the
                // reverse.
                switch (name)
                {
                    case "float": isInteger = false; break;
                    case "unit": unit = Parse<XMLReturn.eUnit>(value); break;
                    case "custom": unit = XMLReturn.eUnit.Custom; customUnit = value; break;
                    case "size": volumeSize = Parse<XMLReturn.eVolumeSize>(value); break;
                    case "speed": speedSize = Parse<XMLReturn.eSpeedSize>(value); break;
                    case "time": speedTime = Parse<XMLReturn.eSpeedTime>(value); break;
                    case "mode": mode = Parse<XMLReturn.eMode>(value); break;
                    case "decimal": decimalMode = Parse<XMLReturn.eDecimalMode>(value); break;
                    case "nochart": showChart = XMLReturn.eShowChart.No; break;
                    case "notable": showTable = XMLReturn.eShowTable.No; break;
                    case "warning": warning = XMLReturn.eWarning.Yes; break;
                    default: throw new ArgumentException("Unknown channel option " + name);
                }
            }
            result.AddValue(arg.Substring(0, arg.IndexOf('=')), options[0], isInteger, unit, customUnit,
                            volumeSize, speedSize, speedTime, mode, showChart, showTable, warning, decimalMode);
        }

        static T Parse<T>(string value)
        {
            // Enum names match case-insensitively; an unknown name throws, as an unknown option
            // does, and the program then ends without printing a result.
            return (T)Enum.Parse(typeof(T), value, true);
        }
    }
}
