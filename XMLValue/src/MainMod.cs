/*
 * Reads one value out of an XML document, taken from a local file or fetched over HTTP, and writes
 * it to the console as a "value:message" line. Main first parses the command-line switches into
 * the static fields. GetXMLDoc then either loads the file and evaluates it on the spot, or
 * subscribes xmlReceived to ReadXML's WebResult event and starts a request whose reply arrives on
 * another thread. ReadXmlDoc builds a namespace-aware XPath query from the node name and picks one
 * of four modes: occurrence count, child count, sibling count, or text/attribute value. ExitToPRTG
 * cleans the result and formats the output line.
 */
using XMLValue.My;

using CustomSensors;
using System;
using Microsoft.VisualBasic;
using System.Linq;
using Microsoft.VisualBasic.CompilerServices;
using Globals = CustomSensors.Globals;

namespace XMLValue
{
    static class MainMod
    {
        /// <summary>
        /// Stays null unless -u is given; Operators.CompareString treats null as equal to "", so
        /// the help check below still works when it is unset.
        /// </summary>
        private static string _url;
        /// <summary>
        /// The node name as typed, with ':' turned into '.', saved before the "//" prefix is added;
        /// it is the name shown in every result and error message.
        /// </summary>
        private static string _orgName;
        private static string _ProxyServer = "";
        private static string _ProxyUser = "";
        private static string _ProxyPassword = "";

        /// <summary>
        /// One shared instance; its WebResult event is subscribed only on the HTTP path.
        /// </summary>
        private static ReadXML _readXML = new ReadXML();
        private static bool _ssl3 = false;
        private static bool _useContentType = true;
        private static string _nodeName = "";
        /// <summary>
        /// Mode switches; ReadXmlDoc tests -c first, then -cc, then -cs, so -c wins when several
        /// are given and -cc beats -cs.
        /// </summary>
        private static bool _count = false;
        private static bool _countChildNodes = false;
        private static bool _countSiblings = false;
        private static bool _removeNamespaces = false;
        private static string _customMessage = "";
        /// <summary>
        /// Seconds to wait for the server; 0, whether unset or unparsable, is turned into 15 after
        /// parsing.
        /// </summary>
        private static int _timeOut = 0;
        /// <summary>
        /// Each character in this string is removed from the result on its own, so "-rc=,." strips
        /// both commas and dots.
        /// </summary>
        private static string _removeChars = "";
        private static string _xmlFile = "";
        private static string _xmlOutputFile = "";
        /// <summary>
        /// When true, the progress lines ("Sending request", "Reply received" and so on) are not
        /// written, leaving only the result line on the console.
        /// </summary>
        private static bool _runByService = Globals.RunByService();
        private static string _username = "";
        private static string _password = "";

        [STAThread]
        public static void Main()
        {
            // Errors from parsing, from reading the file or from starting the request land here;
            // errors from the HTTP reply come later through xmlReceived, because the request runs
            // on its own thread.
            try
            {
                GetCommandLineInput();
                GetXMLDoc();
            }
            catch (Exception ex)
            {
                Globals.HandleError(ex);
            }
        }

