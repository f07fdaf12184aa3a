/*
 * Collects channel results in memory and turns them into an XML document with a root element named
 * prtg, which it prints to the console. Callers add results with AddValue, can set a summary line
 * with SetText, then call WriteValues, which writes every result followed by a single Text element
 * and ends the process. WriteError writes an error document instead. Both writers share the
 * settings and the StringBuilder, and results appear in the order they were added.
 */
using System;
using System.IO;
using System.Collections.Generic;
using System.Text;
using System.Xml;
using System.Diagnostics;
using System.Runtime.CompilerServices;

namespace CustomSensors
{
    public class XMLReturn
    {
        /// <summary>
        /// Shared by both writers: output is indented only when a debugger is attached, and no XML
        /// declaration is emitted.
        /// </summary>
        private XmlWriterSettings _settings;
        /// <summary>
        /// Nothing clears this buffer, so each write appends after any earlier output from the same
        /// instance.
        /// </summary>
        private StringBuilder _sb;
        /// <summary>
        /// The insertion order here is the order of result elements in the output and the order
        /// that the indexer and SetText(int) address.
        /// </summary>
        private List<ReturnValue> _rvList;
        /// <summary>
        /// Content of the Text element. It stays empty unless SetText is called.
        /// </summary>
        private string _text;

        /// <summary>
        /// One channel result. AddValue overwrites every field, so these constructor defaults only
        /// matter for instances built directly.
        /// </summary>
        public class ReturnValue
        {
            public string channel;
            public string value;
            public bool isInteger;
            public eUnit unit;
            public string customUnit;
            public eVolumeSize volumeSize;
            public eSpeedSize speedSize;
            public eSpeedTime speedTime;
            public eDecimalMode decimalMode;
            public eMode mode;
            public eShowChart showChart;
            public eShowTable showTable;
            public eWarning warning;

            public ReturnValue()
            {
                this.channel = "";
                this.value = "";
                this.isInteger = true;
                this.unit = eUnit.Custom;
                this.customUnit = "";
                this.volumeSize = eVolumeSize.notset;
                this.speedSize = eSpeedSize.notset;
                this.speedTime = eSpeedTime.notset;
                this.decimalMode = eDecimalMode.NotSet;
                this.mode = eMode.Absolute;
                this.showChart = eShowChart.Yes;
                this.showTable = eShowTable.Yes;
                this.warning = eWarning.No;
            }

        }

        /// <summary>
        /// WriteValues writes these member names, not their numbers, into the Unit element, so
        /// renaming a member changes the output.
        /// </summary>
        public enum eUnit
        {
            BytesBandwidth = 0,
            BytesMemory = 1,
            BytesDisk = 2,
            Temperature = 3,
            Percent = 4,
            TimeResponse = 5,
            TimeSeconds = 6,
            Custom = 7,
            Count = 8,
            CPU = 9,
            BytesFile = 10,
            SpeedDisk = 11,
            SpeedNet = 12,
            TimeHours =13
        }

        /// <summary>
        /// notset suppresses the VolumeSize element. Any other member is written by name.
        /// </summary>
        public enum eVolumeSize
        {

            notset =0 ,
            One,
            Kilo,
            Mega,
            Giga,
            Tera,
            Byte,
            KiloByte,
            MegaByte,
            GigaByte,
            TeraByte,
            Bit,
            KiloBit,
            MegaBit,
            GigaBit,
            TeraBit
        }

        /// <summary>
        /// notset suppresses the SpeedSize element. Any other member is written by name.
        /// </summary>
        public enum eSpeedSize
        {

            notset = 0,
            One,
            Kilo,
            Mega,
            Giga,
            Tera,
            Byte,
            KiloByte,
            MegaByte,
            GigaByte,
            TeraByte,
            Bit,
            KiloBit,
            MegaBit,
            GigaBit,
            TeraBit
        }

        /// <summary>
        /// notset suppresses the SpeedTime element.
        /// </summary>
        public enum eSpeedTime
        {
            notset=0,
            Second,
            Minute,
            Hour,
            Day
        }

        /// <summary>
        /// Only Difference produces a Mode element. Absolute is left out of the output.
        /// </summary>
        public enum eMode
        {
            Absolute = 0,
            Difference = 1
        }

        /// <summary>
        /// A ShowChart element, holding the number 0, appears only for No.
        /// </summary>
        public enum eShowChart
        {
            No = 0,
            Yes = 1
        }

        /// <summary>
        /// A ShowTable element, holding the number 0, appears only for No.
        /// </summary>
        public enum eShowTable
        {
            No = 0,
            Yes = 1
        }

        /// <summary>
        /// A Warning element, holding the number 1, appears only for Yes.
        /// </summary>
        public enum eWarning
        {
            No = 0,
            Yes = 1
        }

        /// <summary>
        /// NotSet suppresses the DecimalMode element. Auto and All are written by name.
        /// </summary>
        public enum eDecimalMode
        {
            NotSet = 0,
            Auto = 1,
            All = 2
        }



