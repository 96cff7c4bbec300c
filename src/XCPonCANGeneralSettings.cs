namespace torneTec.PlatformObjects
{
    using System;
    using System.ComponentModel;
    using System.Runtime.InteropServices;
    using torneTec.Common.Automation;
    using torneTec.PlatformObjects.Common;
    using torneTec.PlatformObjects.Common.Inheritance;
    using torneTec.Visualization;
    using torneTec.Visualization.PropertyGrid;

    /// <summary>
    /// Represents the general settings of the XCP on CAN device.
    /// </summary>
    /// <seealso cref="torneTec.PlatformObjects.Common.Inheritance.InheritanceGeneralSettingsBaseCalibrationDevice" />
    [ComVisible(true)]
    [ComDefaultInterface(typeof(PlatformManagement.Automation.IPmXCPonCANGeneralSettings))]
    [Guid("0DD805BA-CB0B-436E-8BFE-E10D9771B715")]
    public class XCPonCANGeneralSettings : InheritanceGeneralSettingsBaseCalibrationDevice, 
        PlatformManagement.Automation.IPmXCPonCANGeneralSettings
    {
        #region " Member Fields "

        /// <summary>
        /// The platform object (needed for caption of start unplugged setting).
        /// </summary>
        XcpOnCanPlatform platform;

        /// <summary>
        /// The invoker that routes automation calls to the STA thread.
        /// </summary>
        private STAInvoker m_STAInvoker = new STAInvoker();

        #endregion " Member Fields "

        #region " Constructor "

        /// <summary>
        /// Initializes a new instance of the <see cref="XCPonCANGeneralSettings"/> class.
        /// </summary>
        /// <param name="platform">The platform.</param>
        public XCPonCANGeneralSettings(DeviceExtensionBase platform)
            : base(platform)
        {
            // The cast throws InvalidCastException unless the device extension passed in is an
            // XcpOnCanPlatform, so this settings class can only be built for that platform.
            this.platform = (XcpOnCanPlatform)platform;
        }

        #endregion " Constructor "

        #region " Hide Inherited Properties "

        /// <summary>
        /// Gets or sets a value indicating whether the platform is started in a disconnected state (unplugged).
        /// </summary>
        [SortOrder(-20)]
        [LocalizableDisplayName("XCP_START_UNPLUGGED_NAME", "torneTec.PlatformObjects.Properties.Resources", "torneTec.Platform.XcpDeviceExtension")]
        [LocalizableDescription("XCP_START_UNPLUGGED_DESCRIPTION", "torneTec.PlatformObjects.Properties.Resources", "torneTec.Platform.XcpDeviceExtension")]
        [DependencyInvokeBinding("ConnectionState", PlatformManagement.Automation.ConnectionState.clOnline)]
        [HelpID(50389008)]
        [System.ComponentModel.Browsable(true)]
        public override bool StartUnplugged
        {
            get
            {
                // The override keeps the inherited value and behaviour. It exists so that the grid
                // attributes above can make this setting visible and set its sort order, caption
                // and help entry.
                return base.StartUnplugged;
            }
            set
            {
                // The value is stored only by the base class, and this override adds no checks of
                // its own.
                base.StartUnplugged = value;
            }
        }

        #endregion " Hide Inherited Properties "

        #region " Automation Helpers "

        /// <summary>
        /// Reads a value on the STA thread with the automation flag set.
        /// </summary>
        private T InvokeGet<T>(Func<T> getter)
        {
            if (m_STAInvoker.InvokeRequired)
            {
                // Re-enters InvokeGet on the STA thread, where InvokeRequired is false, so the
                // automation flag is set on the thread that runs the getter rather than on the
                // calling thread.
                return m_STAInvoker.Call<T>(() => InvokeGet(getter));
            }
            // The using block clears the flag again even if the getter throws.
            using (new AutomationFlag(true))
            {
                return getter();
            }
        }

        /// <summary>
        /// Writes a value on the STA thread with the automation flag set.
        /// </summary>
        private void InvokeSet<T>(T value, Action<T> setter)
        {
            if (m_STAInvoker.InvokeRequired)
            {
                // The value is handed to the invoker as an argument, and InvokeSet is re-entered
                // on the STA thread, so the lock check and the write both run there.
                m_STAInvoker.Call<T>(v => InvokeSet(v, setter), value);
                return;
            }
            using (new AutomationFlag(true))
            {
                setter(value);
            }
        }

        /// <summary>
        /// Throws if the configuration is currently locked for automation.
        /// </summary>
        private static void CheckConfigurationAllowed()
        {
            // The slot is read as a two-element array: element 0 is a bool saying whether
            // configuration is allowed, element 1 is the message to report. A missing slot or an
            // array of any other shape counts as allowed.
            object[] state = AppDomain.CurrentDomain.GetData("torneTec.PlatformManagement.Automation.ConfigurationAllowed") as object[];
            // Writes are blocked only when element 0 is a bool equal to false.
            if (state != null && state.Length == 2 && state[0] is bool && !(bool)state[0])
            {
                string message = state[1] as string;
                // If writes are blocked but no string message is stored, nothing is thrown and the
                // write goes ahead.
                if (message != null)
                {
                    throw new InvalidOperationException(message);
                }
            }
        }

        #endregion " Automation Helpers "

        #region IPmXCPonCANGeneralSettingsLateBinding Members

        /// <summary>
        /// Gets or sets the automatic reconnect behavior.
        /// </summary>
        PlatformManagement.Automation.AutomaticReconnectBehavior PlatformManagement.Automation.IPmXCPonCANGeneralSettings.AutomaticReconnectBehavior
        {
            get
            {
                // Explicit interface members can only be reached through the interface, so this
                // unqualified name binds to the class property and does not call back into this
                // accessor.
                return InvokeGet(() => AutomaticReconnectBehavior);
            }
            set
            {
                InvokeSet(value, v =>
                {
                    // The lock is checked on the STA thread with the flag set, before anything is
                    // assigned, so a blocked write leaves the setting unchanged.
                    CheckConfigurationAllowed();
                    AutomaticReconnectBehavior = v;
                });
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether to confirm automatic active page switching.
        /// </summary>
        bool PlatformManagement.Automation.IPmXCPonCANGeneralSettings.ConfirmAutomaticPageSwitch
        {
            get
            {
                return InvokeGet(() => ConfirmAutomaticPageSwitch);
            }
            set
            {
                InvokeSet(value, v =>
                {
                    CheckConfigurationAllowed();
                    ConfirmAutomaticPageSwitch = v;
                });
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether to allow cross-read/write.
        /// </summary>
        bool PlatformManagement.Automation.IPmXCPonCANGeneralSettings.CrossRead
        {
            get
            {
                return InvokeGet(() => CrossRead);
            }
            set
            {
                InvokeSet(value, v =>
                {
                    CheckConfigurationAllowed();
                    CrossRead = v;
                });
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether to display the status information.
        /// </summary>
        bool PlatformManagement.Automation.IPmXCPonCANGeneralSettings.DisplayStatusInformation
        {
            get
            {
                return InvokeGet(() => DisplayStatusInformation);
            }
            set
            {
                InvokeSet(value, v =>
                {
                    CheckConfigurationAllowed();
                    DisplayStatusInformation = v;
                });
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether to allow the online connection to the platform.
        /// </summary>
        bool PlatformManagement.Automation.IPmXCPonCANGeneralSettings.EnablePlatform
        {
            get
            {
                return InvokeGet(() => EnablePlatform);
            }
            set
            {
                InvokeSet(value, v =>
                {
                    CheckConfigurationAllowed();
                    EnablePlatform = v;
                });
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether to reinitialize calibration variables automatically at simulator start.
        /// </summary>
        bool PlatformManagement.Automation.IPmXCPonCANGeneralSettings.EnableResynchronizePlatform
        {
            get
            {
                return InvokeGet(() => EnableResynchronizePlatform);
            }
            set
            {
                InvokeSet(value, v =>
                {
                    CheckConfigurationAllowed();
                    EnableResynchronizePlatform = v;
                });
            }
        }

        /// <summary>
        /// Gets or sets the type and number of the page that is activated when the simulator started.
        /// </summary>
        PlatformManagement.Automation.InitialPageType PlatformManagement.Automation.IPmXCPonCANGeneralSettings.InitialPage
        {
            get
            {
                return InvokeGet(() => InitialPage);
            }
            set
            {
                InvokeSet(value, v =>
                {
                    CheckConfigurationAllowed();
                    InitialPage = v;
                });
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether to model is executed during runtime.
        /// </summary>
        bool PlatformManagement.Automation.IPmXCPonCANGeneralSettings.ModelIsExecutedInRealTime
        {
            get
            {
                // base. skips any override of this property in classes derived from this one.
                return InvokeGet(() => base.ModelIsExecutedInRealTime);
            }
            set
            {
                InvokeSet(value, v =>
                {
                    CheckConfigurationAllowed();
                    // As with the getter, base. writes the base implementation directly and skips
                    // overrides in derived classes.
                    base.ModelIsExecutedInRealTime = v;
                });
            }
        }

        /// <summary>
        /// Gets or sets the behavior of the platform when starting online calibration in case it's already done.
        /// </summary>
        PlatformManagement.Automation.OnlineCalibrationBehavior PlatformManagement.Automation.IPmXCPonCANGeneralSettings.ResumeOnlineCalibrationBehavior
        {
            get
            {
                return InvokeGet(() => ResumeOnlineCalibrationBehavior);
            }
            set
            {
                InvokeSet(value, v =>
                {
                    CheckConfigurationAllowed();
                    ResumeOnlineCalibrationBehavior = v;
                });
            }
        }

        /// <summary>
        /// Gets or sets the startup behavior of the platform related to online calibration.
        /// </summary>
        PlatformManagement.Automation.OnlineCalibrationBehavior PlatformManagement.Automation.IPmXCPonCANGeneralSettings.StartOnlineCalibrationBehavior
        {
            get
            {
                return InvokeGet(() => StartOnlineCalibrationBehavior);
            }
            set
            {
                InvokeSet(value, v =>
                {
                    CheckConfigurationAllowed();
                    StartOnlineCalibrationBehavior = v;
                });
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether the platform is started in a disconnected state (unplugged).
        /// </summary>
        bool PlatformManagement.Automation.IPmXCPonCANGeneralSettings.StartUnplugged
        {
            get
            {
                // This resolves to the override above, which forwards to the base property, so
                // scripts and the property grid read the same value.
                return InvokeGet(() => StartUnplugged);
            }
            set
            {
                InvokeSet(value, v =>
                {
                    CheckConfigurationAllowed();
                    // The write goes through the override, which stores the value in the base
                    // class, so the grid attributes have no effect on what scripts can write.
                    StartUnplugged = v;
                });
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether the paging consistency is verified.
        /// </summary>
        bool PlatformManagement.Automation.IPmXCPonCANGeneralSettings.VerifyPageConsistency
        {
            get
            {
                return InvokeGet(() => VerifyPageConsistency);
            }
            set
            {
                InvokeSet(value, v =>
                {
                    CheckConfigurationAllowed();
                    VerifyPageConsistency = v;
                });
            }
        }

        /// <summary>
        /// Checks if a specified online calibration resuming behavior is supported.
        /// </summary>
        bool PlatformManagement.Automation.IPmXCPonCANGeneralSettings.SupportsResumeOnlineCalibrationBehavior(PlatformManagement.Automation.OnlineCalibrationBehavior Behavior)
        {
            // The support query runs on the STA thread with the automation flag set, the same way
            // as the property reads.
            return InvokeGet(() => base.SupportsResumeOnlineCalibrationBehavior(Behavior));
        }

        /// <summary>
        /// Checks if a specified online calibration startup behavior is supported.
        /// </summary>
        bool PlatformManagement.Automation.IPmXCPonCANGeneralSettings.SupportsStartOnlineCalibrationBehavior(PlatformManagement.Automation.OnlineCalibrationBehavior Behavior)
        {
            // The support query runs on the STA thread with the automation flag set, the same way
            // as the property reads.
            return InvokeGet(() => base.SupportsStartOnlineCalibrationBehavior(Behavior));
        }

        #endregion
    }
}