        private static void GetCommandLineInput()
        {
            var CommandLine = MyProject.Application.CommandLineArgs;

            if (CommandLine is null)
            {
                ShowHelp();
            }

            foreach (var arg in CommandLine)
            {
                // Switches are matched in lower case, but every value is cut from the original
                // arg, so URLs, names and passwords keep their case.
                string larg = arg.ToLower();
                // CompareString with false does a binary comparison and returns 0 only on an exact
                // match.
                if (Operators.CompareString(larg, "-c", false) == 0)
                {
                    _count = true;
                }
                else if (Operators.CompareString(larg, "-cc", false) == 0)
                {
                    _countChildNodes = true;
                }
                else if (Operators.CompareString(larg, "-cs", false) == 0)
                {
                    _countSiblings = true;
                }
                else if (Operators.CompareString(larg, "-rn", false) == 0)
                {
                    _removeNamespaces = true;
                }

                else if (Operators.CompareString(larg, "-ssl3", false) == 0)
                {
                    _ssl3 = true;
                }

                else if (Operators.CompareString(larg, "-nct", false) == 0)
                {
                    _useContentType = false;
                }
                else
                {
                    // Valued switches with a 3-character prefix; the length test skips a bare
                    // prefix such as "-u=" that carries no value. Example: "-n=Item" gives s3
                    // "-n=" and sets _nodeName to "Item".
                    if (arg.Length > 3)
                    {
                        string s3 = arg.ToLower().Substring(0, 3);
                        if (Operators.CompareString(s3, "-u:", false) == 0 || Operators.CompareString(s3, "-u=", false) == 0)
                        {
                            _url = arg.Substring(3);
                        }

                        else if (Operators.CompareString(s3, "-n:", false) == 0 || Operators.CompareString(s3, "-n=", false) == 0)
                        {
                            _nodeName = arg.Substring(3);
                        }

                        else if (Operators.CompareString(s3, "-t:", false) == 0 || Operators.CompareString(s3, "-t=", false) == 0)
                        {
                            // TryParse leaves 0 on bad input such as "-t=abc", and the default of
                            // 15 then replaces it below.
                            int.TryParse(arg.Substring(3), out _timeOut);
                        }

                        else if (Operators.CompareString(s3, "-f:", false) == 0 || Operators.CompareString(s3, "-f=", false) == 0)
                        {
                            _xmlFile = arg.Substring(3);
                        }

                    }

                    // Each arg is also checked against the 4-character prefixes. The two groups
                    // cannot both match, because the third character is ':' or '=' in every
                    // 3-character prefix and a letter in every 4-character one.
                    if (arg.Length > 4)
                    {
                        string s4 = arg.ToLower().Substring(0, 4);
                        if (Operators.CompareString(s4, "-ps:", false) == 0 || Operators.CompareString(s4, "-ps=", false) == 0)
                        {
                            _ProxyServer = arg.Substring(4);
                        }

                        else if (Operators.CompareString(s4, "-pu:", false) == 0 || Operators.CompareString(s4, "-pu=", false) == 0)
                        {
                            _ProxyUser = arg.Substring(4);
                        }

                        else if (Operators.CompareString(s4, "-pp:", false) == 0 || Operators.CompareString(s4, "-pp=", false) == 0)
                        {
                            _ProxyPassword = arg.Substring(4);
                        }

                        else if (Operators.CompareString(s4, "-rc:", false) == 0 || Operators.CompareString(s4, "-rc=", false) == 0)
                        {
                            // Example: "-rc=," sets _removeChars to "," so that "1,234" is written
                            // as "1234".
                            _removeChars = arg.Substring(4);
                        }

                        else if (Operators.CompareString(s4, "-cm:", false) == 0 || Operators.CompareString(s4, "-cm=", false) == 0)
                        {
                            _customMessage = arg.Substring(4);
                        }
                        else if (Operators.CompareString(s4, "-un:", false) == 0 || Operators.CompareString(s4, "-un=", false) == 0)
                        {
                            _username = arg.Substring(4);
                        }
                        else if (Operators.CompareString(s4, "-pw:", false) == 0 || Operators.CompareString(s4, "-pw=", false) == 0)
                        {
                            _password = arg.Substring(4);
                        }

                        else if (Operators.CompareString(s4, "-xo:", false) == 0 || Operators.CompareString(s4, "-xo=", false) == 0)
                        {
                            _xmlOutputFile = arg.Substring(4);
                        }


                    }
                }
            }

            // check if all parameters are available
            if (Operators.CompareString(_url, "", false) == 0 && Operators.CompareString(_xmlFile, "", false) == 0)
            {
                // A source is needed: either a URL or a file path.
                ShowHelp();
            }
            else if (Operators.CompareString(_nodeName, "", false) == 0 && Operators.CompareString(_xmlOutputFile, "", false) == 0)
            {
                // A node name is needed unless an output file is given, since xmlReceived saves
                // the whole document in that case.
                ShowHelp();
            }

            if (_timeOut == 0)
            {
                _timeOut = 15;
            }

            // backup orgname to display back if errors occur
            _orgName = _nodeName.Replace(":", ".");

            // support for default xml namespace for //name nodes. So we add // again, next we uses substring(2)
            if (!_nodeName.StartsWith("//"))
            {
                // Example: "Item" becomes "//Item" and "a:Item" becomes "//a:Item", while "//Item"
                // is left as it is; ReadXmlDoc relies on this prefix when it cuts off the first
                // two characters.
                _nodeName = "//" + _nodeName;
            }
        }


