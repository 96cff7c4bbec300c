/*
 * Exposes the XCP master's CAN identifier and its extended-ID flag as properties backed by device
 * properties of an XcpBasePlatform, for both a property grid and COM automation. The public
 * properties read and write the device values through the platform, run its disconnected-state
 * check before writes, and raise PropertyChanged themselves. The explicit IPmCANIdentifier members
 * move the call onto the STAInvoker's thread when needed, then open an AutomationFlag scope,
 * honour an AppDomain configuration-allowed entry, and forward to the public properties. Setting
 * Value can also switch Extended on when the identifier needs more than 11 bits.
 */
using System;
using static torneTec.Common.Automation.STAInvoker;
using torneTec.Common.InterfaceDefinitions.DeviceInterfacesLib.XCP;
using torneTec.PlatformManagement.Automation;
using torneTec.PlatformManagement.Automation.Internal;
using torneTec.PlatformObjects.XCP;
using torneTec.Visualization.PropertyGrid;
using torneTec.Visualization;
using System.ComponentModel;
using System.Runtime.InteropServices;
using torneTec.Common.Automation;
using System.Runtime.ExceptionServices;

namespace torneTec.PlatformObjects
{
    /// <summary>
    /// COM sees this class through IPmCANIdentifier as its default interface under a fixed GUID.
    /// </summary>
    [ComVisible(true)]
    [Guid("B891FE54-B685-4A68-832F-550B795A8AC1")]
    [ComDefaultInterface(typeof(IPmCANIdentifier))]
    public class XCPMasterCANIdentifier : IPmCANIdentifier, IPmCANIdentifierInternal, INotifyPropertyChanged
    {
        /// <summary>
        /// Tells each explicit interface accessor whether it must re-enter itself through the
        /// invoker instead of running on the current thread.
        /// </summary>
        STAInvoker m_STAInvoker = new STAInvoker();

        /// <summary>
        /// All device reads and writes, the state check and the IsAutomated switch go through this
        /// platform, set once in the constructor.
        /// </summary>
        XcpBasePlatform platform;
        public XCPMasterCANIdentifier(XcpBasePlatform platform)
        {
            this.platform = platform;
        }

        [SortOrder(50)]
        [LocalizableDisplayName("CAN_ID_EXT_name", "torneTec.PlatformObjects.Properties.Resources", "torneTec.Platform.XcpDeviceExtension")]
        [LocalizableDescription("CAN_ID_EXT_master_descr", "torneTec.PlatformObjects.Properties.Resources", "torneTec.Platform.XcpDeviceExtension")]
        [HelpID(50389000)]
        public bool Extended
        {
            get
            {
                object valueObj;
                bool success = platform.GetDevicePropertyValue("ExtMasterID", out valueObj);
                platform.EvalBool(success);

                // The device keeps the flag as an int, so any nonzero value reads as true; the
                // cast fails if the stored object is not a boxed int.
                return ((int)valueObj != 0);
            }

            set
            {
                platform.CheckDeviceStateDisconnected();

                // Written as 1 or 0 so the getter's int cast and nonzero test read it back.
                object valueObj = (true == value) ? 1 : 0;

                //write to device
                bool success = platform.SetDevicePropertyValue("ExtMasterID", valueObj);
                platform.EvalBool(success);

                //PropertyChanged event will not be fires on SetDevicePropertyValue().
                if (null != PropertyChanged)
                {
                    PropertyChanged(this, new PropertyChangedEventArgs("Extended"));
                }
            }
        }

        [SortOrder(100)]
        [LocalizableDisplayName("XCP_PLATFORM_CANMASTERID_DISPLAYNAME", "torneTec.PlatformObjects.Properties.Resources", "torneTec.Platform.XcpDeviceExtension")]
        [LocalizableDescription("XCP_PLATFORM_CANMASTERID_DESCRIPTION", "torneTec.PlatformObjects.Properties.Resources", "torneTec.Platform.XcpDeviceExtension")]
        [HelpID(50389001)]
        [DisplayFormat(Visualization.PropertyGrid.DisplayFormat.Hex)]
        public int Value
        {
            get
            {
                object valueObj;
                bool success = platform.GetDevicePropertyValue("MasterIdentifier", out valueObj);
                platform.EvalBool(success);

                return (int)valueObj;
            }

            set
            {
                platform.CheckDeviceStateDisconnected();

                object valueObj = value;

                object correctValueObj = null;

                bool success = true;
                // The int-to-uint cast keeps the bit pattern, so -2147483648 becomes 0x80000000
                // and the mask below turns it into 0.
                uint canid = (uint)(int)valueObj;

                //clear bit31 => bit31 not supported
                canid &= (~bit31);

                // Verification sees the identifier with bit 31 cleared; a non-null correctValueObj
                // afterwards means the device proposed a different allowed value. In automated
                // mode the exception is rethrown with its original stack, otherwise the write is
                // skipped.
                try
                {
                    ((IXcpPlatformBase)platform.Device).VerifyPropertyValue(268435457, (int)canid, ref correctValueObj);
                }
                catch (System.Exception ex)
                {
                    if (true == platform.IsAutomated)
                    {
                        //Pass on
                        ExceptionDispatchInfo.Capture(ex).Throw();
                    }
                    else
                    {
                        success = false;
                    }
                }

                if (success)
                {
                    if (null != correctValueObj)
                    {
                        // if verify has modified the settign to allowed range assign it now
                        if (true == platform.IsAutomated)
                        {
                            // Automated callers get an error instead of a silently replaced value.
                            throw new System.ArgumentException();
                        }
                        else
                        {
                            valueObj = correctValueObj;
                        }
                    }

                    // valueObj still holds the caller's value with bit 31 intact, or the corrected
                    // value, so a set bit 31 here selects an extended ID. Example: 0x80000123
                    // turns Extended on and stores 0x123, while 0x7FF stores 0x7FF and leaves
                    // Extended as it was.
                    canid = (uint)(int)valueObj;

                    //IsExtended?
                    if (IsExtendedID(canid))
                    {
                        //enable extended ID (message id supported and bit31 = 1)
                        //call Extended directly
                        Extended = true;

                        //clear bit31
                        canid &= (~bit31);
                    }

                    //write masterID to device
                    success = platform.SetDevicePropertyValue("MasterIdentifier", (int)canid);
                    platform.EvalBool(success);
                }

                // Raised even when interactive verification failed and nothing was written.
                if (null != PropertyChanged)
                {
                    PropertyChanged(this, new PropertyChangedEventArgs("Value"));
                }
            }
        }

