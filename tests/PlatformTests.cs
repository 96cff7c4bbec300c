/*
 * Exercises XcpOnCanPlatform through its automation interface, IPmXCPonCANPlatform, and checks the
 * results on the platform, on the XcpDevice behind it and in the events it raises. NewPlatform
 * builds a platform with a transport-layer instance selected and can log the names of its plain
 * EventHandler<EventArgs> events into a list. The lifecycle tests compare that list against
 * expected sequences, and DeviceOf reaches the device to read what the platform passed on. The
 * assembly-level CollectionBehavior attribute turns off parallel test runs for the whole assembly,
 * so tests that set process-wide AppDomain data cannot overlap with others.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using torneTec.Common.InterfaceDefinitions.DeviceInterfacesLib.XCP;
using torneTec.Common.VariableFramework.RasterService.Provider.Xcp.TransportLayer;
using torneTec.InterfaceDefinitions.PlatformManagement;
using torneTec.PlatformManagement.Automation;
using torneTec.PlatformObjects.Controls.InterfaceSelectionWizardPage;
using torneTec.Platforms.Common.DeviceLib.Automation;
using torneTec.PlatformObjects;
using torneTec.PlatformObjects.XCP;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace torneTec.Tests
{
    public class PlatformTests
    {
        /// <summary>
        /// Events with any other handler type are not logged, such as the data-loss event whose
        /// handler receives MeasurementEventArgs. The logging handlers stay attached for the
        /// platform's lifetime, and a null list leaves the platform without them.
        /// </summary>
        internal static XcpOnCanPlatform NewPlatform(List<string> events = null)
        {
            var platform = new XcpOnCanPlatform();
            // Instance 3 is the value that ConnectAndDisconnect expects to find in the device's
            // transport info after Connect.
            platform.XCPInstanceSelection.SelectedInstance = new PmXCPInstance { TransportLayerInstance = 3 };
            if (events != null)
            {
                foreach (var e in typeof(XcpOnCanPlatform).GetEvents())
                {
                    if (e.EventHandlerType == typeof(EventHandler<EventArgs>))
                    {
                        string name = e.Name;
                        // name is copied per event, so each handler logs the event it is attached
                        // to.
                        e.AddEventHandler(platform, new EventHandler<EventArgs>((s, a) => events.Add(name)));
                    }
                }
            }
            return platform;
        }

        /// <summary>
        /// Throws InvalidCastException if Device is not an XcpDevice.
        /// </summary>
        internal static XcpDevice DeviceOf(XcpOnCanPlatform platform) => (XcpDevice)platform.Device;

        [Fact]
        public void PlatformObjectBuildsItsPartsAndBindsTheXcpOnCanDevice()
        {
            // Uses the plain constructor rather than NewPlatform, so the parts and the device
            // binding must exist before any instance is selected.
            var platform = new XcpOnCanPlatform();
            Assert.NotNull(platform.XCPonCANSettings);
            Assert.NotNull(platform.InterfaceSelectionForPropertyGrid);
            Assert.NotNull(platform.CANSettings);
            Assert.NotNull(platform.GeneralSettings);
            Assert.Equal(PfmPlatformType.PFM_PLATFORM_XCP, platform.ProvidedPlatformType);
            Assert.Equal(new Guid("05367486-A10F-4217-8E18-13386D809149"), DeviceOf(platform).DeviceGuid);
            // Pins the fixed device GUID and sub-module number that the constructor binds.
            Assert.Equal(40, DeviceOf(platform).SubModuleNumber);

            var changed = new List<string>();
            platform.XCPonCANSettings.PropertyChanged += (s, e) => changed.Add(e.PropertyName);
            // After Dispose, identifier writes raise no PropertyChanged on the settings, so the
            // list subscribed before Dispose stays empty.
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

            // Connect must set the device's transport info to CAN with the instance chosen in
            // NewPlatform.
            platform.Connect();
            Assert.Equal(ConnectionState.ConnectionStateConnected, platform.ConnectionState);
            var transport = DeviceOf((XcpOnCanPlatform)platform).TransportLayerInfo;
            Assert.Equal(TransportLayer.Can, transport.TransportLayer);
            Assert.Equal(3, transport.TransportLayerInstance);

            platform.Disconnect();
            Assert.Equal(ConnectionState.ConnectionStateDisconnected, platform.ConnectionState);
            // Of the logged events, only these two fire, in this order; connecting has no Starting
            // or Failed event.
            Assert.Equal(new[] { "PlatformConnected", "PlatformDisconnected" }, events);
        }

        [Fact]
        public void MeasurementStartsAndStopsWhenConnected()
        {
            var events = new List<string>();
            IPmXCPonCANPlatform platform = NewPlatform(events);
            platform.Connect();
            // Cleared so that the comparison below holds only measurement events.
            events.Clear();

            // The Can... checks report true here because the platform is connected;
            // StartingWhileNotConnected shows them false without Connect.
            Assert.True(platform.CanStartMeasurement());
            platform.StartMeasurement();
            Assert.Equal(MeasurementState.PlatformMeasurementStateInProgress, platform.MeasurementState);
            Assert.True(platform.CanStopMeasurement());
            platform.StopMeasurement();
            Assert.Equal(MeasurementState.PlatformMeasurementStateStopped, platform.MeasurementState);
            // Starting comes before Started, while stopping raises a single Stopped event with no
            // Stopping counterpart.
            Assert.Equal(new[] { "PlatformMeasurementStarting", "PlatformMeasurementStarted", "PlatformMeasurementStopped" }, events);
        }

        [Fact]
        public void OnlineCalibrationStartsAndStopsWhenConnected()
        {
            var events = new List<string>();
            IPmXCPonCANPlatform platform = NewPlatform(events);
            platform.Connect();
            events.Clear();

            Assert.True(platform.CanStartOnlineCalibration());
            platform.StartOnlineCalibration();
            Assert.Equal(PlatformCalibrationState.PlatformCalibrationStateOnline, platform.CalibrationState);
            Assert.True(platform.CanStopOnlineCalibration());
            platform.StopOnlineCalibration();
            Assert.Equal(PlatformCalibrationState.PlatformCalibrationStateOffline, platform.CalibrationState);
            // Online calibration follows the same pattern as measurement: Starting, Started, then
            // a single Stopped event.
            Assert.Equal(new[] { "PlatformOnlineCalibrationStarting", "PlatformOnlineCalibrationStarted", "PlatformOnlineCalibrationStopped" }, events);
        }

        [Fact]
        public void StartingWhileNotConnectedFailsWithAnError()
        {
            var events = new List<string>();
            IPmXCPonCANPlatform platform = NewPlatform(events);

            Assert.False(platform.CanStartMeasurement());
            Assert.Throws<InvalidOperationException>(() => platform.StartMeasurement());
            Assert.False(platform.CanStartOnlineCalibration());
            Assert.Throws<InvalidOperationException>(() => platform.StartOnlineCalibration());
            // Each failed start still raises its Starting event first, then the matching
            // StartingFailed event, before throwing; the measurement state stays stopped.
            Assert.Equal(new[] { "PlatformMeasurementStarting", "PlatformMeasurementStartingFailed",
                "PlatformOnlineCalibrationStarting", "PlatformOnlineCalibrationStartingFailed" }, events);
            Assert.Equal(MeasurementState.PlatformMeasurementStateStopped, platform.MeasurementState);
        }

        [Fact]
        public void DisconnectStopsWhatRuns()
        {
            var events = new List<string>();
            IPmXCPonCANPlatform platform = NewPlatform(events);
            platform.Connect();
            platform.StartMeasurement();
            platform.StartOnlineCalibration();
            events.Clear();

            // Disconnect first stops a running measurement, then online calibration, and only then
            // reports the disconnect.
            platform.Disconnect();
            Assert.Equal(new[] { "PlatformMeasurementStopped", "PlatformOnlineCalibrationStopped", "PlatformDisconnected" }, events);
            Assert.Equal(MeasurementState.PlatformMeasurementStateStopped, platform.MeasurementState);
            Assert.Equal(PlatformCalibrationState.PlatformCalibrationStateOffline, platform.CalibrationState);
        }

        [Fact]
        public void PageAndQuickStartCommandsReachTheDeviceOnlyWhenConnected()
        {
            IPmXCPonCANPlatform platform = NewPlatform();
            // Page commands throw while disconnected; this one is the only command checked before
            // Connect.
            Assert.Throws<InvalidOperationException>(() => platform.CopyReferencePageToWorkingPage());

            platform.Connect();
            platform.ActivateDataPageFreezing();
            platform.CopyReferencePageToWorkingPage();
            platform.CopyWorkingPageToReferencePage();
            platform.PrepareECUForQuickStart();
            platform.ClearQuickStartConfiguration();
            // The device logs each command by name in call order, which shows that every call was
            // passed on exactly once.
            Assert.Equal(new[] { "ActivateDataPageFreezing", "CopyReferencePageToWorkingPage", "CopyWorkingPageToReferencePage",
                "PrepareECUForQuickStart", "ClearQuickStartConfiguration" }, DeviceOf((XcpOnCanPlatform)platform).ReceivedCommands);
        }

        [Fact]
        public void PlatformStatusIsReadFromTheBase()
        {
            var platform = NewPlatform();
            platform.Name = "XCP1";
            platform.DisplayName = "XCP on CAN 1";
            platform.UniqueName = "Platform/XCP1";
            platform.ECUImageFullPath = "ecu.hex";
            platform.EPK_A2L = "epk-a2l";
            platform.EPK_ECU = "epk-ecu";
            platform.EPK_Image = "epk-image";
            platform.ProtocolLayerVersion = "1.4";
            platform.TransportLayerVersion = "1.3";
            platform.IsAssignable = true;
            // These enum values are cast from plain numbers; the test only checks that each comes
            // back unchanged through the interface, so any distinct values would do.
            platform.PlugState = (PlugState)1;
            platform.PageConcept = (PageConcept)2;
            platform.ProposedCalibrationState = (PlatformProposedCalibrationState)3;
            platform.Type = (PlatformType)4;
            platform.ActiveVariableDescription = "active.a2l";
            platform.VariableDescriptions = new[] { "active.a2l" };
            IPmXCPonCANPlatform automation = platform;

            Assert.Equal("XCP1", automation.Name);
            Assert.Equal("XCP on CAN 1", automation.DisplayName);
            Assert.Equal("Platform/XCP1", automation.UniqueName);
            Assert.Equal("ecu.hex", automation.ECUImageFullPath);
            Assert.Equal("epk-a2l", automation.EPK_A2L);
            Assert.Equal("epk-ecu", automation.EPK_ECU);
            Assert.Equal("epk-image", automation.EPK_Image);
            Assert.Equal("1.4", automation.ProtocolLayerVersion);
            Assert.Equal("1.3", automation.TransportLayerVersion);
            Assert.True(automation.IsAssignable);
            Assert.Equal((PlugState)1, automation.PlugState);
            Assert.Equal((PageConcept)2, automation.PageConcept);
            Assert.Equal((PlatformProposedCalibrationState)3, automation.ProposedCalibrationState);
            Assert.Equal((PlatformType)4, automation.Type);
            // Assert.Same shows that reference-typed members are handed out as the same objects,
            // not copies.
            Assert.Same(platform.ActiveVariableDescription, automation.ActiveVariableDescription);
            Assert.Same(platform.VariableDescriptions, automation.VariableDescriptions);
            // Without Connect, the states read their initial values: disconnected, stopped and
            // offline.
            Assert.Equal(ConnectionState.ConnectionStateDisconnected, automation.ConnectionState);
            Assert.Equal(MeasurementState.PlatformMeasurementStateStopped, automation.MeasurementState);
            Assert.Equal(PlatformCalibrationState.PlatformCalibrationStateOffline, automation.CalibrationState);
            Assert.Same(platform.Capabilities, automation.Capabilities);
            Assert.Same(platform.InheritanceSettings, automation.InheritanceSettings);
            Assert.Same(platform.MemorySegments, automation.MemorySegments);
            Assert.Same(platform.ResourceProtectionStates, automation.ResourceProtectionStates);
            Assert.Same(platform.Resources, automation.Resources);
            Assert.Same(platform.SessionStates, automation.SessionStates);
            Assert.Same(platform.SlaveIdentification, automation.SlaveIdentification);
            Assert.Same(platform.XCPInstanceSelection, automation.XCPInstanceSelection);
            Assert.Same(platform.XCPSettings, automation.XCPSettings);
            Assert.Same(platform.CANSettings, automation.CANSettings);
            Assert.Same(platform.GeneralSettings, automation.GeneralSettings);
            Assert.Same(platform.InterfaceSelectionForPropertyGrid, automation.InterfaceSelection);
            Assert.Same(platform.XCPonCANSettings, automation.XCPonCANSettings);
        }

        [Fact]
        public void WizardPagesStartWithTheInterfaceSelectionWhenOpenedInThePlatformManager()
        {
            var platform = NewPlatform();
            object[] basePages = platform.WizardPages;

            // For OpenInPmManager, an InterfaceSelectionWizardPage bound to the interface
            // selection is put in front of the base pages.
            object[] pages = platform.ProvideWizardPages(WizardPurpose.OpenInPmManager, 1);
            var first = Assert.IsType<InterfaceSelectionWizardPage>(pages[0]);
            Assert.Same(platform.InterfaceSelectionForPropertyGrid, first.Data);
            Assert.Equal(basePages, pages.Skip(1));

            // For CreateNew, the base array itself is returned unchanged.
            Assert.Same(basePages, platform.ProvideWizardPages(WizardPurpose.CreateNew, 1));
        }

        [Fact]
        public void EachDeviceCallbackRaisesItsEventAndReturnsZero()
        {
            var events = new List<string>();
            var platform = NewPlatform(events);
            // Each logged event has a public parameterless On<EventName> method. Invoked through
            // reflection, it must return 0 and raise exactly its own event once.
            foreach (var e in typeof(XcpOnCanPlatform).GetEvents().Where(e => e.EventHandlerType == typeof(EventHandler<EventArgs>)))
            {
                events.Clear();
                Assert.Equal(0, typeof(XcpOnCanPlatform).GetMethod("On" + e.Name).Invoke(platform, null));
                Assert.Equal(new[] { e.Name }, events);
            }
            // Pins the count at 13, so an added or removed event makes this test fail instead of
            // the loop skipping it silently.
            Assert.Equal(13, typeof(XcpOnCanPlatform).GetEvents().Count(e => e.EventHandlerType == typeof(EventHandler<EventArgs>)));
        }

        [Fact]
        public void BufferOverflowGivesEveryHandlerItsOwnArguments()
        {
            var platform = NewPlatform();
            // With no handler attached, the call still returns 0.
            Assert.Equal(0, platform.OnPlatformMeasurementBufferOverflowDetected(1.5));

            var received = new List<MeasurementEventArgs>();
            platform.PlatformMeasurementDataLossDetected += (s, e) => { received.Add(e); };
            platform.PlatformMeasurementDataLossDetected += (s, e) => received.Add(e);
            // Both handlers get an args object carrying the 2.5 timestamp, but not the same
            // instance, so one handler cannot see what another did to its argument.
            Assert.Equal(0, platform.OnPlatformMeasurementBufferOverflowDetected(2.5));

            Assert.Equal(2, received.Count);
            Assert.NotSame(received[0], received[1]);
            Assert.All(received, e => Assert.Equal(2.5, e.Timestamp));
        }
    }
}
