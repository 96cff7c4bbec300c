/*
 * Exposes the slave CAN identifier of an XCP platform, and its extended-frame flag, through the
 * "SlaveIdentifier" and "ExtSlaveID" device properties of the XcpBasePlatform given to the
 * constructor. Each setter calls CheckDeviceStateDisconnected first, writes through the platform,
 * passes the result to EvalBool and raises PropertyChanged. Setting Value clears bit 31, lets the
 * platform device verify or replace the identifier, and sets Extended to true when the stored
 * identifier is extended. The explicit IPmCANIdentifier members route automation calls through an
 * STAInvoker when it reports InvokeRequired, and otherwise run the public properties inside an
 * AutomationFlag scope.
 */
using System;
using System.ComponentModel;
using System.Runtime.InteropServices;
using torneTec.Visualization;
using torneTec.Visualization.PropertyGrid;
using torneTec.Common.Automation;
using torneTec.Common.InterfaceDefinitions.DeviceInterfacesLib.XCP;
using torneTec.PlatformObjects.XCP;
using pmAutomation = torneTec.PlatformManagement.Automation;
using torneTec.PlatformObjects.Properties;
using System.Runtime.CompilerServices;

namespace torneTec.PlatformObjects
{
    /// <summary>
    /// Represents a proxy object for CAN identifiers used by XCP master.
    /// </summary>
    [ClassInterface(ClassInterfaceType.AutoDispatch)]
    [ComVisible(true)]
    [ComDefaultInterface(typeof(pmAutomation.IPmCANIdentifier))]
    public class SlaveCANIdentifier : pmAutomation.IPmCANIdentifier, INotifyPropertyChanged
    {

        /// <summary>
        /// Bit 31 flags an extended identifier; it is removed before verification and before
        /// storage.
        /// </summary>
        private const UInt32 bit31 = 0x80000000;

        /// <summary>
        /// An identifier counts as extended if bit 31 is set or if it is larger than 2047, the
        /// largest 11-bit value. For example, 0x7FF gives false and 0x1000 gives true.
        /// </summary>
        private bool IsExtendedID(UInt32 canID)
        {

            bool extId = false;

            if ((bit31 & canID) != 0 || (2047 < canID))
            {
                extId = true;
            }

            return extId;
        }


        /// <summary>
        /// Used by every property accessor in this class; the constructor does not check it for
        /// null.
        /// </summary>
        XcpBasePlatform m_platform;
        /// <summary>
        /// Consulted on each explicit interface call to decide whether to marshal.
        /// </summary>
        private STAInvoker m_STAInvoker = new STAInvoker();

        /// <summary>
        /// Constructor of the XCP CAN identifier class.
        /// @ param platform XCP platform.  
        /// </summary>
        public SlaveCANIdentifier(XcpBasePlatform platform)
        {
            m_platform = platform;
        }

        #region IPmCANIdentifier Members

        /// <summary>
        /// Set or gets the extended ID.  
        /// </summary>
        [LocalizableDescription("CAN_ID_EXT_descr", typeof(Resources))]
        [LocalizableDisplayName("CAN_ID_EXT_name", typeof(Resources))]
        [SortOrder(50)]
        [HelpID(50389003)]
        public bool Extended
        {
            get
            {
                object _val;
                // The unboxing cast below needs the property to arrive as a boxed Int32; any other
                // boxed type throws InvalidCastException.
                bool rc = m_platform.GetDevicePropertyValue("ExtSlaveID", out _val);
                m_platform.EvalBool(rc);

                if ((Int32)_val != 0)
                {
                    return true;
                }
                else
                {
                    return false;
                }
            }
            set
            {
                m_platform.CheckDeviceStateDisconnected();
                // Written as 1 for true and 0 for false; the getter treats any nonzero value as
                // true.
                object _val = 0;

                if (value)
                {
                    _val = 1;
                }

                bool rc = m_platform.SetDevicePropertyValue("ExtSlaveID", _val);
                m_platform.EvalBool(rc);

                if (PropertyChanged != null)
                {
                    PropertyChanged(this, new PropertyChangedEventArgs("Extended"));
                }

            }
        }

        #endregion

        #region IPmCANIdentifier Members

