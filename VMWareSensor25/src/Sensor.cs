/*
 * Runs once as a command-line sensor: it logs in to a vSphere server through the VimService SOAP
 * proxy and writes one PRTG-style XML result to the console. CheckCommandLineArguments fills the
 * static option fields, connect opens the session, and Main then lists VMs or hosts, reads one
 * entity's performance counters, or sums up a host's hardware health. Results build up in the
 * static sXmlInput, sXmlSummary, sErrorMessage and iExitCode fields, which many methods write.
 * Each finished path goes through PrintOutput, which logs out, prints either the collected
 * channels or an error block, and ends the process with the exit code, so code after a PrintOutput
 * call is not reached.
 */
using System;
using System.Diagnostics;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Linq;
using System.Net;
using System.Net.Security;
using System.Security.Cryptography.X509Certificates;
using System.Globalization;

namespace VMWareSensor25
{
    /// <summary>
    /// Holds the static run state that the static helpers share. It also has one instance that owns
    /// the service content and the inventory helpers that read it.
    /// </summary>
    class Sensor
    {
        // declare datetime variable to keep track of start time
        private static DateTime startTime = DateTime.Now;
        /// <summary>
        /// Switches LogMessageToFile on; while it is false, the log calls in Main and
        /// printEntityCounters write nothing.
        /// </summary>
        private static bool debug = false;

        // declare object for services to interact with the vSphere server

        private static VMWare.VimService.VimService _service;

        /// <summary>
        /// Refers to the ServiceInstance managed object by its fixed type and value; connect fills
        /// both in, and printEntityCounters passes it to CurrentTime.
        /// </summary>
        protected VMWare.VimService.ManagedObjectReference _svcRef =
                          new VMWare.VimService.ManagedObjectReference();

        /// <summary>
        /// Set once in connect before login; its sessionManager, perfManager, propertyCollector,
        /// rootFolder and about fields are read by the instance methods.
        /// </summary>
        protected VMWare.VimService.ServiceContent _sic;

        // declare object variable to keep track of session on the vSphere server

        VMWare.VimService.UserSession _session;
        
        // Arguments
        private static string _user = string.Empty;
        private static string _password = string.Empty;
        private static string _url = string.Empty;
        /// <summary>
        /// Holds the mode switch as typed, "-l=", "-h", "-m=" or "-o="; Main turns "-o=" into "-m="
        /// once the UUID has been resolved to a MOID.
        /// </summary>
        private static string _option = string.Empty;
        /// <summary>
        /// Holds the target MOID from -m=, or the UUID from -o= until Main replaces it; with -h and
        /// no MOID, Main fills it from getHostMOID.
        /// </summary>
        private static string _moid = string.Empty;
        /// <summary>
        /// Holds "ignore", "warn" or "error" after parsing, or any other text given with -a=. It
        /// decides how a stopped VM is reported, how unknown health keys are counted, and whether
        /// every performance channel carries a warning tag.
        /// </summary>
        private static string _alarm = string.Empty;
        /// <summary>
        /// Set by -v; only a fully healthy host result then lists the names of the good elements in
        /// its summary.
        /// </summary>
        private static bool _verbose = false;
        /// <summary>
        /// Set by -c; Main then stops right after login.
        /// </summary>
        private static bool _check = false;
        /// <summary>
        /// Holds the number from -i=, or 20 by default. It is passed to the server as the
        /// performance interval id, both for finding metrics and for the sample query.
        /// </summary>
        private static int _interval = 20;

        /// <summary>
        /// Holds the option prefix of the argument being parsed, three characters such as "-u=" or
        /// two for switches such as "-v".
        /// </summary>
        private static string casetype = string.Empty;

        // Declare xmlString variable for storing performancedata
        private static string sXmlInput = "<prtg>" + Environment.NewLine;
        /// <summary>
        /// Holds the text for the &lt;text&gt; element of a successful result; PrintOutput escapes
        /// &lt; and &gt; in it and uses it only for exit codes below 2.
        /// </summary>
        private static string sXmlSummary = "OK";
   
        //Declare exitcode (default = 0)
        private static int iExitCode = 0;
        /// <summary>
        /// Scratch MOID that printEntityCounters and handlePowerOffState compare with _moid; it is
        /// separate from the target itself.
        /// </summary>
        private static string moid = string.Empty;
        /// <summary>
        /// Holds the value of -l=, which must be "vm" or "host"; anything else shows the version
        /// text.
        /// </summary>
        private static string _VMorHost = string.Empty;
        /// <summary>
        /// Holds the text of the error block; PrintOutput prints it only when the exit code is 2 or
        /// more.
        /// </summary>
        private static string sErrorMessage = string.Empty;
        /// <summary>
        /// the stats that want to be recieved from the host
        /// </summary>
        private static String[] stats = {"cpu", "datastore", "datastore",
                                         "disk", "disk", "disk",
                                         "mem", "mem", "power",
                                         "net", "net", "net", "mem","mem"};
        /// <summary>
        /// The counter-codes for the -l --list, create a special list,
        /// these strings must match to the stats Array
        /// </summary>
        private static String[] types = {  "usage",  "totalReadLatency",  "totalWriteLatency",
                                          "write", "read",  "usage",
                                          "active", "consumed", "power",
                                          "usage", "received", "transmitted","swapused","vmmemctl"};

        /// <summary>
        /// Entry point method to the sensor program.
        /// </summary>
        /// <param name="args">the arguments this program has to hande.</param>
        static void Main(String[] args)
        {
            // Parsing runs before any connection, so a missing user, password, server or mode ends
            // the run with an error block before any server call.
            CheckCommandLineArguments(args);
           
            // Any exception thrown below, including those rethrown by getProperties, ends up here
            // and is reported as exit code 3 with the exception's message.
            try
            {
                // One instance is needed because connect, the inventory helpers and
                // printEntityCounters are instance methods that read _sic.
                Sensor service = new Sensor();
                service.LogMessageToFile("instantiated");
                service.connect(_url,
                                _user,
                                _password);
                service.LogMessageToFile("Connected");
                if(_check)
                { 
                    // With -c the run stops right after a successful login. The result is exit
                    // code 1 with the default "OK" text, so it confirms that the credentials and
                    // the server address work.
                    PrintOutput(1);
                }

                if (_option.Equals("-o="))
                {
                    // -o= carries a UUID. It is swapped for the MOID found by scanning every VM
                    // and host, or for "notFound", and the run then goes on as if -m= had been
                    // given.
                    _moid = service.getMoIDfromUUID(_moid);
                    _option = "-m=";
                }

                if (_option.Equals("-l="))
                {
                        if (_VMorHost.Equals("vm"))
                        {
                            // Entity types are passed as the enum names "VirtualMachine" and
                            // "HostSystem", the same strings that printEntityCounters and the
                            // inventory search compare against.
                            service.printListofVMOrHostNames(VMWare.VimService.ManagedEntityType.VirtualMachine.ToString());
                        }
                        else if (_VMorHost.Equals("host"))
                        {
                            service.printListofVMOrHostNames(VMWare.VimService.ManagedEntityType.HostSystem.ToString());
                        }
                        else
                        {
                            ShowHelp();
                        }
                }
                else if (_option.Equals("-h"))
                {
                    // Only with -h may the MOID be left out. getHostMOID then takes the first
                    // host, and only on a server whose product name starts with "VMware ESX".
                    if (string.IsNullOrEmpty(_moid))
                        _moid = service.getHostMOID();
                    // health = true sends the matched host to processHealthState instead of
                    // reading counter samples.
                    service.printEntityCounters(VMWare.VimService.ManagedEntityType.HostSystem.ToString(), true);
                }
                else if (_option.Equals("-m="))
                {
                    if (string.IsNullOrEmpty(_moid))
                    {
                        iExitCode = 2;
                        sErrorMessage = "MOID should not be empty";
                        PrintOutput(iExitCode);
                    }
                    else
                    {
                        // A MOID that starts or ends with "host" is treated as a host.
                        // printEntityCounters never returns normally, since each of its paths ends
                        // in PrintOutput, so the VirtualMachine query below runs only for other
                        // MOIDs.
                        if (_moid.StartsWith("host") || _moid.EndsWith("host"))
                        {
                            service.printEntityCounters(VMWare.VimService.ManagedEntityType.HostSystem.ToString(), false);
                        }
                        service.printEntityCounters(VMWare.VimService.ManagedEntityType.VirtualMachine.ToString(), false);
                    }
                   
                }
            }
            catch (Exception ex)
            {
                // Exit code 3 sets an unexpected exception apart from the checked errors, which
                // use 2.
                iExitCode = 3;
                sErrorMessage = ex.Message;
                PrintOutput(iExitCode);
            }
        }