        private static void GetXMLDoc()
        {
            // read xml file and give result back
            if (_xmlFile is not null && _xmlFile != "")
            {
                var doc = new System.Xml.XmlDocument();
                // With no resolver, external DTDs and entities are not fetched while the file
                // loads.
                doc.XmlResolver = null;
                doc.LoadXml(System.IO.File.ReadAllText(_xmlFile));
                // The file path runs the whole evaluation on this thread.
                ReadXmlDoc(doc);
            }
            // else read http request
            else
            {
                // The handler must be attached before SendRequest, because SendRequest runs a
                // memberwise clone of _readXML, and the clone copies the handler list as it stands
                // at that moment.
                _readXML.WebResult += xmlReceived;
                if (!_runByService)
                {
                    Console.WriteLine("Sending request");
                }

                // Returns as soon as the worker thread starts; the result or error reaches
                // xmlReceived on that thread.
                _readXML.SendRequest(_url, _timeOut, _ssl3, _useContentType, _username, _password, _ProxyServer, _ProxyUser, _ProxyPassword);
            }
        }

        /// <summary>
        /// Handler for ReadXML.WebResult, run on the request thread. A non-null ex means no
        /// document came back, so it is reported and nothing else is done.
        /// </summary>
        private static void xmlReceived(System.Xml.XmlDocument doc, Exception ex)
        {
            if (ex is not null)
            {
                Globals.HandleError(ex);
                return;
            }

            if (!_runByService)
            {
                Console.WriteLine("Reply received");
            }

            // With -xo the whole reply is saved instead of evaluated. If the save throws, the
            // error is reported and the code goes on to evaluate the node as usual.
            if (_xmlOutputFile.Length > 0)
            {
                try
                {
                    if (!_runByService)
                    {
                        Console.WriteLine("Writing xmlfile " + _xmlOutputFile);
                    }

                    doc.Save(_xmlOutputFile);
                    return;
                }
                catch (Exception sex)
                {
                    Globals.HandleError(sex);
                }
            }

            try
            {
                ReadXmlDoc(doc);
            }
            catch (Exception ex0)
            {
                Globals.HandleError(ex0);
            }
        }

