// Stand-in for a vCenter/ESXi server behind the vSphere API client class VimService. No server is
// contacted: every answer is computed from the inventory file that the environment variable
// VIMSERVICE_INVENTORY names (see inventory.xml beside this file) and from the request.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Xml;

namespace VMWare.VimService
{
    public class VimService
    {
        public string Url;
        public CookieContainer CookieContainer;
        /// <summary>
        /// This stub never raises the event and has no LoginAsync, whereas in the generated client
        /// the asynchronous login raises it.
        /// </summary>
        public event LoginCompletedEventHandler LoginCompleted;

        private XmlDocument _inventory;
        private UserSession _session;

        private static ManagedObjectReference Ref(string type, string value)
        {
            return new ManagedObjectReference { type = type, Value = value };
        }

        private XmlElement Inventory
        {
            get
            {
                if (_inventory == null)
                {
                    // Url appears only in this error text: answers come from the file named here,
                    // while the real client sends SOAP calls to Url.
                    string path = Environment.GetEnvironmentVariable("VIMSERVICE_INVENTORY");
                    if (string.IsNullOrEmpty(path))
                        throw new WebException("Unable to connect to " + Url + ": VIMSERVICE_INVENTORY names no inventory file");
                    _inventory = new XmlDocument();
                    _inventory.Load(path);
                }
                return _inventory.DocumentElement;
            }
        }

        public ServiceContent RetrieveServiceContent(ManagedObjectReference _this)
        {
            return new ServiceContent
            {
                about = new AboutInfo { name = Inventory.GetAttribute("about") },
                rootFolder = Ref("Folder", "group-d1"),
                propertyCollector = Ref("PropertyCollector", "propertyCollector"),
                sessionManager = Ref("SessionManager", "SessionManager"),
                perfManager = Ref("PerformanceManager", "PerfMgr")
            };
        }

        public UserSession Login(ManagedObjectReference _this, string userName, string password, string locale)
        {
            // A wrong name or password gives a plain Exception, whereas the real client throws a
            // SoapException for the InvalidLogin fault.
            if (userName != Inventory.GetAttribute("user") || password != Inventory.GetAttribute("password"))
                throw new Exception("Cannot complete login due to an incorrect user name or password.");
            _session = new UserSession { userName = userName };
            return _session;
        }

        public void Logout(ManagedObjectReference _this)
        {
            _session = null;
        }

        public DateTime CurrentTime(ManagedObjectReference _this)
        {
            // This returns the local clock, not the server's time as the real call returns.
            return DateTime.Now;
        }

        private void RequireSession()
        {
            // This throws a plain Exception, whereas the server answers with a NotAuthenticated
            // fault that the client raises as a SoapException.
            if (_session == null)
                throw new Exception("The session is not authenticated.");
        }

        private static string ElementName(string type)
        {
            return type == "VirtualMachine" ? "vm" : type == "HostSystem" ? "host" : null;
        }

        private XmlElement Entity(ManagedObjectReference mor)
        {
            XmlElement entity = Inventory.ChildNodes.OfType<XmlElement>()
                .FirstOrDefault(e => e.Name == ElementName(mor.type) && e.GetAttribute("moid") == mor.Value);
            if (entity == null)
                throw new Exception("The object '" + mor.type + ":" + mor.Value + "' has already been deleted or has not been completely created");
            return entity;
        }

        public ObjectContent[] RetrieveProperties(ManagedObjectReference _this, PropertyFilterSpec[] specSet)
        {
            RequireSession();
            List<ObjectContent> contents = new List<ObjectContent>();
            foreach (PropertyFilterSpec spec in specSet)
                foreach (ObjectSpec objectSpec in spec.objectSet)
                    foreach (PropertySpec propertySpec in spec.propSet)
                    {
                        // Any selectSet is treated as a full traversal: the TraversalSpecs and the
                        // start object are not followed, unlike the server.
                        if (objectSpec.selectSet != null)
                        {
                            // A traversal from the root folder: every entity of the asked type.
                            foreach (XmlElement entity in Inventory.GetElementsByTagName(ElementName(propertySpec.type) ?? "-"))
                                contents.Add(Content(Ref(propertySpec.type, entity.GetAttribute("moid")), propertySpec.pathSet));
                        }
                        else if (objectSpec.obj.type == propertySpec.type)
                        {
                            contents.Add(Content(objectSpec.obj, propertySpec.pathSet));
                        }
                    }
            return contents.ToArray();
        }

        private ObjectContent Content(ManagedObjectReference mor, string[] paths)
        {
            return new ObjectContent
            {
                obj = mor,
                propSet = paths.Select(path => new DynamicProperty { name = path, val = Property(mor, path) }).ToArray()
            };
        }

        private object Property(ManagedObjectReference mor, string path)
        {
            if (mor.type == "PerformanceManager" && path == "perfCounter")
                return Inventory.GetElementsByTagName("counter").OfType<XmlElement>().Select(c => new PerfCounterInfo
                {
                    key = int.Parse(c.GetAttribute("key")),
                    groupInfo = new ElementDescription { key = c.GetAttribute("group") },
                    nameInfo = new ElementDescription { key = c.GetAttribute("name") },
                    unitInfo = new ElementDescription { key = c.GetAttribute("unit") },
                    rollupType = Parse<PerfSummaryType>(c.GetAttribute("rollup"))
                }).ToArray();
            XmlElement entity = Entity(mor);
            if (path == "name")
                return entity.GetAttribute("name");
            string[] parts = path.Split('.');
            // Only name, perfCounter on the performance manager and summary paths on hosts and
            // machines are answered, whereas the server accepts any declared property.
            if (parts[0] != "summary")
                throw new Exception("InvalidProperty: " + path);
            object value = entity.Name == "vm" ? (object)VmSummary(entity) : HostSummary(entity);
            foreach (string field in parts.Skip(1))
                value = value.GetType().GetField(field).GetValue(value);
            return value;
        }

