// Stand-in for the host's automation interfaces (the IPm… types, their enums and the platform
// events) that src/ implements or hands out, the measurement event arguments and the platform
// management types. Members are exactly those src/ implements.
using System;
using torneTec.Platforms.Common.DeviceLib.Automation;

namespace torneTec.PlatformManagement.Automation
{
    public enum ConnectionState
    {
        ConnectionStateDisconnected = 0,
        ConnectionStateConnected = 1,
        Disconnected = ConnectionStateDisconnected,
        clOnline = ConnectionStateConnected,
    }

    public enum XcpOnCanFrameFormat { Classic_CAN = 0, CAN_FD = 1, CAN_FD_BRS = 2 }
    public enum MeasurementState { PlatformMeasurementStateStopped, PlatformMeasurementStateInProgress }
    public enum PlatformCalibrationState { PlatformCalibrationStateOffline, PlatformCalibrationStateOnline }
    public enum PlatformProposedCalibrationState { }
    public enum PlugState { }
    public enum PageConcept { }
    public enum PlatformType { }
    public enum AutomaticReconnectBehavior { }
    public enum InitialPageType { }
    public enum OnlineCalibrationBehavior { Upload, Download }

    public class Capabilities { }

    public interface IPmCANSettings { }
    public interface IPmCANInterfaceSelection { }
    public interface IPmInheritanceSettings { }
    public interface IPmMemorySegments { }
    public interface IPmXCPResourceProtectionStates { }
    public interface IPmXCPResources { }
    public interface IPmXCPSessionStates { }
    public interface IPmXCPSlaveIdentifications { }
    public interface IPmXCPInstanceSelection { }
    public interface IPmXCPSettings { }

    public interface IPmXCPCanAckSettings
    {
        bool ACK { get; set; }
        int ACKTimeout { get; set; }
    }

    public interface IPmCANIdentifier
    {
        bool Extended { get; set; }
        int Value { get; set; }
    }

    public interface IPmXCPonCANSettings
    {
        IPmXCPCanAckSettings CANAcknowledge { get; }
        XcpOnCanFrameFormat FdMasterFrameFormat { get; set; }
        bool MAX_DLC_REQUIRED { get; set; }
        IPmCANIdentifier MasterIdentifier { get; }
        bool SetDAQIdentifier { get; set; }
        IPmCANIdentifier SlaveIdentifier { get; }
    }

    public interface IPmXCPonCANGeneralSettings
    {
        AutomaticReconnectBehavior AutomaticReconnectBehavior { get; set; }
        bool ConfirmAutomaticPageSwitch { get; set; }
        bool CrossRead { get; set; }
        bool DisplayStatusInformation { get; set; }
        bool EnablePlatform { get; set; }
        bool EnableResynchronizePlatform { get; set; }
        InitialPageType InitialPage { get; set; }
        bool ModelIsExecutedInRealTime { get; set; }
        OnlineCalibrationBehavior ResumeOnlineCalibrationBehavior { get; set; }
        OnlineCalibrationBehavior StartOnlineCalibrationBehavior { get; set; }
        bool StartUnplugged { get; set; }
        bool VerifyPageConsistency { get; set; }
        bool SupportsResumeOnlineCalibrationBehavior(OnlineCalibrationBehavior Behavior);
        bool SupportsStartOnlineCalibrationBehavior(OnlineCalibrationBehavior Behavior);
    }

    public interface IPmXCPonCANPlatform
    {
        object ActiveVariableDescription { get; }
        IPmCANSettings CANSettings { get; }
        PlatformCalibrationState CalibrationState { get; }
        Capabilities Capabilities { get; }
        ConnectionState ConnectionState { get; }
        string DisplayName { get; }
        string ECUImageFullPath { get; }
        string EPK_A2L { get; }
        string EPK_ECU { get; }
        string EPK_Image { get; }
        IPmXCPonCANGeneralSettings GeneralSettings { get; }
        IPmInheritanceSettings InheritanceSettings { get; }
        IPmCANInterfaceSelection InterfaceSelection { get; }
        bool IsAssignable { get; }
        MeasurementState MeasurementState { get; }
        IPmMemorySegments MemorySegments { get; }
        string Name { get; }
        PageConcept PageConcept { get; }
        PlugState PlugState { get; }
        PlatformProposedCalibrationState ProposedCalibrationState { get; }
        string ProtocolLayerVersion { get; }
        IPmXCPResourceProtectionStates ResourceProtectionStates { get; }
        IPmXCPResources Resources { get; }
        IPmXCPSessionStates SessionStates { get; }
        IPmXCPSlaveIdentifications SlaveIdentification { get; }
        string TransportLayerVersion { get; }
        PlatformType Type { get; }
        string UniqueName { get; }
        object VariableDescriptions { get; }
        IPmXCPInstanceSelection XCPInstanceSelection { get; }
        IPmXCPSettings XCPSettings { get; }
        IPmXCPonCANSettings XCPonCANSettings { get; }

        void ActivateDataPageFreezing();
        bool CanStartMeasurement();
        bool CanStartOnlineCalibration();
        bool CanStopMeasurement();
        bool CanStopOnlineCalibration();
        void ClearQuickStartConfiguration();
        void Connect();
        void CopyReferencePageToWorkingPage();
        void CopyWorkingPageToReferencePage();
        void Disconnect();
        void PrepareECUForQuickStart();
        void StartMeasurement();
        void StartOnlineCalibration();
        void StopMeasurement();
        void StopOnlineCalibration();
    }

    public interface IConnectionEvents
    {
        event EventHandler<EventArgs> PlatformConnected;
        event EventHandler<EventArgs> PlatformDisconnected;
        event EventHandler<EventArgs> PlatformPlugged;
        event EventHandler<EventArgs> PlatformUnplugged;
    }

    public interface ICalibrationEvents
    {
        event EventHandler<EventArgs> PlatformOnlineCalibrationStarted;
        event EventHandler<EventArgs> PlatformOnlineCalibrationStarting;
        event EventHandler<EventArgs> PlatformOnlineCalibrationStartingFailed;
        event EventHandler<EventArgs> PlatformOnlineCalibrationStopped;
    }

    public interface IMeasurementEvents
    {
        event EventHandler<EventArgs> PlatformMeasurementDataLost;
        event EventHandler<EventArgs> PlatformMeasurementStarted;
        event EventHandler<EventArgs> PlatformMeasurementStarting;
        event EventHandler<EventArgs> PlatformMeasurementStartingFailed;
        event EventHandler<EventArgs> PlatformMeasurementStopped;
        event MeasurementEventHandler PlatformMeasurementDataLossDetected;
    }
}

namespace torneTec.PlatformManagement.Automation.Internal
{
    public interface IPmCANIdentifierInternal { }
}

namespace torneTec.Platforms.Common.DeviceLib.Automation
{
    public delegate void MeasurementEventHandler(object sender, MeasurementEventArgs e);

    public class MeasurementEventArgs : EventArgs
    {
        public MeasurementEventArgs(double timestamp)
        {
            Timestamp = timestamp;
        }

        public double Timestamp { get; }
    }
}

namespace torneTec.InterfaceDefinitions.PlatformManagement
{
    public enum PfmPlatformType { PFM_PLATFORM_XCP }
    public enum WizardPurpose { OpenInPmManager, CreateNew }

    [AttributeUsage(AttributeTargets.Class)]
    public class ConfigureAttribute : Attribute
    {
        public ConfigureAttribute(bool configure)
        {
            Configure = configure;
        }

        public bool Configure { get; }
    }
}