        /// <summary>
        /// Reads or renames a result by its position in the list. An index outside
        /// 0..ChannelCount-1 makes List throw ArgumentOutOfRangeException.
        /// </summary>
        [IndexerName("ChannelName")]
        public string this[int index]
        {
            get {
                return _rvList[index].channel;
            }
            set
            {
                _rvList[index].channel = value;
            }
        }

        public int ChannelCount { get { return _rvList.Count; } }


        public XMLReturn()
        {
            this._settings = new XmlWriterSettings();
            this._sb = new StringBuilder();
            this._rvList = new List<ReturnValue>();
            this._text = "";
            

            // Compact output in normal runs, and readable output while debugging.
            this._settings.Indent = Debugger.IsAttached;
            this._settings.NewLineOnAttributes = false;
            this._settings.OmitXmlDeclaration = true;
        }


         /// <summary>
         /// Normalizes the value text before storing it. For a float, commas become dots, so "3,5"
         /// becomes "3.5". For an integer, both separators are removed, so "1.234" and "1,234" both
         /// become "1234", and "12.5" becomes "125". A null value throws a NullReferenceException
         /// here.
         /// </summary>
         public void AddValue(string channel, string value, bool isInteger, eUnit unit, string customUnit = "",
                                eVolumeSize volumeSize = eVolumeSize.notset, 
                                eSpeedSize speedSize = eSpeedSize.notset, 
                                eSpeedTime speedTime = eSpeedTime.notset, 
                                eMode mode = eMode.Absolute,
                                eShowChart showChart = eShowChart.Yes,
                                eShowTable showTable = eShowTable.Yes,
                                eWarning warning = eWarning.No,
            eDecimalMode decimalMode = eDecimalMode.NotSet)
        {
            if (isInteger == false  )

            {
                value = value.Replace(",", ".");

            }else
            {
                value = value.Replace(".", "").Replace(",", "");
            }

            ReturnValue newValue = new ReturnValue
            {
                channel = channel,
                value = value,
                isInteger = isInteger,
                unit = unit,
                customUnit = customUnit,
                volumeSize =  volumeSize,
                speedSize = speedSize,
                speedTime = speedTime,
                mode = mode ,
                showChart = showChart,
                showTable = showTable,
                warning = warning,
                decimalMode = decimalMode
        };
            // Duplicate channel names are not checked, so adding the same channel twice yields two
            // result elements.
            this._rvList.Add(newValue);
        }

        public void SetText(string text)
        {
            this._text = text;
        }

        /// <summary>
        /// Builds the Text content from one stored result. The index is shifted down by two, so 2
        /// selects the first result and 3 selects the second. An index that is out of range after
        /// the shift sets the text to "Ok".
        /// </summary>
        public void SetText(int index , string extraText = "") {
            index -= 2;
            if (index >= 0 && index <= this._rvList.Count -1)
            {
                string unit = "";
                // Only Percent (written as the word "Percent") and Custom (its customUnit) add a
                // unit suffix. Every other unit adds nothing.
                if (this._rvList[index].unit == eUnit.Percent)
                {
                    unit = eUnit.Percent.ToString();
                }

                if (this._rvList[index].unit == eUnit.Custom)
                {
                    unit = this._rvList[index].customUnit;
                }


                // For example, channel "Load", value "42" and unit Percent give "Load 42 Percent".
                // Trim removes the trailing space left when the unit is empty.
                _text = string.Format("{0} {1} {2}", _rvList[index].channel, _rvList[index].value, unit).Trim();
                // extraText is appended only when it is longer than one character, so a single
                // character is ignored. A null extraText throws.
                if (extraText.Length > 1) { _text = _text + " " + extraText; }
                
            }
            else {
                _text = "Ok";
            }
        }