        private static T Parse<T>(string value)
        {
            return (T)Enum.Parse(typeof(T), value);
        }

        private static int Number(XmlElement e, string attribute)
        {
            return e.HasAttribute(attribute) ? int.Parse(e.GetAttribute(attribute)) : 0;
        }

        private static VirtualMachineSummary VmSummary(XmlElement vm)
        {
            return new VirtualMachineSummary
            {
                quickStats = new VirtualMachineQuickStats { overallCpuUsage = Number(vm, "overallCpuUsage") },
                runtime = new VirtualMachineRuntimeInfo
                {
                    host = Ref("HostSystem", vm.GetAttribute("host")),
                    powerState = Parse<VirtualMachinePowerState>(vm.GetAttribute("powerState")),
                    connectionState = Parse<VirtualMachineConnectionState>(vm.GetAttribute("connectionState")),
                    maxCpuUsage = Number(vm, "maxCpuUsage")
                },
                config = new VirtualMachineConfigSummary { numCpu = Number(vm, "numCpu"), uuid = vm.GetAttribute("uuid") }
            };
        }

        private static HostListSummary HostSummary(XmlElement host)
        {
            return new HostListSummary
            {
                hardware = new HostHardwareSummary
                {
                    cpuMhz = Number(host, "cpuMhz"),
                    numCpuCores = (short)Number(host, "numCpuCores"),
                    uuid = host.GetAttribute("uuid")
                },
                quickStats = new HostListSummaryQuickStats { overallCpuUsage = Number(host, "overallCpuUsage") },
                runtime = new HostRuntimeInfo
                {
                    connectionState = Parse<HostSystemConnectionState>(host.GetAttribute("connectionState")),
                    inMaintenanceMode = host.GetAttribute("inMaintenanceMode") == "true",
                    healthSystemRuntime = Health(host)
                }
            };
        }

        private static HealthSystemRuntime Health(XmlElement host)
        {
            Func<string, IEnumerable<XmlElement>> states = name => host.GetElementsByTagName(name).OfType<XmlElement>();
            Func<XmlElement, ElementDescription> state = e => new ElementDescription { key = e.GetAttribute("state") };
            HealthSystemRuntime health = new HealthSystemRuntime
            {
                systemHealthInfo = new HostSystemHealthInfo
                {
                    numericSensorInfo = states("numericSensor").Select(e => new HostNumericSensorInfo { name = e.GetAttribute("name"), healthState = state(e) }).ToArray()
                }
            };
            if (states("cpu").Any() || states("memory").Any() || states("storage").Any())
                health.hardwareStatusInfo = new HostHardwareStatusInfo
                {
                    cpuStatusInfo = states("cpu").Select(e => new HostHardwareElementInfo { name = e.GetAttribute("name"), status = state(e) }).ToArray(),
                    memoryStatusInfo = states("memory").Select(e => new HostHardwareElementInfo { name = e.GetAttribute("name"), status = state(e) }).ToArray(),
                    storageStatusInfo = states("storage").Select(e => new HostStorageElementInfo { name = e.GetAttribute("name"), status = state(e) }).ToArray()
                };
            return health;
        }

        /// <summary>
        /// The entity's counters for one of the server's intervals (20 s real-time, or a historical
        /// one); none for a host that is not connected or is in maintenance mode.
        /// </summary>
        public PerfMetricId[] QueryAvailablePerfMetric(ManagedObjectReference _this, ManagedObjectReference entity,
                                                       DateTime beginTime, bool beginTimeSpecified, DateTime endTime,
                                                       bool endTimeSpecified, int intervalId, bool intervalIdSpecified)
        {
            RequireSession();
            // The begin and end times are ignored here.
            if (intervalIdSpecified && Array.IndexOf(new[] { 20, 300, 1800, 7200, 86400 }, intervalId) < 0)
                throw new Exception("A specified parameter was not correct: intervalId");
            XmlElement e = Entity(entity);
            if (e.Name == "host" && (e.GetAttribute("connectionState") != "connected" || e.GetAttribute("inMaintenanceMode") == "true"))
                return new PerfMetricId[0];
            return e.GetElementsByTagName("value").OfType<XmlElement>()
                .Select(v => new PerfMetricId { counterId = int.Parse(v.GetAttribute("counter")), instance = v.GetAttribute("instance") })
                .ToArray();
        }

        /// <summary>
        /// The latest value of each asked counter; no values for a machine that is not powered on.
        /// </summary>
        public PerfEntityMetricBase[] QueryPerf(ManagedObjectReference _this, PerfQuerySpec[] querySpec)
        {
            RequireSession();
            List<PerfEntityMetricBase> metrics = new List<PerfEntityMetricBase>();
            foreach (PerfQuerySpec spec in querySpec)
            {
                XmlElement e = Entity(spec.entity);
                if (e.Name == "vm" && e.GetAttribute("powerState") != "poweredOn")
                    continue;
                // Each series holds one sample, whatever maxSample or intervalId ask for, whereas
                // the server can return many samples per series.
                metrics.Add(new PerfEntityMetric
                {
                    entity = spec.entity,
                    value = spec.metricId.SelectMany(id => e.GetElementsByTagName("value").OfType<XmlElement>()
                            .Where(v => v.GetAttribute("counter") == id.counterId.ToString() && v.GetAttribute("instance") == id.instance)
                            .Select(v => new PerfMetricIntSeries { id = id, value = new[] { long.Parse(v.GetAttribute("value")) } }))
                        .ToArray<PerfMetricSeries>()
                });
            }
            return metrics.ToArray();
        }
    }
}