        /// <summary>
        /// Prints the version information in the console and exits
        /// </summary>
        static void ShowHelp()
        {
            // The version details come from the file version resource of the running assembly.
            FileVersionInfo fvi = FileVersionInfo.GetVersionInfo(System.Reflection.Assembly.GetExecutingAssembly().Location);
            string helpTxt = "Usage:" + Environment.NewLine + Environment.NewLine +
                fvi.FileDescription +
                " -s=<Name/IP address of vCenter/ESX(i) Server>   -h|-l=<vm/host>|-m=<MOID of vm/Host> [-i=<int>] -u=<username>   -p=<password>" +
                Environment.NewLine + Environment.NewLine +
                "-s=\tName or IP of the computer running vCenter/ESX(i) server." +
                Environment.NewLine + Environment.NewLine +
                "-h\t  To get the host(VMware ESX(i) server) healthState" +
                Environment.NewLine + Environment.NewLine +
                "-l=\t 'vm' to get the list of virtual machines running on VCenter/ESX(i) server" +
                 Environment.NewLine + "\t\tor 'host' to get the list of hosts running on VCenter/ESX(i) server" +
                Environment.NewLine + Environment.NewLine +
                "-m=\tMOID of the virtual machine/Host to get the statistics running on vCenter/ESX(i) server " +
                Environment.NewLine +
                "-o=\tUUID of the virtual machine/Host to get the statistics running on vCenter/ESX(i) 4.x server," +
                Environment.NewLine +
                "\t\t!!!this can take much longer to run than using the MoID, just for backward-compatibility with old sensors!!!"+
                Environment.NewLine +
                "-u=\tUsername of the user account that has access to the computer running vCenter/ESX(i) server" +
                Environment.NewLine +
                "-p=\tPassword of the user account that has access to the computer running vCenter/ESX(i) server" +
                Environment.NewLine + Environment.NewLine +
                "optional parameters:" +
                Environment.NewLine +
                "-a=\tAlarmhandling if a virtual machine is powered off, defaults to 'ignore' valid values are 'ignore', 'warn' or 'error'" +
                Environment.NewLine +
                "-i=\tInterval for retrieving performancedata, defaults to 20 sec" +
                Environment.NewLine +
                "-v\tto set the healthstate-result to verbose, returns the names of all good sensors" +
                Environment.NewLine + Environment.NewLine +
                "Returns:" +
                Environment.NewLine +
                "Various channels of Virtual machine/Host running on vCenter/ESX(i) server";

            string usage = helpTxt.Replace("\t", "      ");
            string sVersionString = String.Format("{0} {1}.{2}.{3}" + 
                                          Environment.NewLine + "{4}" + 
                                          Environment.NewLine + "{5}",
                fvi.FileDescription, fvi.ProductMajorPart, fvi.ProductMinorPart, fvi.ProductBuildPart, fvi.Comments, fvi.LegalCopyright);

            Console.WriteLine(sVersionString);
            Environment.Exit(1);
        }
        /// <summary>
        /// Runs for the -t switch and prints a fixed set of character pairs, then exits with code
        /// 1.
        /// </summary>
        private static void PrintTest()
        {
            string helpTxt = "Ae\tÄ, ae\tä, Oe\tÖ, oe\tö, Ue\tÜ, ue\tü, ss\tß, at\t@, eur\t€ ";
            // Each ", " becomes a line break and each tab becomes six spaces, so every pair prints
            // on its own line.
            string usage = helpTxt.Replace("\t", "      ").Replace(", ", Environment.NewLine);
  
            Console.WriteLine(usage);
            Environment.Exit(1);
        }
        /// <summary>
        /// Returns the MOID of the first host in the inventory when the server's product name
        /// starts with "VMware ESX"; for any other product it ends the run with exit code 2. An
        /// inventory without hosts makes entities[0] throw, and Main reports that with exit code 3.
        /// </summary>
        private String getHostMOID()
        {
            string moId = "";
            if (_sic.about.name.StartsWith("VMware ESX"))
            {
                ArrayList entities = GetDecendentMoRefs(null,
                 VMWare.VimService.ManagedEntityType.HostSystem.ToString());
                VMWare.VimService.ManagedObjectReference entity = (VMWare.VimService.ManagedObjectReference)((object[])entities[0])[0];
                moId = entity.Value;
            }
            else
            {
                sErrorMessage = "This command line works for ESX or ESXi server, you're expected to provide a ESX/ESXi 4.x or 5.x server ip address/name.";
                iExitCode = 2;
                PrintOutput(iExitCode);
            }
            return moId;
        }

        /// <summary>
        /// Resolves the wanted counters to the server's counter ids and finds the entity whose MOID
        /// is _moid. It asks which metrics that entity offers, then either hands a host to
        /// processHealthState (health true) or queries one sample per metric and turns the values
        /// into channels. When no sample comes back, the power or connection state decides between
        /// zeroed channels and an error. Each path ends in PrintOutput.
        /// </summary>
        private void printEntityCounters(string entityType,bool health)
        {
            int counterid;
            string powerState = "";
            Dictionary<string, VMWare.VimService.ManagedObjectReference> hmCounters = new Dictionary<string,VMWare.VimService.ManagedObjectReference>();
            VMWare.VimService.ManagedObjectReference svcRef = _sic.perfManager;

            // Reads the server's full counter catalog; each PerfCounterInfo carries a numeric key,
            // a group key, a name key, a rollup type and a unit key.
            VMWare.VimService.PerfCounterInfo[] pciArr = (VMWare.VimService.PerfCounterInfo[])
            getObjectProperty(svcRef, "perfCounter");

            // pcKeys maps each counter id to "group.name", for example "mem.active"; unitKeys maps
            // the same id to the unit key, such as "kiloBytes". Both hold only the wanted
            // counters.
            Hashtable pcKeys = new Hashtable();
            Hashtable unitKeys = new Hashtable();

            LogMessageToFile("PrintEntityCounters_initialisedPerfCounters");

            // stats and types are read as pairs by index, so stats[1] with types[1] asks for
            // "datastore.totalReadLatency"; reordering one array without the other changes which
            // counters are wanted.
            for (int g = 0; g < stats.Length; g++ )
            {
                for (int h = 0; h < pciArr.Length; h++)
                {
                    if ((stats[g] == pciArr[h].groupInfo.key)
                        && (types[g] == pciArr[h].nameInfo.key)
                        && pciArr[h].rollupType.ToString()=="average")
                    {
                        // The power counter is skipped for virtual machines, so only hosts can get
                        // a Power channel.
                        if (!(entityType.Equals("VirtualMachine") && stats[g] == "power"))
                        {
                            VMWare.VimService.PerfCounterInfo pci = pciArr[h];
                            counterid = pci.key;
                            pcKeys.Add(counterid, pci.groupInfo.key + "." + pci.nameInfo.key);
                            unitKeys.Add(counterid, pci.unitInfo.key);
                        }
                    }
                }
            }

            LogMessageToFile("PrintEntityCounters_collectedPerfByIDAndUnits");

            VMWare.VimService.ManagedObjectReference entity = null;
            // Lists every entity of the type across the whole inventory; each item is an object[]
            // holding the reference and the name.
            ArrayList entities = GetDecendentMoRefs(null, entityType);
            if (entities != null && entities.Count > 0)
            {
                for (int i = 0; i < entities.Count; i++)
                {
                     entity = (VMWare.VimService.ManagedObjectReference)((object[])entities[i])[0];
                     // Only the entity with the given MOID is queried; with -h and no MOID that is
                     // the host that getHostMOID returned.
                     if (_moid != null && _moid.Length > 0 && _moid != entity.Value)
                         continue;

                    DateTime t = _service.CurrentTime(_svcRef);
                    // The window covers the last -i= seconds of server time (default 20), which
                    // matches the interval id used below.
                    DateTime t2 = t.Subtract(new TimeSpan(0, 0, _interval));

                    LogMessageToFile("PrintEntityCounters_retrievedServerTime");

                    int intervalId = _interval;

                    // Asks which metric ids, each a counter id plus an instance, the entity offers
                    // for interval id intervalId. The list is not narrowed to the wanted counters;
                    // the loop further down keeps only the ids found in pcKeys.
                    VMWare.VimService.PerfMetricId[] pmis =  _service.QueryAvailablePerfMetric(
                                                              svcRef, entity, t2, false,
                                                              t, false, intervalId,true);

                    LogMessageToFile("PrintEntityCounters_retrievedAvailablePerfMetrics");

                    // An empty list means the entity has nothing to report at this interval, which
                    // the else branch at the end handles.
                    if (pmis != null && pmis.Length > 0)
                    {
                        VMWare.VimService.PerfQuerySpec qSpec = new VMWare.VimService.PerfQuerySpec();
                        qSpec.metricId = pmis;
                        // One sample per metric is enough, so each returned series normally holds
                        // a single value.
                        qSpec.maxSample = 1;
                        // The ...Specified flags are set because the SOAP proxy sends an optional
                        // value field only when its Specified flag is true.
                        qSpec.maxSampleSpecified = true;
                        qSpec.intervalId = intervalId;
                        qSpec.intervalIdSpecified = true;

                        VMWare.VimService.PerfQuerySpec[] qSpecs = new VMWare.VimService.PerfQuerySpec[] { qSpec };

                        // HostSystem takes the MOID from the entity itself, so the moid == _moid
                        // check only lets an entity through when it is the requested one.
                        if (!(entity is null))
                        {
                            if (entityType.Equals("HostSystem"))
                            {
                                qSpec.entity = entity;
                                moid = entity.Value;    
                            }
                            else
                            {
                                qSpec.entity = entity;
                                moid = _moid;
                            }
                            if (moid == _moid && qSpec.entity != null)
                            {
                                if (health)
                                    processHealthState(qSpec);
                                else
                                {
                                    // The query covers every available metric of the entity in one
                                    // call.
                                    VMWare.VimService.PerfEntityMetricBase[] vals = _service.QueryPerf(svcRef, qSpecs);
                                    if (vals != null && vals.Length > 0)
                                    {
                                        for (int j = 0; j < vals.Length; j++)
                                        {
                                            // The cast expects the normal, non-CSV result form,
                                            // which is used when the spec sets no format.
                                            VMWare.VimService.PerfEntityMetric pem = (VMWare.VimService.PerfEntityMetric)vals[j];
                                            VMWare.VimService.PerfMetricSeries[] pms = pem.value;

                                            if (pms != null)
                                            {
                                                Dictionary<string, string> channels = new Dictionary<string, string>();

                                                // For each wanted counter, the loop takes the first
                                                // series whose counter id matches. When a counter
                                                // has several instances, for example per disk or per
                                                // network card, only the first series found is used.
                                                foreach (DictionaryEntry pair in pcKeys)
                                                {
                                                    bool found = false;
                                                    for (int vi = 0; vi < pms.Length; ++vi)
                                                    {
                                                        // Counter values come back as integer series, so the
                                                        // cast to PerfMetricIntSeries is needed to reach the
                                                        // raw long values.
                                                        VMWare.VimService.PerfMetricIntSeries val = (VMWare.VimService.PerfMetricIntSeries)pms[vi];
                                                        long[] longs = val.value;

                                                        for (int v = 0; v < longs.Length; ++v)
                                                        {
                                                            VMWare.VimService.PerfMetricId id = val.id;
                                                            string instance = id.instance;
                                                            string value = longs[v].ToString();
                                                            counterid = val.id.counterId;
                                                            if (Convert.ToInt32(pair.Key) == counterid)
                                                            {
                                                                found = true;

                                                                // Turns "group.name" into the display label used as
                                                                // the channel name.
                                                                String perfCounterUnitStr = getPerformenceCounter(pcKeys[counterid].ToString());
                                                                LogMessageToFile("PrintEntityCounters_retrievedDedicatedPerformanceCounter");

                                                                // A counter without a label keeps its "group.name"
                                                                // key as the channel name.
                                                                if (perfCounterUnitStr == null)
                                                                {
                                                                    perfCounterUnitStr = pcKeys[counterid].ToString();
                                                                }
                                                                int isFloat;
                                                                // CPU usage is not taken from the sample. It is
                                                                // recomputed from the summary's quick stats as a
                                                                // percentage of the entity's capacity.
                                                                if (pair.Value.ToString() == "cpu.usage")
                                                                {
                                                                    double numCpu = 0;
                                                                    double CPUusage = 0;
                                                                    if (entityType.Equals("VirtualMachine"))
                                                                    {
                                                                        VMWare.VimService.ManagedObjectReference vmEntity = qSpec.entity;
                                                                        VMWare.VimService.VirtualMachineSummary vmSummary = (VMWare.VimService.VirtualMachineSummary)getProperties(vmEntity, new string[] { "summary" })[0];

                                                                        // overallCpuUsage and maxCpuUsage are both in MHz,
                                                                        // so their ratio is a percentage: 1000 MHz used of
                                                                        // 4000 MHz gives 1000 / (4000 / 100) = 25.
                                                                        CPUusage = Convert.ToInt32(vmSummary.quickStats.overallCpuUsage);
                                                                        numCpu = Convert.ToInt32(vmSummary.runtime.maxCpuUsage);
                                                                        // When maxCpuUsage is 0, the capacity is the vCPU
                                                                        // count times the host core speed, for example 2 ×
                                                                        // 2500 MHz = 5000 MHz.
                                                                        if (numCpu == 0)
                                                                        {
                                                                            double numCore = Convert.ToInt32(vmSummary.config.numCpu);
                                                                            VMWare.VimService.ManagedObjectReference hEntity = vmSummary.runtime.host;
                                                                            object[] val3 = getProperties(hEntity, new string[] { "summary.hardware.cpuMhz" });
                                                                            double hmhz = Convert.ToInt32(val3[0]);
                                                                            numCpu = numCore * hmhz;
                                                                        }
                                                                        LogMessageToFile("PrintEntityCounters_calculatedCpuUsage");
                                                                    }
                                                                    else if (entityType.Equals("HostSystem"))
                                                                    {
                                                                        VMWare.VimService.ManagedObjectReference hEntity = qSpec.entity;
                                                                        VMWare.VimService.HostListSummary hSummary = (VMWare.VimService.HostListSummary)getProperties(hEntity, new string[] { "summary" })[0];
                                                                        int hmhz = Convert.ToInt32(hSummary.hardware.cpuMhz);
                                                                        int hnumcpuCores = Convert.ToInt32(hSummary.hardware.numCpuCores);
                                                                        // A host's capacity is core speed times physical
                                                                        // cores, for example 2500 MHz × 8 = 20000 MHz, so
                                                                        // 5000 MHz in use gives 25.
                                                                        numCpu = hmhz * hnumcpuCores;

                                                                        CPUusage = Convert.ToInt32(hSummary.quickStats.overallCpuUsage);
                                                                    }
                                                                    else
                                                                        numCpu = longs[v];

                                                                    double time = CPUusage / ((numCpu) / 100);
                                                                    time = Math.Round(time, 2);

                                                                    // The value is rounded to two places and formatted
                                                                    // with en-US culture, so the decimal separator is a
                                                                    // point, as in 12.35, whatever the machine's locale.
                                                                    // isFloat 1 marks it as a decimal channel.
                                                                    value = time.ToString(new CultureInfo("en-US"));
                                                                    isFloat = 1;
                                                                }
                                                                else
                                                                {
                                                                    // All other counters are passed on as raw integers
                                                                    // with isFloat 0; translateUnits scales some of
                                                                    // them.
                                                                    value = longs[v].ToString();
                                                                    isFloat = 0;
                                                                }

                                                                // Adds one <result> block for this counter to
                                                                // channels, keyed by its channel name.
                                                                channels = translateUnits(channels, perfCounterUnitStr, (string)unitKeys[counterid]
                                                                                         , value, isFloat);
                                                                LogMessageToFile("PrintEntityCounters_translatedUnits");

                                                                // After the first match, the search moves on to the
                                                                // next wanted counter, so each counter gives at most
                                                                // one channel.
                                                                break;
                                                            }
                                                        }
                                                        if (found)
                                                            break;
                                                    }

                                                }
                                                // Writes CPU usage first and the rest after it; if
                                                // there is no CPU usage channel, the run ends with
                                                // exit code 2.
                                                ConstructXMLTree(channels);
                                                LogMessageToFile("PrintEntityCounters_constructedXmlTree");
                                            }
                                        }
                                        // Exit code 0 holds even when _alarm is "warn"; that
                                        // setting only adds a warning tag to each channel.
                                        iExitCode = 0;
                                        PrintOutput(iExitCode);
                                    }
                                    else
                                    {
                                        // No sample came back at all, so the power or connection
                                        // state decides whether the entity is simply stopped or
                                        // whether this is an error.
                                        bool isPoweredOff = false;
                                        bool isSuspended = false;
                                        if (entityType.Equals(VMWare.VimService.ManagedEntityType.VirtualMachine.ToString()))
                                        {
                                            VMWare.VimService.ManagedObjectReference vmEntity = qSpec.entity;
                                            VMWare.VimService.VirtualMachineSummary vmSummary = (VMWare.VimService.VirtualMachineSummary)getProperties(vmEntity, new string[] { "summary" })[0];

                                            powerState = Convert.ToString(vmSummary.runtime.powerState);
                                            isPoweredOff = powerState.Equals(VMWare.VimService.VirtualMachinePowerState.poweredOff.ToString());
                                            isSuspended = powerState.Equals(VMWare.VimService.VirtualMachinePowerState.suspended.ToString());


                                        }
                                        else if (entityType.Equals(VMWare.VimService.ManagedEntityType.HostSystem.ToString()))
                                        {
                                            VMWare.VimService.ManagedObjectReference hEntity = qSpec.entity;
                                            VMWare.VimService.HostListSummary hSummary = (VMWare.VimService.HostListSummary)getProperties(hEntity, new string[] { "summary" })[0];
                                            powerState = Convert.ToString(hSummary.runtime.connectionState);
                                            // On this path a host counts as off only when it is
                                            // notResponding.
                                            if (powerState.Equals(VMWare.VimService.HostSystemConnectionState.notResponding.ToString()))
                                                isPoweredOff = true;

                                        }
                                        if (isPoweredOff || isSuspended)
                                        {
                                            // The state string is passed on, so
                                            // handlePowerOffState does not read a VM's summary
                                            // again when the state is poweredOff or suspended.
                                            handlePowerOffState(entity, pmis, intervalId,entityType,powerState);
                                        }
                                        else
                                        {
                                            sErrorMessage = "Performance statistics not available for this entity!";
                                            iExitCode = 2;
                                            PrintOutput(iExitCode);
                                        }

                                    }
                                }
                            }
                        }
                    }
                    else
                    {
                        // No metric ids at all: for -h this is an error, otherwise
                        // handlePowerOffState decides. powerState is still empty here, so it reads
                        // the VM summary itself.
                        if (health)
                        {
                            sErrorMessage = "Health statistics not available for this Host!";
                            iExitCode = 2;
                            PrintOutput(iExitCode);
                        }
                        else
                        {
                            handlePowerOffState(entity, pmis, intervalId, entityType, powerState);
                        }
                    }
                }
                // Reached when no listed entity carries _moid, since a matching entity ends the
                // run on every branch above.
                iExitCode = 2;
                sErrorMessage = "No machine found with the given MOID: " + _moid;
                PrintOutput(iExitCode);
            }
            else
            {
                iExitCode = 2;
                sErrorMessage = "No machines found that are administrated from that host!";
                PrintOutput(iExitCode);
            }
        }

