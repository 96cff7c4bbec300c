using System;
using System.Collections.Generic;
using torneTec.Common.InterfaceDefinitions.DeviceInterfacesLib.XCP;
using torneTec.Common.VariableFramework.RasterService.Provider.Xcp.TransportLayer;
using torneTec.InterfaceDefinitions.PlatformManagement;
using torneTec.PlatformManagement.Automation;
using torneTec.PlatformObjects;
using torneTec.PlatformObjects.XCP;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace torneTec.Tests
{
    public class PlatformTests
    {
        internal static XcpOnCanPlatform NewPlatform(List<string> events = null)
        {
            var platform = new XcpOnCanPlatform();
            platform.XCPInstanceSelection.SelectedInstance = new PmXCPInstance { TransportLayerInstance = 3 };
            if (events != null)
            {
                foreach (var e in typeof(XcpOnCanPlatform).GetEvents())
                {
                    if (e.EventHandlerType == typeof(EventHandler<EventArgs>))
                    {
                        string name = e.Name;
                        e.AddEventHandler(platform, new EventHandler<EventArgs>((s, a) => events.Add(name)));
                    }
                }
            }
            return platform;
        }

        internal static XcpDevice DeviceOf(XcpOnCanPlatform platform) => (XcpDevice)platform.Device;

        [Fact]
        public void PlatformObjectBuildsItsPartsAndBindsTheXcpOnCanDevice()
        {
            var platform = new XcpOnCanPlatform();
            Assert.NotNull(platform.XCPonCANSettings);
            Assert.NotNull(platform.InterfaceSelectionForPropertyGrid);
            Assert.NotNull(platform.CANSettings);
            Assert.NotNull(platform.GeneralSettings);
            Assert.Equal(PfmPlatformType.PFM_PLATFORM_XCP, platform.ProvidedPlatformType);
            Assert.Equal(new Guid("05367486-A10F-4217-8E18-13386D809149"), DeviceOf(platform).DeviceGuid);
            Assert.Equal(40, DeviceOf(platform).SubModuleNumber);

            var changed = new List<string>();
            platform.XCPonCANSettings.PropertyChanged += (s, e) => changed.Add(e.PropertyName);
            platform.Dispose();
            platform.XCPonCANSettings.MasterIdentifier.Value = 0x100;
            platform.XCPonCANSettings.SlaveIdentifier.Value = 0x101;
            Assert.Empty(changed);
        }

        [Fact]
        public void ConnectAndDisconnectGoThroughTheDeviceOverCan()
        {
            var events = new List<string>();
            IPmXCPonCANPlatform platform = NewPlatform(events);

            platform.Connect();
            Assert.Equal(ConnectionState.ConnectionStateConnected, platform.ConnectionState);
            var transport = DeviceOf((XcpOnCanPlatform)platform).TransportLayerInfo;
            Assert.Equal(TransportLayer.Can, transport.TransportLayer);
            Assert.Equal(3, transport.TransportLayerInstance);

            platform.Disconnect();
            Assert.Equal(ConnectionState.ConnectionStateDisconnected, platform.ConnectionState);
            Assert.Equal(new[] { "PlatformConnected", "PlatformDisconnected" }, events);
        }
    }
}
