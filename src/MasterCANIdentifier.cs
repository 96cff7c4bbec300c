/*
 * Exposes the master CAN identifier of an XCP platform, and its extended-frame flag, as two
 * properties. They read and write the "MasterIdentifier" and "ExtMasterID" device properties
 * through the XcpBasePlatform passed to the constructor. Both setters call
 * CheckDeviceStateDisconnected first and raise PropertyChanged at the end. The Value setter clears
 * bit 31, lets the platform device verify the identifier, and sets Extended to true itself when
 * the final identifier needs an extended frame. The explicit IPmCANIdentifier members serve
 * automation clients: they marshal through an STAInvoker when it reports InvokeRequired, and
 * otherwise call the public properties inside an AutomationFlag scope.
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
    [ClassInterface(ClassInterfaceType.AutoDispatch)]
    [ComVisible(true)]
    [ComDefaultInterface(typeof(pmAutomation.IPmCANIdentifier))]
    public class MasterCANIdentifier : pmAutomation.IPmCANIdentifier, INotifyPropertyChanged
    {
        /// <summary>
        /// Bit 31 marks an identifier as extended; the Value setter clears it before an identifier
        /// is verified and before it is stored.
        /// </summary>
        private const UInt32 bit31 = 0x80000000;


        /// <summary>
        /// Returns true when the identifier does not fit the 11-bit standard range: either bit 31
        /// is set or the value exceeds 2047 (0x7FF). For example, 0x7FF gives false, 0x800 gives
        /// true and 0x80000100 gives true.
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
        /// Every read, write, state check and result evaluation in this class goes through this
        /// platform; the constructor stores it without a null check.
        /// </summary>
        XcpBasePlatform m_platform;
        /// <summary>
        /// Asked on every automation call whether the call has to be marshaled before the public
        /// property runs.
        /// </summary>
        private STAInvoker m_STAInvoker = new STAInvoker();

        /// <summary>
        /// Constructor of the XCP CAN identifier class.
        /// @ param platform XCP platform.  
        /// </summary>
        public MasterCANIdentifier(XcpBasePlatform platform)
        {
            m_platform = platform;
        }

        #region IPmCANIdentifier Members

        /// <summary>
        /// Set or gets the extended ID.  
        /// </summary>
        [LocalizableDescription("CAN_ID_EXT_descr", typeof(Resources))]
        [LocalizableDisplayName("CAN_ID_EXT_name", typeof(Resources))]
        [HelpID(50389000)]
        [SortOrder(50)]
        public bool Extended
        {
            get
            {
                object _val;
                // The result goes to EvalBool before the value is used; the unboxing cast below
                // needs a boxed Int32 and throws InvalidCastException for any other boxed type.
                bool rc = m_platform.GetDevicePropertyValue("ExtMasterID", out _val);
                m_platform.EvalBool(rc);

                // Any nonzero stored value counts as extended, not only 1.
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
                // Stored as the integer 1 or 0, which the getter's nonzero test reads back as true
                // or false.
                object _val = 0;

                if (value)
                {
                    _val = 1;
                }

                bool rc = m_platform.SetDevicePropertyValue("ExtMasterID", _val);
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
        /// Indicates the CAN identifier for the XCP master.  
        /// </summary>
        [LocalizableDisplayName("XCP_PLATFORM_CANMASTERID_DISPLAYNAME", typeof(Resources))]
        [LocalizableDescription("XCP_PLATFORM_CANMASTERID_DESCRIPTION", typeof(Resources))]
        [DisplayFormat(DisplayFormat.Hexadecimal)]
        [HelpID(50389001)]
        [SortOrder(100)]
        public int Value
        {
            get
            {
                object _synchId;
                // Returned as stored; whether the identifier is extended is kept separately in
                // "ExtMasterID" and read through Extended.
                bool rc = m_platform.GetDevicePropertyValue("MasterIdentifier", out _synchId);
                m_platform.EvalBool(rc);
                return (Int32)_synchId;
            }
            set
            {
                // Verification, the optional Extended change and the write all follow this state
                // check.
                m_platform.CheckDeviceStateDisconnected();
                IXcpPlatformBase _xcpPlatform;
                // check value and fix it if required                
                object _value = value;
                object _fixedValue = null;
                bool _foundXcpPlatform = true;

                // mask possible extended flag
                UInt32 u32Value = (UInt32)((Int32)_value);
                // Only the verification call uses this masked copy; _value keeps the caller's
                // original value. For example, 0x80000123 is verified as 0x123.
                u32Value = (~bit31) & (u32Value);

                try
                {
                    _xcpPlatform = (IXcpPlatformBase)(m_platform.Device);
                    _xcpPlatform.VerifyPropertyValue(0x10000001 /* ID */
                        , unchecked((Int32)u32Value)                                 /* Protocol Value that user wants to set*/
                        , ref _fixedValue);           /* out parameter shows value that should used, if any */
                }
                catch (Exception exc)
                {
                    // Automation callers get the exception; interactive callers get no write at
                    // all, only the PropertyChanged event at the end.
                    if (m_platform.IsAutomated)
                    {
                        throw (exc);
                    }
                    _foundXcpPlatform = false;
                }

                if (_foundXcpPlatform)
                {                                
                    // A non-null _fixedValue means the device proposes a different value:
                    // automation callers get an ArgumentException, interactive callers have the
                    // proposed value written instead.
                    if (_fixedValue != null)
                    {
                        // check values failed, return occured
                        if (m_platform.IsAutomated)
                        {
                            throw (new System.ArgumentException());
                        }
                        _value = _fixedValue;
                    }

                    // Built from _value, the original or proposed value, so a set bit 31 still
                    // counts as extended here. For example, 0x80000123 sets Extended and stores
                    // 0x123, 0x800 sets Extended and stores 0x800, and 0x100 stores 0x100 and
                    // leaves Extended as it was, because this setter never clears it.
                    UInt32 mid = (UInt32)((Int32)_value);
                    if (IsExtendedID(mid))
                    {
                        // Goes through the public Extended setter, so "ExtMasterID" is written and
                        // PropertyChanged("Extended") is raised before the identifier itself is
                        // written.
                        this.Extended = true;
                        // remove MSB if set
                        mid = (~bit31) & mid;
                    }
                    bool rc = m_platform.SetDevicePropertyValue("MasterIdentifier", (Int32)mid);
                    m_platform.EvalBool(rc);
                }

                // Raised even when the verification threw outside automation and nothing was
                // written.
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
        /// Explicit implementation used by automation clients; the public Value property carries
        /// the property-grid attributes.
        /// </summary>
        int pmAutomation.IPmCANIdentifier.Value
        {
            get
            {
                if (m_STAInvoker.InvokeRequired)
                {
                   // The lambda calls this same explicit getter again through the invoker, and
                   // that call then opens the AutomationFlag scope.
                   STAInvoker.STACallWrapper<Int32> STACallWrapper = new STAInvoker.STACallWrapper<int>(() => ((pmAutomation.IPmCANIdentifier)this).Value);
                   return m_STAInvoker.Call<Int32>(STACallWrapper);
                }
                else
                {
                    // The public getter runs inside an AutomationFlag scope created with true; the
                    // using block disposes the scope when the getter returns or throws.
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
                    // The value is passed to the invoker, which hands it to the lambda as v, so
                    // the explicit setter runs again with the same value.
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
        /// Uses the same marshaling and AutomationFlag pattern as Value, here for the extended
        /// flag.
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