        /// <summary>
        /// Reports an entity that returned no performance data, and acts only when mor carries
        /// _moid; otherwise it returns without output. A VM gets a state text, a result shaped by
        /// _alarm and zeroed channels from dummyXmlForPoweredOffState. A host gets a warning with
        /// zeroed channels in maintenance mode, or else an error for not responding or powered off.
        /// Each acting path ends in PrintOutput.
        /// </summary>
        public static void handlePowerOffState(VMWare.VimService.ManagedObjectReference mor, VMWare.VimService.PerfMetricId[] Ids,int intervalID,string entityType,string powerState)
        {
            VMWare.VimService.PerfQuerySpec qSpec = new VMWare.VimService.PerfQuerySpec();
            qSpec.entity = mor;
            qSpec.metricId = Ids;
            qSpec.maxSample = 1;
            qSpec.maxSampleSpecified = true;
            qSpec.intervalId = intervalID;
            qSpec.intervalIdSpecified = true;
            if (mor != null)
            {
                bool virtualmachine=false;
                if (entityType.Equals("VirtualMachine"))
                {
                    virtualmachine = true;
                }
                    // Writes the shared moid field, which printEntityCounters also writes.
                    moid=mor.Value;
                    if (moid.Equals(_moid))
                    {

                        string warnTag = "";
                        if (virtualmachine)
                        {
                            string state = "";

                            // poweredOff and suspended come from the caller. An empty or any other
                            // state, as passed when no metric ids were found, makes this case read
                            // the VM summary.
                            switch (powerState)
                            {
                                case "poweredOff": state = "The Virtual Machine is powered Off"; break;
                                case "suspended": state = "The Virtual Machine is suspended"; break;
                                default:
                                    VMWare.VimService.ManagedObjectReference vmEntity = qSpec.entity;
                                    VMWare.VimService.VirtualMachineSummary vmSummary = (VMWare.VimService.VirtualMachineSummary)getProperties(vmEntity, new string[] { "summary" })[0];
                                    if (Convert.ToString(vmSummary.runtime.powerState).Equals(VMWare.VimService.VirtualMachinePowerState.poweredOff.ToString()))
                                    {
                                        state = "The Virtual Machine is powered Off";
                                    }
                                    else if (Convert.ToString(vmSummary.runtime.connectionState).Equals(VMWare.VimService.VirtualMachineConnectionState.disconnected.ToString()))
                                    {
                                        _alarm = "error";
                                        sErrorMessage = "The Virtual Machine is disconnected";
                                    }
                                    else
                                    {
                                        _alarm = "error";
                                        sErrorMessage = "An unknown error occured while retrieving data";
                                    }
                                    break;
                            }

                            try
                            {
                                // _alarm comes from -a=, else "warn" with -h and "ignore" otherwise.
                                // The disconnected and unknown cases above force it to "error".
                                switch (_alarm)
                                {
                                    // With "ignore" a stopped VM counts as fine: exit code 0 and a
                                    // summary such as "OK (The Virtual Machine is powered Off)".
                                    case "ignore": iExitCode = 0; sXmlSummary = "OK (" + state + ")"; break;
                                    case "warn":
                                        // With "warn" the result is exit code 1, and the warning
                                        // tag goes on the CPU usage placeholder channel.
                                        iExitCode = 1; warnTag = "<warning>1</warning>" + Environment.NewLine;
                                        sXmlSummary = state;
                                        break;
                                    // With "error" the state text becomes the error message; the
                                    // disconnected and unknown cases keep the message set above.
                                    case "error": if (state.Length > 0) sErrorMessage = state; iExitCode = 2; break;
                                }
                            }
                            catch (ArgumentOutOfRangeException Oor)
                            {
                                Environment.Exit(2);
                            }
                            // The zero channels are appended for every _alarm value, but
                            // PrintOutput shows them only when the exit code is below 2.
                            sXmlInput = sXmlInput + dummyXmlForPoweredOffState(entityType, warnTag);
                            PrintOutput(iExitCode);
                        }
                        else
                        {
                            // The host path starts as an error; only maintenance mode lowers it to
                            // a warning.
                            iExitCode = 2;
                            VMWare.VimService.ManagedObjectReference hEntity = qSpec.entity;
                            VMWare.VimService.HostListSummary hSummary = (VMWare.VimService.HostListSummary)getProperties(hEntity, new string[] { "summary" })[0];

                            // A host in maintenance mode gives exit code 1, zeroed channels with a
                            // warning on CPU usage, and a summary that names the mode.
                            if (hSummary.runtime.inMaintenanceMode == true)
                            {
                                warnTag = "<warning>1</warning>" + Environment.NewLine;
                                sXmlInput = sXmlInput + dummyXmlForPoweredOffState(entityType, warnTag);
                                sXmlSummary = "The Host is in maintenance mode";
                                iExitCode = 1;
                            }
                            else if (Convert.ToString(hSummary.runtime.connectionState).Equals(VMWare.VimService.HostSystemConnectionState.notResponding.ToString()))
                            {
                                sErrorMessage = "The Host is not responding";
                            }
                            else
                            {
                                sErrorMessage = "The Host is powered Off";
                            }   

                            PrintOutput(iExitCode);
                        }
                    }
                
            }
        }