        private static void ReadXmlDoc(System.Xml.XmlDocument doc)
        {

            // Prefix that the query name gets when the root element has a namespace; it stays ""
            // otherwise.
            string sNamespace = "";

            // first remove namespace declarations from the document if needed: only from the start
            // tag of the document element, and prefix declarations stay for the names that use them
            if (_removeNamespaces && doc.DocumentElement.Attributes.Count > 0)
            {
                // sTag is the root start tag without its closing '>'. Example: with `<r
                // xmlns="urn:x" xmlns:p="urn:p">`, the default xmlns has prefix "" and is removed
                // by text replacement, while xmlns:p is kept, giving `<r xmlns:p="urn:p"`.
                string sDoc = doc.InnerXml;
                string sRoot = doc.DocumentElement.OuterXml;
                string sTag = sRoot.Substring(0, sRoot.IndexOf('>'));
                string sNewTag = sTag;

                    foreach (System.Xml.XmlAttribute attr in doc.DocumentElement.Attributes)
                        if (attr.Prefix != "xmlns")
                            sNewTag = sNewTag.Replace(" " + attr.OuterXml, "");

                    // Only the first occurrence of the old start tag in the document text is
                    // swapped, which is the root because it comes first, and the edited text is
                    // then parsed again.
                    int tagStart = sDoc.IndexOf(sTag);
                    sDoc = sDoc.Substring(0, tagStart) + sNewTag + sDoc.Substring(tagStart + sTag.Length);
                    // Kept null for the reload as well, so no external resources are fetched.
                    doc.XmlResolver = null;
                    doc.LoadXml(sDoc);
            }

            // then create namespace manager.
            var nsmgr = new System.Xml.XmlNamespaceManager(doc.NameTable);

            // Registers the root's own prefix so that names written with that prefix resolve in
            // the query.
            var n = doc.DocumentElement;
            if (n.Prefix != "")
            {
                nsmgr.AddNamespace(n.Prefix, n.GetNamespaceOfPrefix(n.Prefix));
            }

            // and every prefix declared on it, for node names given with their prefix
            foreach (System.Xml.XmlAttribute attr in n.Attributes)
                if (attr.Prefix == "xmlns")
                    nsmgr.AddNamespace(attr.LocalName, attr.Value);

            // XPath 1.0 has no default namespace, so a root in a default namespace gets a prefix
            // here. Example: `<r xmlns="urn:x">` returns prefix "", which is replaced by "foo" and
            // mapped to urn:x.
            if (doc.DocumentElement.NamespaceURI != "")
            {
                sNamespace = doc.DocumentElement.GetPrefixOfNamespace(doc.DocumentElement.NamespaceURI);
                if (Operators.CompareString(sNamespace, "", false) == 0)
                {
                    sNamespace = "foo";
                }

                nsmgr.AddNamespace(sNamespace, doc.DocumentElement.NamespaceURI);
            }


            // work around for declaring default namespaces
            // replaces //name 
            // with     //namespace:name
            // a name with its own prefix stays as it is
            var names = _nodeName.Split(' ');
            // Example: "//Item Id" splits into "//Item" and "Id", and with sNamespace "foo" the
            // first part becomes "//foo:Item". Only the first part is prefixed; the second is an
            // attribute name.
            if (sNamespace != "" && !names[0].Contains(":"))
            {
                names[0] = "//" + sNamespace + ":" + names[0].Substring(2);
            }

            // Now try to find the right node

            if (_count)
            {
                // The value is the number of nodes matching the query anywhere in the document.
                var nodes = doc.SelectNodes(names[0], nsmgr);
                if (nodes is null)
                {
                    ExitToPRTG(true, true, "");
                }
                else
                {
                    ExitToPRTG(false, true,Conversions.ToString(nodes.Count));
                }

            }
            else if (_countChildNodes || _countSiblings)
            {
                // Only the first match is used; -cc takes precedence over -cs when both are set.
                var node = doc.SelectSingleNode(names[0], nsmgr);
                if (node is null)
                {
                    ExitToPRTG(true, true, "");
                }
                else if (_countChildNodes)
                {
                    ExitToPRTG(false, true,Conversions.ToString( node.ChildNodes.Count));
                }
                else
                {
                    // The sibling count is the parent's child count, so it includes the node
                    // itself and any text or comment children of the parent. Example: a parent
                    // with three element children gives 3.
                    ExitToPRTG(false, true,Conversions.ToString( node.ParentNode.ChildNodes.Count));
                }
            }

            else
            {
                var node = doc.SelectSingleNode(names[0], nsmgr);
                if (node is null)
                {
                    ExitToPRTG(true, true, "");
                }
                else if (names.Length == 2)
                {
                    // Two space-separated parts mean "node attribute"; a missing attribute goes
                    // down the error path. Three or more parts fall through to the InnerText
                    // branch.
                    var attribute = node.Attributes.GetNamedItem(names[1]);
                    ExitToPRTG(attribute is null, false, attribute is null ? "" : attribute.Value.Trim());
                }
                else
                {
                    // InnerText joins the text of the node and all its descendants, so a node with
                    // children yields their text run together.
                    ExitToPRTG(false, false, node.InnerText.Trim());
                }
            }
        }

