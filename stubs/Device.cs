// Stand-in for the XCP device (driver and ECU), its callback interfaces and the transport layer
// description it connects with. It keeps its properties and states; no bus is reached.
using System;
using System.Collections.Generic;
using torneTec.Common.VariableFramework.RasterService.Provider.Xcp.TransportLayer;

namespace torneTec.Common.InterfaceDefinitions.DeviceInterfacesLib
{
    public interface IConnectionDeviceEvents
    {
        int OnPlatformConnected();
        int OnPlatformDisconnected();
        int OnPlatformPlugged();
        int OnPlatformUnplugged();
    }

    public interface ICalibrationDeviceEvents
    {
        int OnPlatformOnlineCalibrationStarted();
        int OnPlatformOnlineCalibrationStarting();
        int OnPlatformOnlineCalibrationStartingFailed();
        int OnPlatformOnlineCalibrationStopped();
    }

    public interface IMeasurementDeviceEvents
    {
        int OnPlatformMeasurementDataLost();
        int OnPlatformMeasurementStarted();
        int OnPlatformMeasurementStarting();
        int OnPlatformMeasurementStartingFailed();
        int OnPlatformMeasurementStopped();
        int OnPlatformMeasurementBufferOverflowDetected(double timestamp);
    }
}

namespace torneTec.Common.InterfaceDefinitions.DeviceInterfacesLib.XCP
{
    public interface IXcpPlatformBase
    {
        void VerifyPropertyValue(int propertyKey, int value, ref object suggestion);
    }

    public class XcpDevice : IXcpPlatformBase
    {
        private const int CanIdentifierKey = 0x10000001;
        private const int MaxCanIdentifier = 0x1FFFFFFF;

        private readonly Dictionary<string, int> properties = new Dictionary<string, int>();
        private readonly object sink;

        public XcpDevice(Guid deviceGuid, int subModuleNumber, object sink)
        {
            DeviceGuid = deviceGuid;
            SubModuleNumber = subModuleNumber;
            this.sink = sink;
        }

        public Guid DeviceGuid { get; }
        public int SubModuleNumber { get; }
        public bool Connected { get; private set; }
        public bool Measuring { get; private set; }
        public bool Calibrating { get; private set; }
        public ITransportLayerInfo TransportLayerInfo { get; private set; }
        public List<string> ReceivedCommands { get; } = new List<string>();

        private DeviceInterfacesLib.IConnectionDeviceEvents ConnectionEvents => (DeviceInterfacesLib.IConnectionDeviceEvents)sink;
        private DeviceInterfacesLib.IMeasurementDeviceEvents MeasurementEvents => (DeviceInterfacesLib.IMeasurementDeviceEvents)sink;
        private DeviceInterfacesLib.ICalibrationDeviceEvents CalibrationEvents => (DeviceInterfacesLib.ICalibrationDeviceEvents)sink;

        public bool GetPropertyValue(string name, out object value)
        {
            properties.TryGetValue(name, out int stored);
            value = stored;
            return true;
        }

        public bool SetPropertyValue(string name, object value)
        {
            properties[name] = value is uint u ? unchecked((int)u) : Convert.ToInt32(value);
            return true;
        }

        public void VerifyPropertyValue(int propertyKey, int value, ref object suggestion)
        {
            if (propertyKey == CanIdentifierKey && unchecked((uint)value) > MaxCanIdentifier)
            {
                suggestion = MaxCanIdentifier;
            }
        }

        public void Connect(ITransportLayerInfo transportLayerInfo)
        {
            TransportLayerInfo = transportLayerInfo;
            Connected = true;
            ConnectionEvents.OnPlatformConnected();
        }

        public void Disconnect()
        {
            StopMeasurement();
            StopOnlineCalibration();
            Connected = false;
            ConnectionEvents.OnPlatformDisconnected();
        }

        public void StartMeasurement()
        {
            MeasurementEvents.OnPlatformMeasurementStarting();
            if (!Connected)
            {
                MeasurementEvents.OnPlatformMeasurementStartingFailed();
                throw new InvalidOperationException("The device is not connected.");
            }
            Measuring = true;
            MeasurementEvents.OnPlatformMeasurementStarted();
        }

        public void StopMeasurement()
        {
            if (Measuring)
            {
                Measuring = false;
                MeasurementEvents.OnPlatformMeasurementStopped();
            }
        }

        public void StartOnlineCalibration()
        {
            CalibrationEvents.OnPlatformOnlineCalibrationStarting();
            if (!Connected)
            {
                CalibrationEvents.OnPlatformOnlineCalibrationStartingFailed();
                throw new InvalidOperationException("The device is not connected.");
            }
            Calibrating = true;
            CalibrationEvents.OnPlatformOnlineCalibrationStarted();
        }

        public void StopOnlineCalibration()
        {
            if (Calibrating)
            {
                Calibrating = false;
                CalibrationEvents.OnPlatformOnlineCalibrationStopped();
            }
        }

        public void Command(string command)
        {
            if (!Connected)
            {
                throw new InvalidOperationException("The device is not connected.");
            }
            ReceivedCommands.Add(command);
        }
    }
}

namespace torneTec.Common.VariableFramework.RasterService.Provider.Xcp.TransportLayer
{
    public enum TransportLayer { Can }

    public interface ITransportLayerInfo
    {
        TransportLayer TransportLayer { get; }
        int TransportLayerInstance { get; }
    }

    public class TransportLayerInfo : ITransportLayerInfo
    {
        public TransportLayerInfo(TransportLayer transportLayer, int transportLayerInstance)
        {
            TransportLayer = transportLayer;
            TransportLayerInstance = transportLayerInstance;
        }

        public TransportLayer TransportLayer { get; }
        public int TransportLayerInstance { get; }
    }
}