        /// <summary>
        /// Builds placeholder results with value 0 whose channel labels match those produced by
        /// getPerformenceCounter. warntag goes only into the CPU usage result, and hosts also get a
        /// Power channel with the custom unit watt.
        /// </summary>
        private static string dummyXmlForPoweredOffState(string entityType, string warntag)
        {
            string newLine = Environment.NewLine;
            string xmlString =   "<result>" + newLine +
                            "<channel>CPU usage</channel>" + newLine +
                            "<unit>CPU</unit>" + newLine +
                            "<float>1</float>" + newLine +
                            "<value>0</value>" + newLine +
                            warntag +
                            "</result>" + newLine;

            xmlString = xmlString + "<result>" + newLine +
                        "<channel>Datastore total WriteLatency</channel>" + newLine +
                        "<unit>TimeResponse</unit>" + newLine +
                        "<float>0</float>" + newLine +
                        "<value>0</value>" + newLine +
                        "</result>" + newLine;
            
            xmlString = xmlString + "<result>" + newLine +
                        "<channel>Memory active</channel>" + newLine +
                        "<unit>BytesMemory</unit>" + newLine + 
                        "<VolumeSize>KiloByte</VolumeSize>" + newLine +
                        "<float>0</float>" + newLine +
                        "<value>0</value>" + newLine +
                        "</result>" + newLine;

            xmlString = xmlString + "<result>" + newLine +
                        "<channel>Memory consumed</channel>" + newLine +
                        "<unit>BytesMemory</unit>" + newLine +
                        "<VolumeSize>KiloByte</VolumeSize>" + newLine +
                        "<float>0</float>" + newLine +
                        "<value>0</value>" + newLine +
                        "</result>" + newLine;
            
            xmlString = xmlString + "<result>" + newLine +
                        "<channel>Network transmitted</channel>" + newLine +
                        "<unit>SpeedNet</unit>" + newLine +
                        "<VolumeSize>KiloByte</VolumeSize>" + newLine +
                        "<float>0</float>" + newLine +
                        "<value>0</value>" + newLine +
                        "</result>" + newLine;
            xmlString = xmlString + "<result>" + newLine +
                        "<channel>Network received</channel>" + newLine +
                        "<unit>SpeedNet</unit>" + newLine +
                        "<VolumeSize>KiloByte</VolumeSize>" + newLine +
                        "<float>0</float>" + newLine +
                        "<value>0</value>" + newLine +
                        "</result>" + newLine;

            xmlString = xmlString + "<result>" + newLine +
                        "<channel>Datastore total ReadLatency</channel>" + newLine +
                        "<unit>TimeResponse</unit>" + newLine +
                        "<float>0</float>" + newLine +
                        "<value>0</value>" + newLine +
                        "</result>" + newLine;
             xmlString = xmlString + "<result>" + newLine +
                        "<channel>Network usage</channel>" + newLine +
                        "<unit>SpeedNet</unit>" + newLine +
                        "<VolumeSize>KiloByte</VolumeSize>" + newLine +
                        "<float>0</float>" + newLine +
                        "<value>0</value>" + newLine +
                        "</result>" + newLine;
            if (entityType.Equals("HostSystem"))
            {
                xmlString = xmlString + "<result>" + newLine +
                          "<channel>Power</channel>" + newLine +
                          "<unit>Custom</unit>" + newLine +
                          "<CustomUnit>watt</CustomUnit>" + newLine +
                          "<float>0</float>" + newLine +
                          "<value>0</value>" + newLine +
                          "</result>" + newLine;
            }
            return xmlString;
        }

        /// <summary>
        /// Turns one counter value into a PRTG &lt;result&gt; block: it picks the unit tag from the
        /// server's unit key, scales the value where needed and adds the block to channels under
        /// the channel name. Dictionary.Add throws if that channel name is already present.
        /// </summary>
        private static Dictionary<string, string> translateUnits(Dictionary<string,string> channels,string channel, string unit, string data, int isFloat)
        {
            string newUnit;
            string value = "";
            string volumesize = "";
            string warning = "";
            string temp = "";
            bool isCustom = false;

            switch (unit)
            {
                // Kilobytes per second: Disk channels become SpeedDisk and Network channels become
                // SpeedNet, each with its own VolumeSize tag.
                case "kiloBytesPerSecond":
                    if (channel.StartsWith("Disk"))
                    {
                        newUnit = "SpeedDisk";
                        volumesize = "<VolumeSize>MegaBit</VolumeSize>" + Environment.NewLine;
                    }
                    else if (channel.StartsWith("Network"))
                    {
                        newUnit = "SpeedNet";
                        volumesize = "<VolumeSize>KiloBit</VolumeSize>" + Environment.NewLine;
                      }
                    else
                    {
                        // Any other kilobytes-per-second channel becomes a custom unit named after
                        // the unit key.
                        isCustom = true;
                        newUnit = unit;
                    }
                        
                        // The value is multiplied by 1024, so 5 becomes 5120. The custom branch
                        // below writes the unscaled data instead.
                        long kBps = Convert.ToInt64(data);
                        long bitps = kBps * 1024;
                        value = bitps.ToString();
                    break;
                case "millisecond": 
                    newUnit = "TimeResponse";
                    value = data;
                    break;
                // Kilobytes are turned into bytes, so 2048 becomes 2097152, and they are tagged as
                // memory with a KiloByte volume size.
                case "kiloBytes":
                    volumesize = "<VolumeSize>KiloByte</VolumeSize>" +
                                    Environment.NewLine;
                    newUnit = "BytesMemory";
                    long kByte = Convert.ToInt64(data);
                    long bytes = kByte * 1024;
                    value = bytes.ToString();
                    break;
                // Percent values are shown with PRTG's CPU unit and left unscaled.
                case "percent":
                    newUnit = "CPU";
                    value = data;
                    break;
                case "watt":
                    isCustom = true;
                    newUnit = unit;
                    value = data;
                    break;
                // An unknown unit key is kept as the name of a custom unit, with the raw value.
                default:
                    isCustom = true;
                    newUnit = unit;
                    break;
            }
            // With -a=warn every channel gets a warning tag.
            if (_alarm == "warn")
            {
                warning = "<warning>1</warning>";
            }

            temp =  "<result>"+Environment.NewLine;
            // Custom channels carry the unit name in a CustomUnit tag and always write the raw
            // data, not the converted value.
            if (isCustom)
            {
                temp = temp +
                       "<channel>" + channel + "</channel>" +
                       Environment.NewLine +
                       "<unit>Custom</unit>" + Environment.NewLine +
                       "<CustomUnit>" + newUnit + "</CustomUnit>" +
                       Environment.NewLine +
                       "<float>" + isFloat + "</float>" + Environment.NewLine +
                       "<value>" + data + "</value>" + Environment.NewLine;
            }
            else
            {
                temp = temp +
                      "<channel>" + channel + "</channel>" +
                      Environment.NewLine +
                      "<unit>" + newUnit + "</unit>" + Environment.NewLine +
                      volumesize +
                      "<float>" + isFloat + "</float>" + Environment.NewLine +
                      "<value>" + value + "</value>" + Environment.NewLine;
            }

            temp =  temp + warning + "</result>"  + Environment.NewLine;

            // The same dictionary is returned, so the caller's channels already holds the new
            // entry.
            channels.Add(channel, temp);
            return channels;
        }

        /// <summary>
        /// Appends the collected channels to sXmlInput, CPU usage first and the rest in the
        /// dictionary's order of enumeration. Without a CPU usage channel it ends the run with exit
        /// code 2.
        /// </summary>
        private static void ConstructXMLTree(Dictionary<string,string>channels)
        { 
            try
        {
                sXmlInput += channels["CPU usage"];
                // Removing CPU usage keeps the loop below from writing it a second time.
                channels.Remove("CPU usage");
        }
        catch (KeyNotFoundException Knf)
        {
            sErrorMessage = "Performance statistics not available for this entity!";
            iExitCode = 2;
            PrintOutput(iExitCode);
        }

            foreach (KeyValuePair<string, string> channel in channels)
            {
                sXmlInput += channel.Value;
            }


        }

