/*
 * Checks how the platform's XCP-on-CAN, acknowledge, identifier and general settings are written
 * to the XcpDevice and read back. Stored reads a raw device value, so each test can compare what a
 * setter wrote with what the interface returns. Writes are tested plainly, while connected (where
 * device settings throw) and under the AppDomain-wide configuration veto, which blocks writes made
 * through the automation interface. The identifier tests run once for master and once for slave
 * through the Identifiers member data.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using torneTec.Common.InterfaceDefinitions.DeviceInterfacesLib.XCP;
using torneTec.PlatformManagement.Automation;
using torneTec.PlatformObjects;
using Xunit;

namespace torneTec.Tests
{
    public class SettingsTests
    {
        /// <summary>
        /// The AppDomain data key for the veto. It is process-wide, so the test that sets it clears
        /// it again in finally.
        /// </summary>
        private const string Veto = "torneTec.PlatformManagement.Automation.ConfigurationAllowed";

        /// <summary>
        /// Unboxes the device value as an int. The result of GetPropertyValue itself is ignored,
        /// and a null or non-int value makes the cast throw.
        /// </summary>
        private static int Stored(XcpOnCanPlatform platform, string name)
        {
            PlatformTests.DeviceOf(platform).GetPropertyValue(name, out object value);
            return (int)value;
        }

        [Fact]
        public void XcpOnCanSettingsAreWrittenToTheDevice()
        {
            var platform = PlatformTests.NewPlatform();
            var changed = new List<string>();
            platform.XCPonCANSettings.PropertyChanged += (s, e) => changed.Add(e.PropertyName);
            IPmXCPonCANSettings settings = ((IPmXCPonCANPlatform)platform).XCPonCANSettings;

            settings.MAX_DLC_REQUIRED = true;
            settings.SetDAQIdentifier = true;
            settings.FdMasterFrameFormat = XcpOnCanFrameFormat.CAN_FD_BRS;
            // Booleans are stored as 1 and 0, and CAN_FD_BRS is stored as 2.
            Assert.Equal(1, Stored(platform, "MAXDLCReq"));
            Assert.Equal(1, Stored(platform, "SET_DAQ_ID"));
            Assert.Equal(2, Stored(platform, "FdMasterFrameFormat"));
            Assert.True(settings.MAX_DLC_REQUIRED && settings.SetDAQIdentifier);
            Assert.Equal(XcpOnCanFrameFormat.CAN_FD_BRS, platform.XCPonCANSettings.FdMasterFrameFormat);

            platform.XCPonCANSettings.MAX_DLC_REQUIRED = false;
            Assert.Equal(0, Stored(platform, "MAXDLCReq"));
            // Writes through the interface and writes directly on the settings object notify
            // alike, one entry per write, so the second MAX_DLC_REQUIRED write appears twice.
            Assert.Equal(new[] { "MAX_DLC_REQUIRED", "SetDAQIdentifier", "FdMasterFrameFormat", "MAX_DLC_REQUIRED" }, changed);
        }

        [Fact]
        public void UnknownStoredFrameFormatReadsAsClassicCan()
        {
            var platform = PlatformTests.NewPlatform();
            // 7 matches no frame format, and reading it yields Classic_CAN rather than an error.
            PlatformTests.DeviceOf(platform).SetPropertyValue("FdMasterFrameFormat", 7);
            Assert.Equal(XcpOnCanFrameFormat.Classic_CAN, ((IPmXCPonCANPlatform)platform).XCPonCANSettings.FdMasterFrameFormat);
        }

        [Fact]
        public void DeviceSettingsAreWrittenOnlyWhileDisconnected()
        {
            var platform = PlatformTests.NewPlatform();
            ((IPmXCPonCANPlatform)platform).Connect();
            var settings = platform.XCPonCANSettings;

            // Every device-backed setter, including those on the nested identifier and acknowledge
            // objects, throws while connected, and nothing is written, as MAXDLCReq staying 0
            // shows.
            Assert.Throws<InvalidOperationException>(() => settings.MAX_DLC_REQUIRED = true);
            Assert.Throws<InvalidOperationException>(() => settings.SetDAQIdentifier = true);
            Assert.Throws<InvalidOperationException>(() => settings.FdMasterFrameFormat = XcpOnCanFrameFormat.CAN_FD);
            Assert.Throws<InvalidOperationException>(() => settings.MasterIdentifier.Value = 0x10);
            Assert.Throws<InvalidOperationException>(() => settings.SlaveIdentifier.Extended = true);
            Assert.Throws<InvalidOperationException>(() => settings.CANAcknowledge.ACK = true);
            Assert.Throws<InvalidOperationException>(() => settings.CANAcknowledge.ACKTimeout = 20);
            Assert.Equal(0, Stored(platform, "MAXDLCReq"));
        }

        [Fact]
        public void ConfigurationVetoBlocksAutomatedWritesWithItsReason()
        {
            var platform = PlatformTests.NewPlatform();
            IPmXCPonCANSettings settings = ((IPmXCPonCANPlatform)platform).XCPonCANSettings;
            IPmXCPonCANGeneralSettings general = ((IPmXCPonCANPlatform)platform).GeneralSettings;
            var writes = new Action[]
            {
                () => settings.MAX_DLC_REQUIRED = true,
                () => settings.SetDAQIdentifier = true,
                () => settings.FdMasterFrameFormat = XcpOnCanFrameFormat.CAN_FD,
                () => settings.MasterIdentifier.Value = 0x10,
                () => settings.MasterIdentifier.Extended = true,
                () => settings.SlaveIdentifier.Value = 0x11,
                () => settings.SlaveIdentifier.Extended = true,
                () => general.CrossRead = true,
                () => general.StartUnplugged = true,
            };
            try
            {
                // With false plus a string reason, every automated write throws, and the reason
                // becomes the exception message.
                AppDomain.CurrentDomain.SetData(Veto, new object[] { false, "measurement running elsewhere" });
                foreach (var write in writes)
                {
                    Assert.Equal("measurement running elsewhere", Assert.Throws<InvalidOperationException>(write).Message);
                }
                // The blocked writes left the device and the general settings untouched.
                Assert.Equal(0, Stored(platform, "MasterIdentifier"));
                Assert.False(platform.GeneralSettings.CrossRead);
                // A write on the settings object itself, rather than through the interface, is not
                // subject to the veto.
                platform.XCPonCANSettings.MAX_DLC_REQUIRED = true;

                // Each of these shapes lets writes through: a non-string reason, an allowed flag
                // of true, or no reason at all.
                foreach (var other in new[] { new object[] { false, 1 }, new object[] { true, "reason" }, new object[] { false } })
                {
                    AppDomain.CurrentDomain.SetData(Veto, other);
                    foreach (var write in writes)
                    {
                        write();
                    }
                }
                // The values from the last write loop are kept.
                Assert.Equal(0x11, Stored(platform, "SlaveIdentifier"));
                Assert.True(platform.GeneralSettings.StartUnplugged);
            }
            finally
            {
                // Cleared even on failure, so later tests in the process do not run under the
                // veto.
                AppDomain.CurrentDomain.SetData(Veto, null);
            }
        }

        public static IEnumerable<object[]> Identifiers()
        {
            yield return new object[] { "Master", "MasterIdentifier", "ExtMasterID" };
            yield return new object[] { "Slave", "SlaveIdentifier", "ExtSlaveID" };
        }

        /// <summary>
        /// Picks the identifier object through the automation interface, so its writes get the
        /// automation checks.
        /// </summary>
        private static IPmCANIdentifier Identifier(XcpOnCanPlatform platform, string which)
        {
            IPmXCPonCANSettings settings = ((IPmXCPonCANPlatform)platform).XCPonCANSettings;
            return which == "Master" ? settings.MasterIdentifier : settings.SlaveIdentifier;
        }

        [Theory]
        [MemberData(nameof(Identifiers))]
        public void CanIdentifierIsStoredWithItsExtendedFlag(string which, string valueKey, string extendedKey)
        {
            var platform = PlatformTests.NewPlatform();
            var identifier = Identifier(platform, which);

            // 0x123 fits the 11-bit standard range, so it stays non-extended.
            identifier.Value = 0x123;
            Assert.Equal(0x123, identifier.Value);
            Assert.False(identifier.Extended);

            // Bit 31 marks an extended id: 0x80000123 is stored as 0x123, with the extended key
            // set to 1.
            identifier.Value = unchecked((int)0x80000123);
            Assert.Equal(0x123, Stored(platform, valueKey));
            Assert.Equal(1, Stored(platform, extendedKey));

            // Writing a value without bit 31 does not clear the flag.
            identifier.Value = 0x456;
            Assert.True(identifier.Extended);
            identifier.Extended = false;
            // 0x800 is above 0x7FF, the largest 11-bit id, so it sets Extended back to true even
            // right after the flag was cleared, and it reads back as 0x800.
            identifier.Value = 0x800;
            Assert.Equal(0x800, identifier.Value);
            Assert.True(identifier.Extended);
        }

        [Theory]
        [MemberData(nameof(Identifiers))]
        public void CorrectedIdentifierIsTakenInteractivelyAndRefusedUnderAutomation(string which, string valueKey, string extendedKey)
        {
            var platform = PlatformTests.NewPlatform();
            var settings = platform.XCPonCANSettings;
            INotifyPropertyChanged grid = which == "Master" ? (INotifyPropertyChanged)settings.MasterIdentifier : settings.SlaveIdentifier;
            var changed = new List<string>();
            grid.PropertyChanged += (s, e) => changed.Add(e.PropertyName);
            settings.PropertyChanged += (s, e) => changed.Add(e.PropertyName);

            // 0x3FFFFFFF is above 0x1FFFFFFF, the largest 29-bit id. Through the automation
            // interface it is refused, nothing is stored and no change is notified.
            Assert.Throws<ArgumentException>(() => Identifier(platform, which).Value = 0x3FFFFFFF);
            Assert.Equal(0, Stored(platform, valueKey));
            Assert.Empty(changed);

            // Written on the class's own identifier objects, the same value is corrected to
            // 0x1FFFFFFF and marked extended.
            if (which == "Master") settings.MasterIdentifier.Value = 0x3FFFFFFF; else settings.SlaveIdentifier.Value = 0x3FFFFFFF;
            Assert.Equal(0x1FFFFFFF, Stored(platform, valueKey));
            Assert.Equal(1, Stored(platform, extendedKey));
            // Each identifier notification is preceded by one for the settings'
            // ...IdentifierForGrid property, and Extended is reported before Value.
            Assert.Equal(new[] { which + "IdentifierForGrid", "Extended", which + "IdentifierForGrid", "Value" }, changed);
        }

        [Fact]
        public void AcknowledgeTimeoutIsScaledClampedAndTruncated()
        {
            var platform = PlatformTests.NewPlatform();
            IPmXCPCanAckSettings ack = ((IPmXCPonCANPlatform)platform).XCPonCANSettings.CANAcknowledge;

            ack.ACK = true;
            // The timeout is stored multiplied by 10000, so 50 gives 500000.
            ack.ACKTimeout = 50;
            Assert.Equal(1, Stored(platform, "DS_XCP_EVAL_ACK"));
            Assert.Equal(500000, Stored(platform, "DS_XCP_ACK_TIMEOUT"));
            Assert.True(ack.ACK);
            Assert.Equal(50, ack.ACKTimeout);

            // 5 would give 50000, which is below the floor, so 100000 is stored.
            ack.ACKTimeout = 5;
            Assert.Equal(100000, Stored(platform, "DS_XCP_ACK_TIMEOUT"));
            // 300000 would give 3000000000, which is past the int range, so 2000000000 is stored.
            ack.ACKTimeout = 300000;
            Assert.Equal(2000000000, Stored(platform, "DS_XCP_ACK_TIMEOUT"));
            // Reading divides by 10000 and truncates, so 509999 reads as 50.
            PlatformTests.DeviceOf(platform).SetPropertyValue("DS_XCP_ACK_TIMEOUT", 509999);
            Assert.Equal(50, ack.ACKTimeout);
        }

        [Fact]
        public void GeneralSettingsReadAndWriteTheBaseValues()
        {
            var platform = PlatformTests.NewPlatform();
            IPmXCPonCANGeneralSettings automation = ((IPmXCPonCANPlatform)platform).GeneralSettings;
            var settings = platform.GeneralSettings;

            // These enum values are cast from numbers only to check that they pass through
            // unchanged.
            automation.AutomaticReconnectBehavior = (AutomaticReconnectBehavior)1;
            automation.ConfirmAutomaticPageSwitch = true;
            automation.CrossRead = true;
            automation.DisplayStatusInformation = true;
            automation.EnablePlatform = true;
            automation.EnableResynchronizePlatform = true;
            automation.InitialPage = (InitialPageType)2;
            automation.ModelIsExecutedInRealTime = true;
            automation.ResumeOnlineCalibrationBehavior = OnlineCalibrationBehavior.Download;
            automation.StartOnlineCalibrationBehavior = OnlineCalibrationBehavior.Download;
            automation.StartUnplugged = true;
            automation.VerifyPageConsistency = true;

            Assert.Equal((AutomaticReconnectBehavior)1, settings.AutomaticReconnectBehavior);
            Assert.True(settings.ConfirmAutomaticPageSwitch && settings.CrossRead && settings.DisplayStatusInformation && settings.EnablePlatform);
            Assert.True(settings.EnableResynchronizePlatform && settings.ModelIsExecutedInRealTime && settings.StartUnplugged && settings.VerifyPageConsistency);
            Assert.Equal((InitialPageType)2, settings.InitialPage);
            Assert.Equal(OnlineCalibrationBehavior.Download, settings.ResumeOnlineCalibrationBehavior);
            Assert.Equal(OnlineCalibrationBehavior.Download, settings.StartOnlineCalibrationBehavior);

            // Writes on the settings object are seen through the interface, and values not written
            // here keep what the interface set.
            settings.CrossRead = false;
            settings.InitialPage = (InitialPageType)3;
            settings.StartOnlineCalibrationBehavior = OnlineCalibrationBehavior.Upload;
            Assert.False(automation.CrossRead);
            Assert.Equal((InitialPageType)3, automation.InitialPage);
            Assert.Equal(OnlineCalibrationBehavior.Upload, automation.StartOnlineCalibrationBehavior);
            Assert.True(automation.StartUnplugged && automation.ModelIsExecutedInRealTime);

            Assert.True(TypeDescriptor.GetProperties(settings)["StartUnplugged"].IsBrowsable);
            Assert.True(automation.SupportsStartOnlineCalibrationBehavior(OnlineCalibrationBehavior.Upload));
            // An undefined value such as 9 is reported as not supported.
            Assert.False(automation.SupportsResumeOnlineCalibrationBehavior((OnlineCalibrationBehavior)9));
        }

        [Fact]
        public void InterfaceSelectionRefreshesAndSearchAttributesFollowTheInheritance()
        {
            var platform = PlatformTests.NewPlatform();
            var grid = platform.InterfaceSelectionForPropertyGrid;
            grid.AvailableChannels.AddRange(new[] { "CAN 1", "CAN 2" });
            // Selects CAN 2 and then removes it from the list behind the grid; the selection is
            // not checked again until the next refresh.
            grid.UpdateAvailableChannelsAndCurrentSelection("CAN 2");
            grid.AvailableChannels.Remove("CAN 2");
            Assert.Equal("CAN 2", grid.SelectedChannel);
            // Reading InterfaceSelection through the interface refreshes it, and the stale CAN 2
            // selection is cleared to null.
            Assert.Same(grid, ((IPmXCPonCANPlatform)platform).InterfaceSelection);
            Assert.Null(grid.SelectedChannel);
            Assert.Same(grid.InterfaceSearchAttributes, platform.InterfaceSearchAttributes);
            Assert.Same(platform.CANSettings, ((IPmXCPonCANPlatform)platform).CANSettings);

            // The search attributes start enabled and stay enabled when only inheritance is turned
            // on.
            Assert.True(platform.InterfaceSearchAttributesEnabled);
            platform.InheritanceSettings.InheritanceEnabled = true;
            Assert.True(platform.InterfaceSearchAttributesEnabled);
            // Once a value is stored under the device's IP address property, the attributes are
            // disabled. With inheritance off again and the platform connected, they stay disabled.
            PlatformTests.DeviceOf(platform).SetPropertyValue(platform.IPAddressPropertyName, 1);
            Assert.False(platform.InterfaceSearchAttributesEnabled);
            platform.InheritanceSettings.InheritanceEnabled = false;
            ((IPmXCPonCANPlatform)platform).Connect();
            Assert.False(platform.InterfaceSearchAttributesEnabled);
        }
    }
}