        /// <summary>
        /// Indicates the CAN identifier for the XCP slave.  
        /// </summary>
        [LocalizableDisplayName("XCP_PLATFORM_CANSLAVEID_DISPLAYNAME", typeof(Resources))]
        [LocalizableDescription("XCP_PLATFORM_CANSLAVEID_DESCRIPTION", typeof(Resources))]
        [DisplayFormat(DisplayFormat.Hexadecimal)]
        [SortOrder(100)]
        [HelpID(50389004)]
        public int Value
        {
            get
            {
                object _synchId;
                // Returned without the extended flag, which lives in "ExtSlaveID".
                bool rc = m_platform.GetDevicePropertyValue("SlaveIdentifier", out _synchId);
                m_platform.EvalBool(rc);
                return (Int32)_synchId;
            }
            set
            {
                m_platform.CheckDeviceStateDisconnected();
                IXcpPlatformBase _xcpPlatform;
                // check value and fix it if required
                object _value = value;
                object _fixedValue = null;
                bool _foundXcpPlatform = true;

                // mask possible extended flag
                UInt32 u32Value = (UInt32)((Int32)_value);
                // The masked copy goes only to verification; _value still holds the original
                // value, so 0x80000200 is verified as 0x200.
                u32Value = ~bit31 & (u32Value);

                try
                {
                    _xcpPlatform = (IXcpPlatformBase)(m_platform.Device);
                    // The cast of Device or the verification may throw; automation callers then
                    // get the exception, while interactive callers skip the write and still get
                    // PropertyChanged.
                    _xcpPlatform.VerifyPropertyValue(0x10000001
                        , unchecked((Int32)u32Value)
                        , ref _fixedValue);
                }
                catch (Exception exc)
                {
                    if (m_platform.IsAutomated)
                    {
                        throw (exc);
                    }
                    _foundXcpPlatform = false;
                }

                if (_foundXcpPlatform)
                {
                    // A non-null _fixedValue is the device's proposed replacement: automation
                    // callers get an ArgumentException, interactive callers have the replacement
                    // stored.
                    if (_fixedValue != null)
                    {
                        // check values failed, return occured
                        if (m_platform.IsAutomated)
                        {
                            throw (new System.ArgumentException());
                        }
                        _value = _fixedValue;
                    }

                    // Derived from _value, so a caller's bit 31 still selects the extended path.
                    // For example, 0x80000200 sets Extended and stores 0x200, while 0x300 stores
                    // 0x300 and leaves Extended unchanged.
                    UInt32 sid = (UInt32)((Int32)_value);
                    if (IsExtendedID(sid))
                    {
                        // Uses the public Extended setter, which writes "ExtSlaveID" and raises
                        // PropertyChanged("Extended") before "SlaveIdentifier" is written.
                        this.Extended = true;
                        // remove MSB if set
                        sid = (~bit31) & sid;
                    }
                    bool rc = m_platform.SetDevicePropertyValue("SlaveIdentifier", (Int32)sid);
                    m_platform.EvalBool(rc);
                }                
                
                // Raised even when nothing was written because verification threw outside
                // automation.
                if (PropertyChanged != null)
                {
                    PropertyChanged(this, new PropertyChangedEventArgs("Value"));
                }

            }
        }
        #endregion

        #region INotifyPropertyChanged Members

        /// <summary>
        /// Occurs when a property value changes.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;

        #endregion

        #region IPmCANIdentifier Members

        /// <summary>
        /// Automation entry point for Value; marshals through the invoker or wraps the public
        /// property in an AutomationFlag scope.
        /// </summary>
        int pmAutomation.IPmCANIdentifier.Value
        {
            get
            {
                if (m_STAInvoker.InvokeRequired)
                {
                   // The lambda calls this explicit getter again through the invoker, and that
                   // call then opens the AutomationFlag scope.
                   STAInvoker.STACallWrapper<Int32> STACallWrapper = new STAInvoker.STACallWrapper<int>(() => ((pmAutomation.IPmCANIdentifier)this).Value);
                   return m_STAInvoker.Call<Int32>(STACallWrapper);
                }
                else
                {
                    // The using block disposes the AutomationFlag after the getter returns or
                    // throws.
                    using (AutomationFlag flag = new AutomationFlag(true))
                    {
                        return this.Value;
                    }
                }
            }
            set
            {
                if (m_STAInvoker.InvokeRequired)
                {
                    // The invoker passes the value to the lambda as v, so the explicit setter runs
                    // again with the same value.
                    STAInvoker.STACallWrapperVoid<Int32> voidSTACallWrapper = new STAInvoker.STACallWrapperVoid<int>(v => ((pmAutomation.IPmCANIdentifier)this).Value = v);
                    m_STAInvoker.Call<Int32>(voidSTACallWrapper, value);

                }
                else
                {
                    using (AutomationFlag flag = new AutomationFlag(true))
                    {
                        this.Value = value;
                    }
                }
            }
        }

        /// <summary>
        /// Same marshaling and AutomationFlag pattern, applied to the extended flag.
        /// </summary>
        bool pmAutomation.IPmCANIdentifier.Extended
        {
            get
            {
                if (m_STAInvoker.InvokeRequired)
                {
                   STAInvoker.STACallWrapper<bool> callwrapperExtended_get = new STAInvoker.STACallWrapper<bool>(() => ((pmAutomation.IPmCANIdentifier)this).Extended);
                   return m_STAInvoker.Call<bool>(callwrapperExtended_get);
                }
                else
                {
                    using (AutomationFlag flag = new AutomationFlag(true))
                    {
                        return this.Extended;
                    }
                }
            }
            set
            {
                if (m_STAInvoker.InvokeRequired)
                {
                    STAInvoker.STACallWrapperVoid<bool> voidSTACallWrapperExtend_set = new STAInvoker.STACallWrapperVoid<bool>(v => ((pmAutomation.IPmCANIdentifier)this).Extended = v);
                    m_STAInvoker.Call<bool>(voidSTACallWrapperExtend_set, value);
                }
                else
                {
                    using (AutomationFlag flag = new AutomationFlag(true))
                    {
                        this.Extended = value;
                    }
                }
            }
        }

        #endregion
    }
}