        /// <summary>
        /// The "Warning States" channel receives warnCounter and "Alert States" receives
        /// errorCounter. Warning gets the warning flag when there are warnings or when hardware
        /// status is missing.
        /// </summary>
        private static string ConstructXMLHealthTree(int errorCounter, int warnCounter, int greenCounter, bool warning = false)
        {
            // The shared warning tag is indented to match its result; PrintOutput later turns each
            // tab into two spaces.
            string warnDummy = "\t\t<warning>1</warning>" + Environment.NewLine;

            // Always writes three Count results in a fixed order: Normal, Warning and Alert
            // States. For example 5 good, 0 warnings and warning false give no warning tag at all,
            // while 0 warnings with warning true still mark the Warning States channel.
            string channel =
                        "\t<result>" + Environment.NewLine +
                        "\t\t<channel>Normal States</channel>" + Environment.NewLine +
                        "\t\t<unit>Count</unit>" + Environment.NewLine +
                        "\t\t<float>0</float>" + Environment.NewLine +
                        "\t\t<value>" + greenCounter + "</value>" + Environment.NewLine +
                        "\t</result>" + Environment.NewLine +
                        "\t<result>" + Environment.NewLine +
                        "\t\t<channel>Warning States</channel>" + Environment.NewLine +
                        "\t\t<unit>Count</unit>" + Environment.NewLine +
                        "\t\t<float>0</float>" + Environment.NewLine +
                        "\t\t<value>" + warnCounter + "</value>" + Environment.NewLine +
                        (warnCounter.Equals(0) && !warning ? "" : warnDummy) +
                        "\t</result>" + Environment.NewLine +
                        "\t<result>" + Environment.NewLine +
                        "\t\t<channel>Alert States</channel>" + Environment.NewLine +
                        "\t\t<unit>Count</unit>" + Environment.NewLine +
                        "\t\t<float>0</float>" + Environment.NewLine +
                        "\t\t<value>" + errorCounter + "</value>" + Environment.NewLine +
                        "\t</result>" + Environment.NewLine;

            return channel;
        }

        /// <summary>
        /// Collects a host's health into good, warning and error counts. It reads numeric sensors
        /// and the CPU, memory and storage status lists, passes each element through
        /// processHealthStateCounters, and then picks the exit code and summary. Errors come before
        /// warnings, and warnings before a missing hardware status. The three counts are then
        /// written as channels and the run ends through PrintOutput.
        /// </summary>
        private static void processHealthState(VMWare.VimService.PerfQuerySpec qSpec)
        {
            bool warning = false;

            // While counting, each inner dictionary holds one entry: its key lists the element
            // names so far, joined by "; ", and its value is how many there are. Starting at ("",
            // 0), two yellow elements "Fan 1" and then "PSU 2" leave the warning entry as ("PSU 2;
            // Fan 1; ", 2).
            Dictionary<String, Dictionary<string,int>> counters = new Dictionary<String, Dictionary<string,int>>();

            counters.Add("warnCounter", new Dictionary<string, int>());
            counters.Add("errorCounter", new Dictionary<string, int>());
            counters.Add("greenCounter", new Dictionary<string, int>());

            counters["warnCounter"].Add("", 0);
            counters["errorCounter"].Add("", 0);
            counters["greenCounter"].Add("", 0);
            VMWare.VimService.ManagedObjectReference hEntity = qSpec.entity;
            // Fetches the health data as one property path. A null result skips both sources below
            // and ends in the missing-status warning.
            VMWare.VimService.HealthSystemRuntime healthStates = (VMWare.VimService.HealthSystemRuntime)getProperties(hEntity, new string[] { "summary.runtime.healthSystemRuntime" })[0];

            VMWare.VimService.HostNumericSensorInfo[] numericSensorInfo = healthStates != null && healthStates.systemHealthInfo != null ? healthStates.systemHealthInfo.numericSensorInfo : null;

            // Numeric sensor readings are sorted into counts by their healthState key.
            if (healthStates != null && numericSensorInfo != null)
            {
                for (int i = 0; i < numericSensorInfo.Length; i++)
                {
                    VMWare.VimService.HostNumericSensorInfo hardwareMonitor = numericSensorInfo[i];
                    counters = processHealthStateCounters(hardwareMonitor.name, hardwareMonitor.healthState.key, counters);
                }
            }

            if (healthStates != null && healthStates.hardwareStatusInfo != null)
            {
                VMWare.VimService.HostHardwareElementInfo[] cpuStates = healthStates.hardwareStatusInfo.cpuStatusInfo;
                VMWare.VimService.HostHardwareElementInfo[] memStates = healthStates.hardwareStatusInfo.memoryStatusInfo;
                VMWare.VimService.HostStorageElementInfo[] storageStates = healthStates.hardwareStatusInfo.storageStatusInfo;
                
                if (cpuStates != null)
                {
                    for (int i = 0; i < cpuStates.Length; i++)
                    {
                        VMWare.VimService.HostHardwareElementInfo cpuStat = cpuStates[i];
                        // CPU, memory and storage elements are sorted into counts by their status
                        // key, in the same way as the sensors.
                        counters = processHealthStateCounters(cpuStat.name, cpuStat.status.key, counters);
                    }
                }

                if (memStates != null)
                {
                    for (int i = 0; i < memStates.Length; i++)
                    {
                        VMWare.VimService.HostHardwareElementInfo memStat = memStates[i];
                        counters = processHealthStateCounters(memStat.name, memStat.status.key, counters);
                    }
                }

                if (storageStates != null)
                {
                    for (int i = 0; i < storageStates.Length; i++)
                    {
                        // HostStorageElementInfo derives from HostHardwareElementInfo, so storage
                        // items can be handled through the base type.
                        VMWare.VimService.HostHardwareElementInfo storageStat = storageStates[i];
                        counters = processHealthStateCounters(storageStat.name, storageStat.status.key, counters);
                    }
                }
            }
            else
            {
                // Without hardware status the result is at least a warning, even when every sensor
                // was fine.
                warning = true;
                string warn = "No hardwarestatus avialable, check your server if the queryservice is running and you have the vendorspecific CIM-extensions installed!";
                string warnForHealthyState = "";
                int counterWarn = 0;
                foreach (string k in counters["warnCounter"].Keys)
                {
                    warnForHealthyState = k;
                    counterWarn = counters["warnCounter"][k];
                }
                string errorForHealthyState = "";
                int counterError = 0;
                foreach (string k in counters["errorCounter"].Keys)
                {
                    errorForHealthyState = k;
                    counterError = counters["errorCounter"][k];
                }
                // Adds a second entry to the warning and error dictionaries. Its key puts the
                // missing-status message before the current names, and its value keeps the current
                // count.
                counters["warnCounter"].Add(warn + (warnForHealthyState.Length.Equals(0) ? "" : string.Format("; {0}", warnForHealthyState)), counterWarn);
                counters["errorCounter"].Add(warn + (errorForHealthyState.Length.Equals(0) ? "" : string.Format("; {0}", errorForHealthyState)), counterError);
            }

            int errorCounter = 0;
            int warnCounter = 0;
            int greenCounter = 0;
            string errorString = "";
            string warnString = "";
            string goodString = "";
            // Each loop keeps the last key and count it enumerates; these become the name list and
            // the total for the summary.
            foreach (string k in counters["warnCounter"].Keys)
            {
                warnString = k;
                warnCounter = counters["warnCounter"][k];
            }
            foreach (string k in counters["errorCounter"].Keys)
            {
                errorString = k;
                errorCounter = counters["errorCounter"][k];
            }
            foreach (string k in counters["greenCounter"].Keys)
            {
                goodString = k;
                greenCounter = counters["greenCounter"][k];
            }

            // Any error beats any warning. For example, 2 red and 3 yellow elements give exit code
            // 2 and only the error text.
            if (errorCounter > 0)
            {
                iExitCode = 2;
                // For 2 red elements named A and then B, the text reads "Error - 2 elements return
                // an error state: B; A; ".
                sErrorMessage = string.Format("Error - {0} an error state: {1}", counterInfo(errorCounter), errorString);
            }
            else if (warnCounter > 0)
            {
                iExitCode = 1;
                sXmlSummary = string.Format("Warning - {0} a warning state: {1}", counterInfo(warnCounter), warnString);
            }
            else if (warning)
            {
                iExitCode = 1;
                sXmlSummary = string.Format("Warning: {0}", warnString);
            }
            else
            {
                // A healthy host shows just "OK"; with -v it also gives the good count and the
                // names of the good elements.
                sXmlSummary = string.Format("OK{0}", _verbose ? " - " + counterInfo(greenCounter) + " a good state: " + goodString : "");
            }

            // The channels are appended only now, after the summary, so they reflect the final
            // counts.
            sXmlInput += ConstructXMLHealthTree(errorCounter, warnCounter, greenCounter, warning);
            PrintOutput(iExitCode);
        }

        /// <summary>
        /// Builds the count phrase: 1 gives "1 element returns", 3 gives "3 elements return" and 0
        /// gives "0 elements return".
        /// </summary>
        private static string counterInfo(int counter)
        {
            return Convert.ToString(counter) + " element" +
                   (counter.Equals(1) ? "" : "s") +
                   " return" + (counter.Equals(1) ? "s" : "");
        }

