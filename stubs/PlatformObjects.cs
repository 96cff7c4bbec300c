// Stand-in for the host's platform object base library: the device extension base, the inherited
// general settings and the XCP base platform with the objects it hands out. The XCP base platform
// creates the device stand-in and forwards its commands and properties to it.
using System;
using System.ComponentModel;
using torneTec.Common.Automation;
using torneTec.Common.InterfaceDefinitions.DeviceInterfacesLib.XCP;
using torneTec.Common.VariableFramework.RasterService.Provider.Xcp.TransportLayer;
using torneTec.InterfaceDefinitions.PlatformManagement;
using torneTec.PlatformManagement.Automation;

namespace torneTec.PlatformObjects.Common
{
    public abstract class DeviceExtensionBase : IDisposable
    {
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool disposing)
        {
        }
    }
}

namespace torneTec.PlatformObjects.Common.Inheritance
{
    public class InheritanceGeneralSettingsBaseCalibrationDevice
    {
        public InheritanceGeneralSettingsBaseCalibrationDevice(DeviceExtensionBase platform)
        {
        }

        public AutomaticReconnectBehavior AutomaticReconnectBehavior { get; set; }
        public bool ConfirmAutomaticPageSwitch { get; set; }
        public bool CrossRead { get; set; }
        public bool DisplayStatusInformation { get; set; }
        public bool EnablePlatform { get; set; }
        public bool EnableResynchronizePlatform { get; set; }
        public InitialPageType InitialPage { get; set; }
        public bool ModelIsExecutedInRealTime { get; set; }
        public OnlineCalibrationBehavior ResumeOnlineCalibrationBehavior { get; set; }
        public OnlineCalibrationBehavior StartOnlineCalibrationBehavior { get; set; }
        public bool VerifyPageConsistency { get; set; }

        [Browsable(false)]
        public virtual bool StartUnplugged { get; set; }

        public bool SupportsResumeOnlineCalibrationBehavior(OnlineCalibrationBehavior behavior)
        {
            return Enum.IsDefined(typeof(OnlineCalibrationBehavior), behavior);
        }

        public bool SupportsStartOnlineCalibrationBehavior(OnlineCalibrationBehavior behavior)
        {
            return Enum.IsDefined(typeof(OnlineCalibrationBehavior), behavior);
        }
    }
}

namespace torneTec.PlatformObjects.XCP
{
    using torneTec.PlatformObjects.Common;

    public abstract class XcpBasePlatform : DeviceExtensionBase
    {
        private readonly XcpDevice device;

        protected XcpBasePlatform()
        {
            device = new XcpDevice(GetDeviceGuid(), GetSubModuleNumber(), this);
            InheritanceSettings = new PmInheritanceSettings(this);
        }

        public object Device => device;

        public bool IsAutomated => AutomationFlag.IsAutomated;

        public abstract PfmPlatformType ProvidedPlatformType { get; }

        public abstract string IPAddressPropertyName { get; }

        protected abstract Guid GetDeviceGuid();
        protected abstract int GetSubModuleNumber();
        protected abstract ITransportLayerInfo GetTransportLayerInfo();

        public string Name { get; set; }
        public string DisplayName { get; set; }
        public string UniqueName { get; set; }
        public string ECUImageFullPath { get; set; }
        public string EPK_A2L { get; set; }
        public string EPK_ECU { get; set; }
        public string EPK_Image { get; set; }
        public string ProtocolLayerVersion { get; set; }
        public string TransportLayerVersion { get; set; }
        public bool IsAssignable { get; set; }
        public PageConcept PageConcept { get; set; }
        public PlugState PlugState { get; set; }
        public PlatformProposedCalibrationState ProposedCalibrationState { get; set; }
        public PlatformType Type { get; set; }
        public object ActiveVariableDescription { get; set; }
        public object VariableDescriptions { get; set; }