        /// <summary>
        /// Mask 0x80000000, used as the caller's marker for an extended identifier.
        /// </summary>
        const uint bit31 = 1U << 31;

        private bool IsExtendedID(uint canID)
        {
            bool extended = false;

            // An ID counts as extended if bit 31 is set or it exceeds 0x7FF, the largest 11-bit
            // standard ID: 0x7FF gives false, 0x800 gives true.
            if ((bit31 & canID) != 0 || canID > 0x7FF)
            {
                extended = true;
            }

            return extended;
        }


        bool IPmCANIdentifier.Extended
        {
            get
            {
                if (m_STAInvoker.InvokeRequired)
                {
                    // The delegate is bound by the accessor's explicit-interface metadata name, so
                    // this same getter reruns on the invoker's thread; renaming the interface or
                    // namespace breaks this string.
                    Delegate d = Delegate.CreateDelegate(typeof(STAInvoker.STACallWrapper<bool>), this, "torneTec.PlatformManagement.Automation.IPmCANIdentifier.get_Extended");
                    return m_STAInvoker.Call((STACallWrapper<bool>)d);
                }

                // Public getter runs inside the AutomationFlag scope.
                using (new AutomationFlag(true))
                {
                    return Extended;
                }
            }
            set
            {
                if (m_STAInvoker.InvokeRequired)
                {
                    Delegate d = Delegate.CreateDelegate(typeof(STAInvoker.STACallWrapperVoid<bool>), this, "torneTec.PlatformManagement.Automation.IPmCANIdentifier.set_Extended");
                    m_STAInvoker.Call((STACallWrapperVoid<bool>)d, value);
                    return;
                }

                using (new AutomationFlag(true))
                {
                    // The entry is expected as a two-element array of a bool and a message; the
                    // write is refused with that message only when the bool is false and the
                    // message is a non-null string, and any other shape lets it through.
                    object[] cfg = AppDomain.CurrentDomain.GetData("torneTec.PlatformManagement.Automation.ConfigurationAllowed") as object[];

                    if (null != cfg && 2 == cfg.Length)
                    {
                        if (cfg[0] is System.Boolean && false == (bool)cfg[0])
                        {
                            string s = cfg[1] as string;
                            if (null != s)
                            {
                                throw new System.InvalidOperationException(s);
                            }
                        }
                    }

                    // The public setter does the state check, the device write and the change
                    // event.
                    this.Extended = value;
                }
            }
        }

        /// <summary>
        /// Same thread-marshalling, flag and configuration-check pattern as Extended, forwarding to
        /// the public Value property.
        /// </summary>
        int IPmCANIdentifier.Value
        {
            get
            {
                if (m_STAInvoker.InvokeRequired)
                {
                    Delegate d = Delegate.CreateDelegate(typeof(STAInvoker.STACallWrapper<int>), this, "torneTec.PlatformManagement.Automation.IPmCANIdentifier.get_Value");
                    return m_STAInvoker.Call((STACallWrapper<int>)d);
                }

                using (new AutomationFlag(true))
                {
                    return Value;
                }
            }
            set
            {
                if (m_STAInvoker.InvokeRequired)
                {
                    // Rebinds to this setter by its metadata name and passes the value along.
                    Delegate d = Delegate.CreateDelegate(typeof(STAInvoker.STACallWrapperVoid<int>), this, "torneTec.PlatformManagement.Automation.IPmCANIdentifier.set_Value");
                    m_STAInvoker.Call((STACallWrapperVoid<int>)d, value);
                    return;
                }

                using (new AutomationFlag(true))
                {
                    object[] cfg = AppDomain.CurrentDomain.GetData("torneTec.PlatformManagement.Automation.ConfigurationAllowed") as object[];

                    if (null != cfg && 2 == cfg.Length)
                    {
                        if (cfg[0] is System.Boolean && false == (bool)cfg[0])
                        {
                            string s = cfg[1] as string;
                            if (null != s)
                            {
                                throw new System.InvalidOperationException(s);
                            }
                        }
                    }

                    // Goes through verification, so in this automated scope out-of-range values
                    // throw rather than being corrected.
                    this.Value = value;
                }
            }
        }

        /// <summary>
        /// Raised explicitly by both setters because the device write does not raise it; handlers
        /// run on the setter's thread.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;
    }
}