        /// <summary>
        /// Cleans the value, then reports either an error through Globals.HandleError or a green
        /// result line whose part before the first ':' is the value. Only the success path sets the
        /// exit code here.
        /// </summary>
        private static void ExitToPRTG(bool isError, bool isCounter, string value)
        {
            // Replace all namespace seperators from the value. Prevents confusion with seperators.
            value = value.Replace(":", ".");
            // Remove all chars of _removeChars from the value.
            var chars = _removeChars;
            // Example: with _removeChars ",." the value "1,234.50" becomes "123450".
            int length = chars.Length;
            for (int index = 0; index < length; index++)
            {
                char c = chars[index];
                value = value.Replace(Conversions.ToString(c), "");
            }
            // Errors are reported by the saved node name, and the value is ignored.
            if (isError)
            {
                // Node not found or some kind of error prints an error
                Globals.HandleError(string.Format("Node {0} not found in xml result.", _orgName), false);
                // Returning here skips the exit code below.
                return;
            }

            Console.ForegroundColor = System.ConsoleColor.Green;

            // Special custom message is set.
            if (_customMessage != "")
            {
                // "%1" is replaced by the value. Example: -cm="There are %1 items" with value 5
                // prints "5:There are 5 items".
                Console.WriteLine(string.Format("{0}:{1}", value, _customMessage.Replace("%1", value)));
            }
            // Counter results are foreseen of additional info.
            else if (isCounter)
            {
                // The format puts argument {1} first so that the value comes first. Example: 7
                // matches of Item prints "7:Node Item occurs 7 time(s).".
                if (_count)
                {
                    // Count occurrences of the node
                    Console.WriteLine(string.Format("{1}:Node {0} occurs {1} time(s).", _orgName, value));
                }
                else if (_countChildNodes)
                {
                    // Count the number of childnodes of the node  
                    Console.WriteLine(string.Format("{1}:Node {0} has {1} childnode(s).", _orgName, value));
                }
                else if (_countSiblings)
                {
                    // Count the number of sibbeling noden of the node  
                    Console.WriteLine(string.Format("{1}:Node {0} has {1} sibbeling(s).", _orgName, value));
                }
            }
            // Last else is return the plain value
            else
            {
                // Example: value 42 for node Item prints "42:Node Item holds value 42.".
                Console.WriteLine(string.Format("{0}:Node {1} holds value {0}.", value, _orgName));
            }

            Console.ResetColor();
            // Exit code 0 marks a successful reading.
            Environment.ExitCode = 0;
        }

        /// <summary>
        /// Builds one line per switch and passes them, with a usage line and a short description of
        /// the result, to Globals.ShowHelp.
        /// </summary>
        private static void ShowHelp()
        {
                var help = new System.Collections.Generic.List<string>();
                help.Add("-u=    The url that returns the xml document.");
                help.Add("-n=    The name of the xml node to check.");
                help.Add("-t=    Optional the number of seconds to wait for a responce from the server (default = 15 sec).");
                help.Add("-un=   Optional username to authenticate the http connection.");
                help.Add("-pw=   Optional password to authenticate the http connection.");
                help.Add("-ssl3  Optional switch to allow a ssl3 connection.");
                help.Add("-nct   Optional switch to omit the content type header in the http request.");
                help.Add("-c     Optional switch to count the number of occurrences of the xml node.");
                help.Add("-cc    Optional switch to count the number of childnodes of the xml node.");
                help.Add("-cs    Optional switch to count the number of sibbelings of the xml node.");
                help.Add("-rn    Optional switch to remove namespace declarations from the xml document.");
                help.Add("-rc=   Optional the characters to remove from the xml value.");
                help.Add(".      (i.e. to remove a thousands seperator from the result use -rc=,)");
                help.Add("-cm=   Optional a custom message to be displayed.");
                help.Add(".      (i.e. -cm=\"There are %1 tickets in our ticketing system.\" where %1 will be replaced with the xml value).");
                help.Add("-ps=   Optional proxyserver to use connecting to the internet.");
                help.Add("-pu=   Optional domain\\user to connect to your proxyserver.");
                help.Add("-pp=   Optional password or passhash * to connect to your proxyserver.");
                Globals.ShowHelp("-u=http://server/path -n=nodename [-t=xx] [-un=username] [-pw=password] [-ssl3] [-nct] [-c] [-cc] [-cs] [-rc=Characters to remove] [-cm=Custom Message]", help, "The value or number of occurrences of the xml node.");

        }

    }
}