        /// <summary>
        /// Sorts one named element by its health key into the matching single-entry dictionary: it
        /// removes the old entry and adds a new one with the name put in front and the count raised
        /// by one. Keys are compared in lower case. "unknown" follows _alarm, "yellow" is a
        /// warning, "red" is an error, and any other key counts as good. Names ending in "- State
        /// deasserted" and the "VMware Rollup Health State" item are left out of every count.
        /// </summary>
        private static Dictionary<string,Dictionary<string,int>> processHealthStateCounters(string name, string key, Dictionary<string,Dictionary<string,int>> counters)
        {
            Dictionary<string, int> warnCounter = counters["warnCounter"];
            string warn = "";
            int warningCounter = 0;
            // Each dictionary normally has one entry, so these loops just read its current key and
            // count.
            foreach (string k in counters["warnCounter"].Keys)
            {
                warn = k;
                warningCounter = counters["warnCounter"][k];
            }

            Dictionary<string, int> errorCounter = counters["errorCounter"];
            string error = "";
            int errorsCounter = 0;
            foreach (string k in counters["errorCounter"].Keys)
            {
                error = k;
                errorsCounter = counters["errorCounter"][k];
            }

            Dictionary<string, int> greenCounter = counters["greenCounter"];
            string greens = "";
            int greensCounter = 0;
            foreach (string k in counters["greenCounter"].Keys)
            {
                greens = k;
                greensCounter = counters["greenCounter"][k];
            }

            if (!name.EndsWith("- State deasserted") && name != "VMware Rollup Health State")
            {
                switch (key.ToLower())
                {
                    case "unknown":
                        // An unknown element is counted nowhere when _alarm is anything other than
                        // the three handled values.
                        switch (_alarm)
                        {
                            case "ignore":
                                counters["greenCounter"].Remove(greens);
                                // Removing before adding keeps the dictionary at one entry, so the
                                // name list and the count stay in step. For example ("Fan 1; ", 1)
                                // becomes ("Disk 0; Fan 1; ", 2).
                                counters["greenCounter"].Add(name + "; " + greens, ++greensCounter);
                                break;
                            case "warn":
                                counters["warnCounter"].Remove(warn);
                                counters["warnCounter"].Add(name + "; " + warn, ++warningCounter);
                                break;
                            case "error":
                                counters["errorCounter"].Remove(error);
                                counters["errorCounter"].Add(name + "; " + error, ++errorsCounter);
                                break;
                        }
                        break;

                    case "yellow":
                        counters["warnCounter"].Remove(warn);
                        counters["warnCounter"].Add(name + "; " + warn, ++warningCounter);
                        break;

                    case "red":
                        counters["errorCounter"].Remove(error);
                        counters["errorCounter"].Add(name + "; " + error, ++errorsCounter);
                        break;

                    default:
                        counters["greenCounter"].Remove(greens);
                        counters["greenCounter"].Add(name + "; " + greens, ++greensCounter);
                        break;
                }
            }
            return counters;
        }

        
        /// <summary>
        /// Helper method to format the output of this program.
        /// </summary>
        /// <param name="iExitCode">The exit code to send to the system.</param>
        private static void PrintOutput(int iExitCode)
        {
            // A fresh ServiceInstance reference and service content are used because this method
            // is static and cannot reach the instance's _sic.
            VMWare.VimService.ManagedObjectReference svcRef = new VMWare.VimService.ManagedObjectReference();
            VMWare.VimService.ServiceContent SIC = new VMWare.VimService.ServiceContent();
            svcRef.type = "ServiceInstance";
            svcRef.Value = "ServiceInstance";

            try
            {
            // While _service is still null, as when the argument checks fail before connect, this
            // throws, and the outer catch keeps any message that is already set.
            SIC = _service.RetrieveServiceContent(svcRef);
                try
                {
            // Logging out ends the session that connect opened.
            _service.Logout(SIC.sessionManager);
                }
                catch (Exception ex)
                {
                    // A failed logout turns even a good result into an error block carrying the
                    // logout's message.
                    iExitCode = 2;
                    sErrorMessage = ex.Message;
                }

            }
            catch (Exception ex)
            {
                iExitCode = 2;
                if (string.IsNullOrEmpty(sErrorMessage))
                {
                sErrorMessage = ex.Message;
                }
                
        }

            // The parameter hides the static iExitCode, so the code settled in this method is the
            // one the process exits with. Codes 0 and 1 print the collected channels plus a <text>
            // summary, with < and > escaped as entities.
            if (iExitCode < 2)
            {
                sXmlInput = sXmlInput + "\t<text>" + Environment.NewLine +
                   "\t\t" + sXmlSummary.Replace("<", "&lt;").Replace(">", "&gt;") + Environment.NewLine +
                   "\t</text>" + Environment.NewLine +
                   "</prtg>";
                // The output is indented with two spaces in place of each tab.
                Console.WriteLine(sXmlInput.Replace("\t", "  "));
                Environment.Exit(iExitCode);
            }
            else
            {
                // Codes 2 and above drop sXmlInput completely and print a new <prtg> block whose
                // <error> holds the code and whose <text> holds sErrorMessage as it stands.
                sErrorMessage = "<prtg>" + Environment.NewLine +
                   "\t<error>" + iExitCode + "</error>" + Environment.NewLine +
                   "\t<text>" + sErrorMessage + "</text>" + Environment.NewLine +
                   "</prtg>";
                Console.WriteLine(sErrorMessage.Replace("\t", "  "));
                Environment.Exit(iExitCode);
            }      
        }
        /// <summary>
        /// Accepts a server certificate only when the TLS checks report no policy errors, so a
        /// self-signed certificate or one with a different name makes connect fail.
        /// </summary>
        private static bool myCertificateValidation(Object sender, X509Certificate cert, X509Chain chain, SslPolicyErrors Errors)
        {
            return Errors == SslPolicyErrors.None;
        }

        /// <summary>
        /// Connects to a vCenter/ESX(i) server and logs in.
        /// </summary>
        /// <param name="url">Server name or IP address with no protocol or path data</param>
        /// <param name="usid">User ID</param>
        /// <param name="pwd">User Password</param>
        private void connect(String url, string usid, string pwd)
        {
            // The callback is set process-wide on ServicePointManager, so it applies to every
            // HTTPS request in this run.
            ServicePointManager.ServerCertificateValidationCallback = new RemoteCertificateValidationCallback(myCertificateValidation);
            _svcRef.type = "ServiceInstance";
            _svcRef.Value = "ServiceInstance";
            try
            {
                // Only the server name or address comes from -s=; the https scheme and the /sdk
                // endpoint path are fixed.
                string targetUrl = String.Format("https://{0}/sdk", url);
                _service = new VMWare.VimService.VimService();
                _service.Url = targetUrl;
                // The cookie container keeps the session cookie set by Login, and later calls on
                // _service send it back.
                _service.CookieContainer = new CookieContainer();

                // Read the ServiceContent object
                _sic = _service.RetrieveServiceContent(_svcRef);
                // Login needs _sic.sessionManager, so the service content has to be read first.
                // The LoginCompleted event belongs to the proxy's asynchronous login, and its
                // handler here is empty.
                _service.LoginCompleted += new VMWare.VimService.LoginCompletedEventHandler(_service_LoginCompleted);
                // Login.  This will store the session information.
                _session = _service.Login(_sic.sessionManager, 
                                          usid, 
                                          pwd, 
                                          null);
            }
            catch (Exception ex)
            {
                // A failed connection or login ends the run with exit code 2 and the exception's
                // message.
                iExitCode = 2;
                sErrorMessage = ex.Message;
                PrintOutput(iExitCode);
            }
        }

        void _service_LoginCompleted(object sender, VMWare.VimService.LoginCompletedEventArgs e)
        {
            
        }

        /// <summary>
        /// Check for the correct amount of command line arguments and try to
        /// setup the arguments collection.
        /// </summary>
        /// <param name="str">The arguments as typed on the command prompt.</param>
        
        private static void CheckCommandLineArguments(string[] str)
        {
            // With one to three arguments, -t runs the character test, -h goes on to the normal
            // checks, and anything else shows the version text and exits with code 1. With no
            // arguments at all, this step is skipped and the required-parameter checks below fail.
            if (str.Length > 0 && str.Length < (4))
            {
                if (str[0] == "-t")
                {
                    PrintTest();
                    Environment.Exit(0);
                }
                else
                    if (str[0] != "-h")
                    {
                        ShowHelp();
                        Environment.Exit(1);
                    }
            }

            string warn = "warn";
            string ignore = "ignore";
            string alarm = null;

            foreach (string st in str)
            {
                try
                {
                    // The first three characters select the option: "-m=vm-42" gives "-m=".
                    // Two-character switches such as -h, -v and -c throw here and fall back to
                    // their two characters, while one-character and empty arguments are skipped.
                    casetype = st.Substring(0, 3);
                }
                catch (ArgumentOutOfRangeException Aoofr)
                {
                    if (st.Length > 1)
                        casetype = st.Substring(0, 2);
                    else
                        continue;
                }
                try
                {
                    switch(casetype)
                    {
                        case "-u=":       _user = st.Substring(3); 
                                          break;
                        case "-p=":       _password = st.Substring(3);
                                          break;
                        case "-s=":       _url = st.Substring(3);           
                                          break;
                        case "-a=":       alarm = st.Substring(3); 
                                          break;
                        // A non-numeric -i= throws FormatException, which ends in an error result below.
                        case "-i=":       _interval = Convert.ToInt32(st.Substring(3)); 
                                          break;
                        case "-l=":       _VMorHost = st.Substring(3);
                                          _option = casetype;
                                          break;
                        case "-h":        _option = casetype;
                                          break;
                        case "-m=":       _option = casetype;
                                          _moid = st.Substring(3);
                                          break;
                        case "-o=":       _option = casetype;
                                          _moid = st.Substring(3);
                                          break;
                        case "-v":        _verbose = true;
                                          break;
                        case "-c":        _check = true;
                                          break;
                        // An unknown option shows the version text; ShowHelp exits with code 1
                        // itself, so the run ends there.
                        default:          iExitCode = 2;
                                          ShowHelp();
                                          Environment.Exit(iExitCode);
                                          break;
                    }
                }
                catch (ArgumentOutOfRangeException aOoR)
                {
                    ShowHelp();
                    Environment.Exit(1);
                }
                catch (FormatException fEx)
                {
                    // _service is still null at this point, so PrintOutput's logout attempt fails
                    // and the message set here is kept.
                    iExitCode = 2;
                    sErrorMessage = fEx.Message;
                    PrintOutput(iExitCode);
                }
                // This runs after every argument, so the result depends on the options that are
                // set once all arguments have been read. -a= wins; else -h means warn, anything
                // else means ignore.
                if (alarm != null)
                {
                    _alarm = alarm;
                }
                else if(_option.Equals("-h"))
                {
                    _alarm = warn;
                }
                else
                {
                            _alarm = ignore;
                }
                
                
            }

            // The checks run in order: user and password, then server, then mode. Only the first
            // missing item is reported, because PrintOutput ends the run.
            if (string.IsNullOrEmpty(_user) || string.IsNullOrEmpty(_password))
            {
                iExitCode = 2;
                sErrorMessage = "Please enter the VMware user and password in the device";
                PrintOutput(iExitCode);
            }
            else if (string.IsNullOrEmpty(_url))
            {
                iExitCode = 2;
                sErrorMessage = "missing necessary parameter URL";
                PrintOutput(iExitCode);
            }
            else if (string.IsNullOrEmpty(_option))
            {
                iExitCode = 2;
                sErrorMessage = "missing necessary parameter";
                PrintOutput(iExitCode);
            }
            
        }