        public void WriteValues()
        {
            // If HandleError returns, the document is still written, containing no result
            // elements.
            if (this._rvList.Count == 0)
            {
                Globals.HandleError("No channels in XML result", false);
            }
            using (XmlWriter writer = XmlWriter.Create(this._sb, this._settings))
            {
                writer.WriteStartDocument();
                writer.WriteStartElement("prtg");

                foreach (ReturnValue rv in this._rvList)
                {
                    // Each result contains Channel and Unit (plus CustomUnit for Custom), then
                    // optional size, mode and display elements, then Float, an optional
                    // DecimalMode, and Value.
                    writer.WriteStartElement("result");

                    writer.WriteStartElement("Channel");
                    writer.WriteValue(rv.channel);
                    writer.WriteEndElement();

                    //unit custom
                    if (rv.unit == eUnit.Custom)
                    {
                        writer.WriteStartElement("Unit");
                        writer.WriteValue(eUnit.Custom.ToString());
                        writer.WriteEndElement();


                        writer.WriteStartElement("CustomUnit");
                        writer.WriteValue(rv.customUnit);
                        writer.WriteEndElement();
                    }
                    else
                    {
                        writer.WriteStartElement("Unit");
                        writer.WriteValue(rv.unit.ToString());
                        writer.WriteEndElement();
                    }
                    

                    //size
                    if (rv.volumeSize != eVolumeSize.notset)
                    {
                        writer.WriteStartElement("VolumeSize");
                        writer.WriteValue(rv.volumeSize.ToString());
                        writer.WriteEndElement();
                    }


                    //speedsize
                    if (rv.speedSize != eSpeedSize.notset)
                    {
                        writer.WriteStartElement("SpeedSize");
                        writer.WriteValue(rv.speedSize.ToString().Replace("[", "").Replace("]", ""));
                        writer.WriteEndElement();
                    }


                    //speedtime
                    if (rv.speedTime != eSpeedTime.notset)
                    {
                        writer.WriteStartElement("SpeedTime");
                        writer.WriteValue(rv.speedTime.ToString());
                        writer.WriteEndElement();
                    }

                    // These optional elements are written only when their field differs from the
                    // default used by AddValue. This keeps the output small.
                    if (rv.mode != eMode.Absolute)
                    {
                        writer.WriteStartElement("Mode");
                        writer.WriteValue(rv.mode.ToString());
                        writer.WriteEndElement();
                    }

                    if (rv.showChart != eShowChart.Yes)
                    {
                        writer.WriteStartElement("ShowChart");
                        writer.WriteValue((int)rv.showChart);
                        writer.WriteEndElement();
                    }

                    if (rv.showTable != eShowTable.Yes)
                    {
                        writer.WriteStartElement("ShowTable");
                        writer.WriteValue((int)rv.showTable);
                        writer.WriteEndElement();
                    }

                    if (rv.warning == eWarning.Yes)
                    {
                        writer.WriteStartElement("Warning");
                        writer.WriteValue((int)rv.warning);
                        writer.WriteEndElement();
                    }

                    //is integer
                    writer.WriteStartElement("Float");
                    // Float holds 0 for integer results and 1 otherwise. It mirrors the separator
                    // handling chosen in AddValue.
                    if (rv.isInteger ==true)
                    {
                        writer.WriteValue("0");
                    }
                    else
                    {
                        writer.WriteValue("1");
                    }
                    writer.WriteEndElement();

                    //decimal mode - if using a float
                    if(rv.decimalMode != eDecimalMode.NotSet)
                    {
                         writer.WriteStartElement("DecimalMode");
                        writer.WriteValue(rv.decimalMode.ToString());
                        writer.WriteEndElement();
                    }

                    //value
                    writer.WriteStartElement("Value");
                    //sometimes the script gets an exponential like 1E-21, so these dont work in xml
                    if (rv.value.Contains("E"))
                    {
                        double value;
                        // AddValue has already made the dot the decimal mark, so the value is
                        // parsed and written with the invariant culture, whatever the machine's.
                        if (double.TryParse(rv.value,System.Globalization.NumberStyles.Any,System.Globalization.CultureInfo.InvariantCulture, out value))
                        {
                            // Converting through decimal prints plain digits, so 1E-21 becomes
                            // "0.000000000000000000001". Magnitudes beyond decimal's range make
                            // the decimal constructor throw OverflowException. The converted text
                            // replaces the stored value. If parsing fails, or the exponent uses a
                            // lowercase "e", the text is written unchanged.
                            rv.value = new decimal(value).ToString(System.Globalization.CultureInfo.InvariantCulture);
                        }
                    }

                    writer.WriteValue(rv.value);

                    writer.WriteEndElement();
                    //written result
                    writer.WriteEndElement();
                }

                //write text

                writer.WriteStartElement("Text");
                // Exactly one Text element follows all results, holding whatever SetText last
                // stored.
                writer.WriteValue(_text);
                writer.WriteEndElement();


                //write prtg
                writer.WriteEndElement();
                writer.WriteEndDocument();
                // Closing flushes the writer so that the StringBuilder holds the complete document
                // before it is printed.
                writer.Close();

            }
            Console.ForegroundColor = ConsoleColor.Green;
            Console.WriteLine(this._sb.ToString());
            Console.ResetColor();
            // Ends the process with exit code 0 right after printing, so no caller code after
            // WriteValues runs.
            Environment.Exit(0);
            
        }

        /// <summary>
        /// Only the exception's Message reaches the output. The stack trace and inner exceptions
        /// are dropped.
        /// </summary>
        public void WriteError(Exception ex)
        {
            WriteError(ex.Message);
       
        }


           /// <summary>
           /// Writes a document containing only lowercase error and text elements, without any
           /// stored results or Text. Unlike WriteValues, it leaves the console color alone and
           /// does not exit the process, so the caller continues afterwards.
           /// </summary>
           public void WriteError(String  message)
        {
            using (XmlWriter writer = XmlWriter.Create(this._sb, this._settings))
            {
                writer.WriteStartDocument();
                writer.WriteStartElement("prtg");
                writer.WriteStartElement("error");
                writer.WriteValue("1");  //notice ALWAYS value 1
                writer.WriteEndElement();
                writer.WriteStartElement("text");
                writer.WriteValue(message);
                writer.WriteEndElement();

                writer.WriteEndElement();

                writer.WriteEndDocument();
                writer.Close();

            }
            Console.WriteLine(this._sb.ToString());
        }



    }
}
