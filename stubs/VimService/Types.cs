// Stand-in for the vSphere API client's data types (namespace VMWare.VimService): only the types
// and members that VMWareSensor25 uses. See VimService.cs for the server stand-in.
using System;

namespace VMWare.VimService
{
    public enum ManagedEntityType { ComputeResource, Datacenter, Folder, HostSystem, ResourcePool, VirtualMachine }
    public enum VirtualMachinePowerState { poweredOff, poweredOn, suspended }
    public enum VirtualMachineConnectionState { connected, disconnected, orphaned, inaccessible, invalid }
    public enum HostSystemConnectionState { connected, notResponding, disconnected }
    public enum PerfSummaryType { average, maximum, minimum, latest, summation, none }

    public class ManagedObjectReference { public string type; public string Value; }
    public class AboutInfo { public string name; }
    public class ServiceContent
    {
        public AboutInfo about;
        public ManagedObjectReference rootFolder, propertyCollector, sessionManager, perfManager;
    }
    public class UserSession { public string userName; }
    public class ElementDescription { public string key; }

    public class PerfCounterInfo
    {
        public int key;
        public ElementDescription groupInfo, nameInfo, unitInfo;
        public PerfSummaryType rollupType;
    }
    public class PerfMetricId { public int counterId; public string instance; }
    /// <summary>
    /// Unlike the vSphere class, this has no startTime, endTime or format fields, so a query here
    /// cannot bound its time range.
    /// </summary>
    public class PerfQuerySpec
    {
        public ManagedObjectReference entity;
        public PerfMetricId[] metricId;
        public int maxSample, intervalId;
        public bool maxSampleSpecified, intervalIdSpecified;
    }
    public class PerfEntityMetricBase { public ManagedObjectReference entity; }
    public class PerfEntityMetric : PerfEntityMetricBase { public PerfMetricSeries[] value; }
    public class PerfMetricSeries { public PerfMetricId id; }
    public class PerfMetricIntSeries : PerfMetricSeries { public long[] value; }

    public class VirtualMachineQuickStats { public int overallCpuUsage; }
    public class VirtualMachineRuntimeInfo
    {
        public ManagedObjectReference host;
        public VirtualMachinePowerState powerState;
        public VirtualMachineConnectionState connectionState;
        public int maxCpuUsage;
    }
    public class VirtualMachineConfigSummary { public int numCpu; public string uuid; }
    public class VirtualMachineSummary
    {
        public VirtualMachineQuickStats quickStats;
        public VirtualMachineRuntimeInfo runtime;
        public VirtualMachineConfigSummary config;
    }

    public class HostHardwareSummary { public int cpuMhz; public short numCpuCores; public string uuid; }
    public class HostListSummaryQuickStats { public int overallCpuUsage; }
    public class HostRuntimeInfo
    {
        public HostSystemConnectionState connectionState;
        public bool inMaintenanceMode;
        public HealthSystemRuntime healthSystemRuntime;
    }
    public class HostListSummary
    {
        public HostHardwareSummary hardware;
        public HostListSummaryQuickStats quickStats;
        public HostRuntimeInfo runtime;
    }
    public class HealthSystemRuntime
    {
        public HostSystemHealthInfo systemHealthInfo;
        public HostHardwareStatusInfo hardwareStatusInfo;
    }
    public class HostSystemHealthInfo { public HostNumericSensorInfo[] numericSensorInfo; }
    public class HostNumericSensorInfo { public string name; public ElementDescription healthState; }
    public class HostHardwareStatusInfo
    {
        public HostHardwareElementInfo[] cpuStatusInfo, memoryStatusInfo;
        public HostStorageElementInfo[] storageStatusInfo;
    }
    public class HostHardwareElementInfo { public string name; public ElementDescription status; }
    public class HostStorageElementInfo : HostHardwareElementInfo { }

    public class PropertySpec { public string type; public bool all; public string[] pathSet; }
    public class ObjectSpec { public ManagedObjectReference obj; public bool skip; public SelectionSpec[] selectSet; }
    public class PropertyFilterSpec { public PropertySpec[] propSet; public ObjectSpec[] objectSet; }
    public class ObjectContent { public ManagedObjectReference obj; public DynamicProperty[] propSet; }
    public class DynamicProperty { public string name; public object val; }
    public class SelectionSpec { public string name; }
    public class TraversalSpec : SelectionSpec
    {
        public string type, path;
        public bool skip, skipSpecified;
        public SelectionSpec[] selectSet;
    }

    public delegate void LoginCompletedEventHandler(object sender, LoginCompletedEventArgs e);
    /// <summary>
    /// Result is a plain field on plain EventArgs here, whereas the generated client's class
    /// derives from AsyncCompletedEventArgs and exposes Result as a property that rethrows a call
    /// error.
    /// </summary>
    public class LoginCompletedEventArgs : EventArgs { public UserSession Result; }
}