        /// <summary>
        /// Scans every virtual machine and then every host, reading each one's summary with its own
        /// server call. It returns the MOID of the first entity whose VM config uuid or host
        /// hardware uuid matches uuid exactly, case included. With no match it returns "notFound",
        /// which later produces the no-machine-found error.
        /// </summary>
        private string getMoIDfromUUID(string uuid)
        {
            VMWare.VimService.ManagedObjectReference entity = null;
            string[] entities = {VMWare.VimService.ManagedEntityType.VirtualMachine.ToString(),VMWare.VimService.ManagedEntityType.HostSystem.ToString()};
            string uuidTemp = string.Empty; ;
            VMWare.VimService.VirtualMachineSummary summaryVM = new VMWare.VimService.VirtualMachineSummary();
            VMWare.VimService.HostListSummary hostSummary = new VMWare.VimService.HostListSummary();
            for (int j = 0; j < entities.Length;j++ )
            {
                string tempTyp = entities[j];
                ArrayList vmEntity = GetDecendentMoRefs(null, tempTyp);
                if (vmEntity != null && vmEntity.Count > 0)
                {
                    for (int i = 0; i < vmEntity.Count; i++)
                    {

                        entity = (VMWare.VimService.ManagedObjectReference)((object[])vmEntity[i])[0];
                        if (tempTyp.Equals(VMWare.VimService.ManagedEntityType.VirtualMachine.ToString()))
                        {
                            summaryVM = (VMWare.VimService.VirtualMachineSummary)getProperties(entity, new string[] { "summary" })[0];
                            uuidTemp = summaryVM.config.uuid;
                        }
                        else if (tempTyp.Equals(VMWare.VimService.ManagedEntityType.HostSystem.ToString()))
                        {
                            hostSummary = (VMWare.VimService.HostListSummary)getProperties(entity, new string[] { "summary" })[0];
                            uuidTemp = hostSummary.hardware.uuid;
                        }
                        // A null uuid on an entity is skipped instead of compared.
                        if (uuidTemp != null && uuidTemp.Equals(uuid))
                            return entity.Value;
                    }
                }
            }
            return "notFound";
        }

        // this helper method uses the SDK's built in RetrieveProperties method.
        public static Object getObjectProperty(VMWare.VimService.ManagedObjectReference moRef, string propertyName)
        {
            // Asks for a single property and returns its one slot, which is null when the server
            // did not return that property.
            return getProperties(moRef, new string[] { propertyName })[0];
        }