        public Capabilities Capabilities { get; } = new Capabilities();
        public PmInheritanceSettings InheritanceSettings { get; }
        public PmXCPInstanceSelection XCPInstanceSelection { get; } = new PmXCPInstanceSelection();
        public PmMemorySegments MemorySegments { get; } = new PmMemorySegments();
        public PmXCPResourceProtectionStates ResourceProtectionStates { get; } = new PmXCPResourceProtectionStates();
        public PmXCPResources Resources { get; } = new PmXCPResources();
        public PmXCPSessionStates SessionStates { get; } = new PmXCPSessionStates();
        public PmXCPSlaveIdentifications SlaveIdentification { get; } = new PmXCPSlaveIdentifications();
        public PmXCPSettings XCPSettings { get; } = new PmXCPSettings();

        public ConnectionState ConnectionState => device.Connected ? ConnectionState.ConnectionStateConnected : ConnectionState.ConnectionStateDisconnected;

        public MeasurementState MeasurementState => device.Measuring ? MeasurementState.PlatformMeasurementStateInProgress : MeasurementState.PlatformMeasurementStateStopped;

        public PlatformCalibrationState CalibrationState => device.Calibrating ? PlatformCalibrationState.PlatformCalibrationStateOnline : PlatformCalibrationState.PlatformCalibrationStateOffline;

        public bool GetDevicePropertyValue(string name, out object value) => device.GetPropertyValue(name, out value);

        public bool SetDevicePropertyValue(string name, object value) => device.SetPropertyValue(name, value);

        public void EvalBool(bool ok)
        {
            if (!ok)
            {
                throw new ArgumentException();
            }
        }

        public void CheckDeviceStateDisconnected()
        {
            if (ConnectionState != ConnectionState.ConnectionStateDisconnected)
            {
                throw new InvalidOperationException("The platform is connected.");
            }
        }

        public void Connect() => device.Connect(GetTransportLayerInfo());
        public void Disconnect() => device.Disconnect();
        public bool CanStartMeasurement() => device.Connected && !device.Measuring;
        public bool CanStopMeasurement() => device.Measuring;
        public void StartMeasurement() => device.StartMeasurement();
        public void StopMeasurement() => device.StopMeasurement();
        public bool CanStartOnlineCalibration() => device.Connected && !device.Calibrating;
        public bool CanStopOnlineCalibration() => device.Calibrating;
        public void StartOnlineCalibration() => device.StartOnlineCalibration();
        public void StopOnlineCalibration() => device.StopOnlineCalibration();
        public void ActivateDataPageFreezing() => device.Command(nameof(ActivateDataPageFreezing));
        public void CopyReferencePageToWorkingPage() => device.Command(nameof(CopyReferencePageToWorkingPage));
        public void CopyWorkingPageToReferencePage() => device.Command(nameof(CopyWorkingPageToReferencePage));
        public void PrepareECUForQuickStart() => device.Command(nameof(PrepareECUForQuickStart));
        public void ClearQuickStartConfiguration() => device.Command(nameof(ClearQuickStartConfiguration));

        public virtual object[] ProvideWizardPages(WizardPurpose purpose, int commandID) => WizardPages;

        public object[] WizardPages { get; } = { new object(), new object() };

        protected int FireEvent(EventHandler<EventArgs> handler)
        {
            handler?.Invoke(this, EventArgs.Empty);
            return 0;
        }
    }

    public class PmInheritanceSettings : IPmInheritanceSettings
    {
        private readonly XcpBasePlatform platform;

        public PmInheritanceSettings(XcpBasePlatform platform)
        {
            this.platform = platform;
        }

        public bool InheritanceEnabled { get; set; }

        public bool IPAddressEnabled
        {
            get
            {
                platform.GetDevicePropertyValue(platform.IPAddressPropertyName, out object value);
                return (int)value != 0;
            }
        }
    }

    public class PmXCPInstance
    {
        public int TransportLayerInstance { get; set; }
    }

    public class PmXCPInstanceSelection : IPmXCPInstanceSelection
    {
        public PmXCPInstance SelectedInstance { get; set; }
    }

    public class PmMemorySegments : IPmMemorySegments { }
    public class PmXCPResourceProtectionStates : IPmXCPResourceProtectionStates { }
    public class PmXCPResources : IPmXCPResources { }
    public class PmXCPSessionStates : IPmXCPSessionStates { }
    public class PmXCPSlaveIdentifications : IPmXCPSlaveIdentifications { }
    public class PmXCPSettings : IPmXCPSettings { }

    public class CANIdentifierEditControl { }
    public class OwnerDrawCANIdentifierCell { }
}