        /// <summary>
        /// Returns an array with one slot per requested property, in request order. A slot stays
        /// null when the property is absent. A failure is thrown on to the caller with its own
        /// message.
        /// </summary>
        public static Object[] getProperties(VMWare.VimService.ManagedObjectReference moRef, string[] properties)
        {
            object[] ret = null;
            try
            {
                // Create Property Spec - this tells views what to retrieve
                VMWare.VimService.PropertySpec pSpec = new VMWare.VimService.PropertySpec();
                // The property spec uses the object's own type, so a path such as
                // "summary.hardware.cpuMhz" must be valid for that type.
                pSpec.type = moRef.type;
                pSpec.pathSet = properties;

                VMWare.VimService.ObjectSpec oSpec = new VMWare.VimService.ObjectSpec();
                oSpec.obj = moRef;

                VMWare.VimService.PropertyFilterSpec pfSpec = new VMWare.VimService.PropertyFilterSpec();

                pfSpec.propSet = new VMWare.VimService.PropertySpec[] { pSpec };
                pfSpec.objectSet = new VMWare.VimService.ObjectSpec[] { oSpec };

                VMWare.VimService.ManagedObjectReference svcRef =
                          new VMWare.VimService.ManagedObjectReference();
                svcRef.type = "ServiceInstance";
                svcRef.Value = "ServiceInstance";

                // The service content is fetched on every call because this static method cannot
                // reach the instance's _sic, so each call costs two server round trips.
                VMWare.VimService.ServiceContent sic = _service.RetrieveServiceContent(svcRef);

                VMWare.VimService.ObjectContent[] objcontent = _service.RetrieveProperties(sic.propertyCollector, new VMWare.VimService.PropertyFilterSpec[] { pfSpec });
                // The result array is sized to the request, so callers can index it by the
                // position of each path.
                ret = new object[properties.Length];

                if (objcontent != null)
                {
                    for (int ix = 0; ix < objcontent.Length; ++ix)
                    {
                        VMWare.VimService.ObjectContent oc = objcontent[ix];
                        VMWare.VimService.DynamicProperty[] dps = oc.propSet;
                        if (dps != null)
                        {
                            for (int jx = 0; jx < dps.Length; ++jx)
                            {
                                VMWare.VimService.DynamicProperty dp = dps[jx];
                                // Returned properties are matched to the requested paths by name,
                                // so each value lands in its own path's slot whatever order the
                                // server uses.
                                for (int px = 0; px < ret.Length; ++px)
                                {
                                    if (properties[px].Equals(dp.name))
                                    {
                                        ret[px] = dp.val;
                                    }
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                throw;
            }
            return ret;
        }
        
        // another helper method which will return all managed object references
        // of a given type.
        public ArrayList GetDecendentMoRefs(VMWare.VimService.ManagedObjectReference root, string type)
        {
            // This will return all properties of objects of "type", given a root folder
            // if root is null, start at the rootFolder (all objects in inventory)
            // This is the foundation of all the inventory navigation tools.  Searching for any
            // type of object uses this method as a starting point.  The rest is specialization.

            string[][] typeinfo = { new string[] { type, "name" } };
            // Null for both collector and root makes GetContentsRecursively use the session's
            // property collector and root folder, and true adds the full traversal, so the search
            // covers the whole inventory.
            VMWare.VimService.ObjectContent[] ocary = GetContentsRecursively(null, root, typeinfo, true);

            ArrayList mObs = new ArrayList();

            // return if there are no results to process.
            if (ocary == null || ocary.Length == 0)
            {
                return mObs;
            }

            VMWare.VimService.ObjectContent oc = null;
            VMWare.VimService.ManagedObjectReference mor = null;
            VMWare.VimService.DynamicProperty[] dps = null;
            String name = null;
            for (int oci = 0; oci < ocary.Length; oci++)
            {
                oc = ocary[oci];
                mor = oc.obj;
                dps = oc.propSet;
                
                // Only objects of exactly the requested type are kept; a null type keeps them all.
                if (type == null || (type != null && mor.type.Equals(type)))
                {
                    // The first returned property is "name", since it is the only one asked for;
                    // an object without properties keeps a null name.
                    if (dps.Length > 0)
                    {
                        name = (String)dps[0].val;
                    }
                    // Callers unpack each item as an object[] with the reference at index 0 and
                    // the name at index 1.
                    mObs.Add(new object[] { mor, name });
                    name = null;
                }
            }
            return mObs;
        }

        /// <summary>
        /// Groups rows of the form {type, property, property, ...} into one PropertySpec per type
        /// and drops duplicate properties. A type with no listed properties asks for all of them.
        /// For example {{"HostSystem", "name"}, {"HostSystem", "name", "summary"}} yields one
        /// HostSystem spec with the paths name and summary. Hashtable order decides the order of
        /// the specs and of their paths.
        /// </summary>
        public VMWare.VimService.PropertySpec[] BuildPropertySpecArray(String[][] typeinfo)
        {

            // Eliminate duplicates
            Hashtable tSpecSet = new Hashtable();
            for (int ti = 0; ti < typeinfo.Length; ++ti)
            {
                Hashtable pSpecSet = (Hashtable)tSpecSet[typeinfo[ti][0]];

                if (pSpecSet == null)
                {
                    pSpecSet = new Hashtable();
                    tSpecSet[typeinfo[ti][0]] = pSpecSet;
                }

                bool typeInfoAdded = false;
                for (int pi = 0; pi < typeinfo[ti].Length; ++pi)
                {
                    String prop = typeinfo[ti][pi];
                    if (typeInfoAdded)
                    {
                        if (!pSpecSet.Contains(prop))
                        {
                            pSpecSet[prop] = String.Empty;
                        }
                    }
                    else
                    {
                        // The first item of each row is the type, so it is skipped as a property.
                        typeInfoAdded = true;
                    }
                }
            }

            ArrayList pSpecAry = new ArrayList();
            foreach(string type in tSpecSet.Keys)
            {
                VMWare.VimService.PropertySpec pSpec = new VMWare.VimService.PropertySpec();
                Hashtable pSpecSet = (Hashtable)tSpecSet[type];
                pSpec.type = type;
                pSpec.all = pSpecSet.Count == 0;
                pSpec.pathSet = new String[pSpecSet.Count];

                int pi = 0;

                foreach (string prop in pSpecSet.Keys)
                {
                    pSpec.pathSet[pi++] = prop;
                }
                pSpecAry.Add(pSpec);
            }
            return
                (VMWare.VimService.PropertySpec[])pSpecAry.ToArray(typeof(VMWare.VimService.PropertySpec));
        }

        /// <summary>
        /// Get the official name of a performence counter
        /// </summary>
        /// <param name="counterId">groupid.entityid as string</param>
        /// <returns>official name as string</returns>
        public string getPerformenceCounter(string counterId)
        {
            // The returned labels become the channel names in the output. ConstructXMLTree and
            // dummyXmlForPoweredOffState rely on the same text, "CPU usage" above all. A null
            // return makes the caller use the raw "group.name" key instead.
            switch (counterId)
            {
		        case "net.transmitted" : return "Network transmitted";
		        case "datastore.totalWriteLatency" : return "Datastore total WriteLatency";
		        case "datastore.totalReadLatency" : return "Datastore total ReadLatency";
		        case "net.received" : return "Network received";
		        case "mem.consumed" : return "Memory consumed";
		        case "mem.swapused" : return "Memory swap used";
		        case "mem.vmmemctl" : return "Memory Balloon";
		        case "power.power" : return "Power";
		        case "mem.active" : return "Memory active";
		        case "disk.write" : return "Disk write";
		        case "disk.read" : return "Disk read";
		        case "net.usage" : return "Network usage";
		        case "disk.usage" : return "Disk usage";
		        case "cpu.usage" : return "CPU usage";
		        default : return null;
            }
        }

        /// <summary>
        /// Builds the traversal specs that let one property query walk the whole inventory from the
        /// root folder. Folders lead to their children, datacenters to their host and VM folders,
        /// compute resources to hosts and resource pools, resource pools to child pools and VMs,
        /// and hosts to their VMs. The specs refer to each other by SelectionSpec name, so each
        /// name used in a selectSet must match a TraversalSpec name in the returned array.
        /// </summary>
        public VMWare.VimService.SelectionSpec[] buildFullTraversal()
        {
            // Recurse through all ResourcePools
            VMWare.VimService.TraversalSpec rpToRp = new VMWare.VimService.TraversalSpec();
            rpToRp.name = "rpToRp";
            rpToRp.type = VMWare.VimService.ManagedEntityType.ResourcePool.ToString();
            rpToRp.path = "resourcePool";
            rpToRp.skip = false;
            rpToRp.skipSpecified = true;
            // rpToRp names itself, so nested resource pools are followed to any depth.
            rpToRp.selectSet = new VMWare.VimService.SelectionSpec[2];
            rpToRp.selectSet[0] = new VMWare.VimService.SelectionSpec();
            rpToRp.selectSet[1] = new VMWare.VimService.SelectionSpec();
            rpToRp.selectSet[0].name = "rpToRp";
            rpToRp.selectSet[1].name = "rpToVm";

            // Recurse through all ResourcePools
            VMWare.VimService.TraversalSpec rpToVm = new VMWare.VimService.TraversalSpec();
            rpToVm.name = "rpToVm";
            rpToVm.type = VMWare.VimService.ManagedEntityType.ResourcePool.ToString();
            rpToVm.path = "vm";
            rpToVm.skip = false;
            rpToVm.skipSpecified = true;

         
            // Traversal through ResourcePool branch
            VMWare.VimService.TraversalSpec crToRp = new VMWare.VimService.TraversalSpec();
            crToRp.name = "crToRp";
            crToRp.type = VMWare.VimService.ManagedEntityType.ComputeResource.ToString();
            crToRp.path = "resourcePool";
            crToRp.skip = false;
            crToRp.skipSpecified = true;
            crToRp.selectSet = new VMWare.VimService.SelectionSpec[2];
            crToRp.selectSet[0] = new VMWare.VimService.SelectionSpec();
            crToRp.selectSet[1] = new VMWare.VimService.SelectionSpec();
            crToRp.selectSet[0].name = "rpToRp";
            crToRp.selectSet[1].name = "rpToVm";

            // Traversal through host branch
            VMWare.VimService.TraversalSpec crToH = new VMWare.VimService.TraversalSpec();
            crToH.name = "crToH";
            crToH.type = VMWare.VimService.ManagedEntityType.ComputeResource.ToString();
            crToH.path = "host";
            crToH.skip = false;
            crToH.skipSpecified = true;

            // Traversal through hostFolder branch
            VMWare.VimService.TraversalSpec dcToHf = new VMWare.VimService.TraversalSpec();
            dcToHf.name = "dcToHf";
            dcToHf.type = VMWare.VimService.ManagedEntityType.Datacenter.ToString();
            dcToHf.path = "hostFolder";
            dcToHf.skip = false;
            dcToHf.skipSpecified = true;
            dcToHf.selectSet = new VMWare.VimService.SelectionSpec[1];
            dcToHf.selectSet[0] = new VMWare.VimService.SelectionSpec();
            dcToHf.selectSet[0].name = "visitFolders";

            // Traversal through vmFolder branch
            VMWare.VimService.TraversalSpec dcToVmf = new VMWare.VimService.TraversalSpec();
            dcToVmf.name = "dcToVmf";
            dcToVmf.type = VMWare.VimService.ManagedEntityType.Datacenter.ToString();
            dcToVmf.path = "vmFolder";
            dcToVmf.skip = false;
            dcToVmf.skipSpecified = true;
            dcToVmf.selectSet = new VMWare.VimService.SelectionSpec[1];
            dcToVmf.selectSet[0] = new VMWare.VimService.SelectionSpec();
            dcToVmf.selectSet[0].name = "visitFolders";

            // Traversal through vm branch
            VMWare.VimService.TraversalSpec HToVm = new VMWare.VimService.TraversalSpec();
            HToVm.name = "HToVm";
            HToVm.type = VMWare.VimService.ManagedEntityType.HostSystem.ToString();
            HToVm.path = "vm";
            HToVm.skip = false;
            HToVm.selectSet = new VMWare.VimService.SelectionSpec[1];
            HToVm.selectSet[0] = new VMWare.VimService.SelectionSpec();
            HToVm.selectSet[0].name = "visitFolders";

            // Recurse through the folders
            VMWare.VimService.TraversalSpec visitFolders = new VMWare.VimService.TraversalSpec();
            visitFolders.name = "visitFolders";
            visitFolders.type = VMWare.VimService.ManagedEntityType.Folder.ToString();
            // Folder children can be further folders, datacenters, compute resources or VMs; the
            // seven names below cover each of them.
            visitFolders.path = "childEntity";
            visitFolders.skip = false;
            visitFolders.skipSpecified = true;
            visitFolders.selectSet = new VMWare.VimService.SelectionSpec[7];
            visitFolders.selectSet[0] = new VMWare.VimService.SelectionSpec();
            visitFolders.selectSet[1] = new VMWare.VimService.SelectionSpec();
            visitFolders.selectSet[2] = new VMWare.VimService.SelectionSpec();
            visitFolders.selectSet[3] = new VMWare.VimService.SelectionSpec();
            visitFolders.selectSet[4] = new VMWare.VimService.SelectionSpec();
            visitFolders.selectSet[5] = new VMWare.VimService.SelectionSpec();
            visitFolders.selectSet[6] = new VMWare.VimService.SelectionSpec();
            visitFolders.selectSet[0].name = "visitFolders";
            visitFolders.selectSet[1].name = "dcToHf";
            visitFolders.selectSet[2].name = "dcToVmf";
            visitFolders.selectSet[3].name = "crToH";
            visitFolders.selectSet[4].name = "crToRp";
            visitFolders.selectSet[5].name = "HToVm";
            visitFolders.selectSet[6].name = "rpToVm";

            // All eight specs are returned together, so every name referenced in a selectSet can
            // be resolved.
            VMWare.VimService.SelectionSpec[] resultSpec = new VMWare.VimService.SelectionSpec[8];
            resultSpec[0] = visitFolders;
            resultSpec[1] = dcToVmf;
            resultSpec[2] = dcToHf;
            resultSpec[3] = crToH;
            resultSpec[4] = crToRp;
            resultSpec[5] = rpToRp;
            resultSpec[6] = HToVm;
            resultSpec[7] = rpToVm;
            return resultSpec;
        }

        // an important method that is used by many tools to fetch the property contents
        public VMWare.VimService.ObjectContent[] GetContentsRecursively(VMWare.VimService.ManagedObjectReference collector,
                                                  VMWare.VimService.ManagedObjectReference root,
                                                  String[][] typeinfo,
                                                  bool recurse)
        {
            // With no type rows there is nothing to ask for, so null is returned;
            // GetDecendentMoRefs treats null like an empty result.
            if (typeinfo == null || typeinfo.Length == 0)
            {
                return null;
            }

            VMWare.VimService.ManagedObjectReference usecoll = collector;
            if (usecoll == null)
            {
                usecoll = _sic.propertyCollector;
            }

            VMWare.VimService.ManagedObjectReference useroot = root;
            if (useroot == null)
            {
                useroot = _sic.rootFolder;
            }

            VMWare.VimService.SelectionSpec[] selectionSpecs = null;
            // Without recursion the filter selects only the root object itself.
            if (recurse)
            {
                selectionSpecs =
                    buildFullTraversal();
            }

	        VMWare.VimService.PropertySpec[] pSpecs =
		        BuildPropertySpecArray(typeinfo);

            VMWare.VimService.PropertyFilterSpec fSpec =
                new VMWare.VimService.PropertyFilterSpec();
            fSpec.propSet = pSpecs;

            fSpec.objectSet = new VMWare.VimService.ObjectSpec[1];
            fSpec.objectSet[0] = new VMWare.VimService.ObjectSpec();
            fSpec.objectSet[0].obj = useroot;
            // skip false means the root object's own properties are returned too, when its type is
            // among the specs.
            fSpec.objectSet[0].skip = false;
            fSpec.objectSet[0].selectSet = selectionSpecs;

	        // One RetrieveProperties call returns all matches at once.
	        VMWare.VimService.ObjectContent[] retoc =
                _service.RetrieveProperties(usecoll,
                                            new VMWare.VimService.PropertyFilterSpec[] {fSpec});

            return retoc;
        }

        /// <summary>
        /// Prints one &lt;result&gt; per entity of the type, with the escaped name and the MOID,
        /// and then exits with code 0. An empty inventory still gives exit code 0, with no
        /// &lt;result&gt; items.
        /// </summary>
        private void printListofVMOrHostNames(string entityType)
        {

            VMWare.VimService.ManagedObjectReference entity = null;

                ArrayList entities = GetDecendentMoRefs(null, entityType);
                if (entities != null && entities.Count > 0)
                {
                    List<string> vClist = new List<string>();
                    for (int i = 0; i < entities.Count; i++)
                    {
                        entity = (VMWare.VimService.ManagedObjectReference)((object[])entities[i])[0];
                        string name = (string)((object[])entities[i])[1];
                        if (entity != null)
                        {
                            vClist.Add("<result>" + Environment.NewLine +
                                                "<name>" + System.Security.SecurityElement.Escape(name) + "</name>" + Environment.NewLine +
                                                "<id>" + entity.Value + "</id>" + Environment.NewLine +
                                                "</result>" + Environment.NewLine
                                      );
                        }
                    }
                    // Every string starts with the same "<result>" and "<name>" text, so sorting
                    // the strings orders the list by name and then by MOID.
                    vClist.Sort();
                    foreach (string xmlString in vClist)
                    {
                        sXmlInput = sXmlInput + xmlString;
                    }
                }
            iExitCode = 0;
            PrintOutput(iExitCode);
        }

        /// <summary>
        /// When debug is set, appends a time-stamped line to a log file next to the executable. The
        /// file name uses _moid and the run's start time: MOID vm-42 started at 9:05:07 writes to
        /// Logfile_vm-42_9_5_7.log, so all messages of one run share a single file.
        /// </summary>
        public void LogMessageToFile(string msg)
        {
            if (debug)
            {
            Assembly assembly = Assembly.GetEntryAssembly();
            string path = Path.GetDirectoryName(assembly.Location);
            string begin = Path.Combine(path, "Logfile_" + _moid + "_");
            string time = string.Format("{0}_{1}_{2}", startTime.Hour, startTime.Minute, startTime.Second);
            // begin is already a full path, so Path.Combine returns it unchanged.
            StreamWriter w = File.AppendText(Path.Combine(path, begin + time + ".log"));

            try
                    {
                string logLine = string.Format("{0:G}: {1}.", DateTime.Now, msg);
                w.WriteLine(logLine);
            }
            finally
            {
                // Closing in finally releases the file even when WriteLine throws.
                w.Close();
            }
        }
            }
        }       
}
