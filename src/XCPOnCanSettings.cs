/*
 * Exposes the XCP-on-CAN settings of an XcpBasePlatform as objects that a property grid can edit
 * and that COM automation can call. Each property reads or writes a named device property through
 * the platform's GetDevicePropertyValue and SetDevicePropertyValue. Booleans are stored as the
 * ints 0 and 1, and a failed access raises ArgumentException through EvalBool. Device-writing
 * setters call CheckDeviceStateDisconnected before writing, and they raise PropertyChanged only
 * after the write succeeds. XcpOnCanSettings owns a master identifier, a slave identifier and CAN
 * acknowledge settings, all built on the same platform, and it relays identifier changes as
 * changes of its ForGrid properties. The explicit interface members re-dispatch through an
 * STAInvoker when needed, run inside an AutomationFlag scope, and setters first consult the
 * AppDomain "ConfigurationAllowed" entry.
 */
using torneTec.PlatformObjects.XCP;
using torneTec.Visualization.PropertyGrid;
using System;
using System.ComponentModel;
using System.Runtime.InteropServices;

namespace torneTec.PlatformObjects
{
    /// <summary>
    /// COM-visible settings object whose default interface is IPmXCPonCANSettings. That interface
    /// is implemented explicitly at the end of the class, so COM clients reach the grid-facing
    /// public properties only through those wrappers.
    /// </summary>
    [ComVisible(true)]
    [ComDefaultInterface(typeof(torneTec.PlatformManagement.Automation.IPmXCPonCANSettings))]
    [Guid("76D633B7-C758-42F9-911B-07EA36078CA3")]
    public class XcpOnCanSettings : INotifyPropertyChanged, torneTec.PlatformManagement.Automation.IPmXCPonCANSettings, IDisposable
    {
        /// <summary>
        /// Single platform shared by this object and the three child objects created in the
        /// constructor, so all of them read and write the same device properties.
        /// </summary>
        XcpBasePlatform platform;
        /// <summary>
        /// The child objects are created once and never replaced; the grid and automation getters
        /// always hand out these same instances.
        /// </summary>
        XCPMasterCANIdentifier masterCANID;
        XCPSlaveCANIdentifier slaveCANID;
        XCPCanAckSettings canAck;
        /// <summary>
        /// Used both as the device property name and as the PropertyChanged name, which matches the
        /// public property FdMasterFrameFormat.
        /// </summary>
        private const string DevPropFdMasterFrameFormat = "FdMasterFrameFormat";

        #region fields for automation support

        /// <summary>
        /// One invoker per instance; its InvokeRequired decides whether an automation accessor
        /// calls itself again through the invoker or runs directly.
        /// </summary>
        private torneTec.Common.Automation.STAInvoker m_STAInvoker = new torneTec.Common.Automation.STAInvoker();

        #endregion

        /// <summary>
        ///  Constructor of XcpOnCanSettings.
        /// </summary>
        /// <param name="platform">
        /// Reference to the XCP on CAN platform.
        /// </param>
        public XcpOnCanSettings(XcpBasePlatform platform)
        {
            // Stored before the children are built, although each child receives the platform
            // argument directly.
            this.platform = platform;
            masterCANID = new XCPMasterCANIdentifier(platform);
            slaveCANID = new XCPSlaveCANIdentifier(platform);
            canAck = new XCPCanAckSettings(platform);
            // These subscriptions keep this object attached to the child identifiers until Dispose
            // detaches them; the CAN acknowledge settings are not subscribed, so their changes are
            // not relayed.
            masterCANID.PropertyChanged += MasterCANID_PropertyChanged;
            slaveCANID.PropertyChanged += SlaveCANID_PropertyChanged;
        }


        /// <summary>
        /// A change to any property of the master identifier, whether Extended or Value, is
        /// reported to this object's listeners as a change of MasterIdentifierForGrid. The child's
        /// own property name is dropped.
        /// </summary>
        private void MasterCANID_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs("MasterIdentifierForGrid"));
            }
        }

        /// <summary>
        /// Same relay as for the master: any slave identifier change becomes a
        /// SlaveIdentifierForGrid notification on this object.
        /// </summary>
        private void SlaveCANID_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs("SlaveIdentifierForGrid"));
            }
        }

        /// <summary>
        /// clean up on disposing
        /// </summary>
        public void Dispose()
        {
            // Only detaches the two handlers added in the constructor; the children and the STA
            // invoker are left as they are.
            masterCANID.PropertyChanged -= MasterCANID_PropertyChanged;
            slaveCANID.PropertyChanged -= SlaveCANID_PropertyChanged;
        }

        /// <summary>
        /// Evaluates a boolean value and throws an exception if not ok. 
        /// </summary>
        /// <param name="ok">Boolean value that should be evaluated</param>
        public void EvalBool(bool ok)
        {
            // Throws ArgumentException without a message. This class calls it after every device
            // property get and set, so a false result from the platform never reaches the caller
            // as a value.
            if (ok == false)
            {
                throw (new ArgumentException());
            }
        }

        /// <summary>
        /// Hidden from the grid, but several properties below name it, with the Disconnected value,
        /// in their DependencyInvokeBinding attributes.
        /// </summary>
        [Browsable(false)]
        public torneTec.PlatformManagement.Automation.ConnectionState ConnectionState
        {
            get
            {
                // Defaults to Disconnected so that a failing platform query still yields a value.
                torneTec.PlatformManagement.Automation.ConnectionState state = PlatformManagement.Automation.ConnectionState.Disconnected;
                // Any exception from the platform is swallowed, and the getter then reports
                // Disconnected instead of propagating the error.
                try
                {
                    state = platform.ConnectionState;
                }
                catch (Exception) 
                {
                }
                return state;
            }
        }

        /// <summary>
        /// Specifies whether to set the MAX_DLC_REQUIRED bit in the Command Receive Object.
        /// </summary>
        [SortOrder(-3),
        LocalizableDisplayName("XCP_PLATFORM_MAXDLCREQU_DISPLAYNAME", "torneTec.PlatformObjects.Properties.Resources", "torneTec.Platform.XcpDeviceExtension"),
        LocalizableDescription("XCP_PLATFORM_MAXDLCREQU_DESCRIPTION", "torneTec.PlatformObjects.Properties.Resources", "torneTec.Platform.XcpDeviceExtension"),
        DependencyInvokeBinding("ConnectionState", torneTec.PlatformManagement.Automation.ConnectionState.Disconnected),
        torneTec.Visualization.HelpID(50389005)]
        public bool MAX_DLC_REQUIRED
        {
            get
            {
                // The device returns a boxed int. Casting it to int throws InvalidCastException if
                // another type comes back.
                Object value;
                bool ok = platform.GetDevicePropertyValue("MAXDLCReq", out value);
                EvalBool(ok);
                // Any nonzero value counts as true: 0 gives false, while 1 or 2 give true.
                return (int)value == 0 ? false : true;
            }
            set
            {
                // Checked before anything is written, so a connected device is never changed. The
                // notification below is raised only if both this check and the write succeed.
                platform.CheckDeviceStateDisconnected();
                // Mirrors the getter: false is stored as boxed int 0 and true as 1.
                Object v = value == false ? 0 : 1;
                bool ok = platform.SetDevicePropertyValue("MAXDLCReq", v);
                EvalBool(ok);
                if (PropertyChanged != null)
                {
                    PropertyChanged(this,
                     new PropertyChangedEventArgs("MAX_DLC_REQUIRED"));
                }
            }
        }

        /// <summary>
        /// Specifies whether to set the DAQ Identifier.
        /// </summary>
        [SortOrder(-4),
        LocalizableDisplayName("XCP_PLATFORM_SETDAQID_DISPLAYNAME", "torneTec.PlatformObjects.Properties.Resources", "torneTec.Platform.XcpDeviceExtension"),
        LocalizableDescription("XCP_PLATFORM_SETDAQID_DESCRIPTION", "torneTec.PlatformObjects.Properties.Resources", "torneTec.Platform.XcpDeviceExtension"),
        DependencyInvokeBinding("ConnectionState", torneTec.PlatformManagement.Automation.ConnectionState.Disconnected),
        torneTec.Visualization.HelpID(50388996)]
        public bool SetDAQIdentifier
        {
            get
            {
                Object value;
                // Same int-to-bool mapping as MAX_DLC_REQUIRED, but for the "SET_DAQ_ID" device
                // property.
                bool ok = platform.GetDevicePropertyValue("SET_DAQ_ID", out value);
                EvalBool(ok);
                return (int)value == 0 ? false : true;
            }
            set
            {
                // The connection check comes before the write, and EvalBool comes before the
                // event, so listeners are notified only of stored values.
                platform.CheckDeviceStateDisconnected();
                Object v = value == false ? 0 : 1;
                bool ok = platform.SetDevicePropertyValue("SET_DAQ_ID", v);
                EvalBool(ok);
                if (PropertyChanged != null)
                {
                    PropertyChanged(this,
                     new PropertyChangedEventArgs("SetDAQIdentifier"));
                }
            }
        }

        /// <summary>
        /// Specifies the master identifier.
        /// </summary>
        [Browsable(false)]
        public XCPMasterCANIdentifier MasterIdentifier
        {
            // Returns the same instance as MasterIdentifierForGrid. This one is hidden from the
            // grid and is what the automation getter hands out.
            get
            {
                return masterCANID;
            }
        }

        /// <summary>
        /// Specifies the master identifier (For the usage within the grid).
        /// </summary>
        [SortOrder(100),
         LocalizableDisplayName("XCP_PLATFORM_CANMASTERID_DISPLAYNAME", "torneTec.PlatformObjects.Properties.Resources", "torneTec.Platform.XcpDeviceExtension"),
         LocalizableDescription("XCP_PLATFORM_CANMASTERID_DESCRIPTION", "torneTec.PlatformObjects.Properties.Resources", "torneTec.Platform.XcpDeviceExtension"),
         torneTec.Visualization.HelpID(50388998),
         EditControlCell(typeof(CANIdentifierEditControl)),
         OwnerDrawCell(typeof(OwnerDrawCANIdentifierCell)),
         DependencyInvokeBinding("ConnectionState", torneTec.PlatformManagement.Automation.ConnectionState.Disconnected)]
        public XCPMasterCANIdentifier MasterIdentifierForGrid
        {
            get
            {
                // The grid gets the live child object; edits in its cell go through the child's
                // own setters, which write to the device.
                return masterCANID;
            }
            // The assigned value is discarded and masterCANID stays the same instance. This setter
            // only raises the change notification.
            set
            {
                if (PropertyChanged != null)
                {
                    PropertyChanged(this, new PropertyChangedEventArgs("MasterIdentifierForGrid"));
                }
            }
        }

        /// <summary>
        /// Specifies the slave identifier.
        /// </summary>
        [Browsable(false)]
        public XCPSlaveCANIdentifier SlaveIdentifier
        {
            get
            {
                // Same instance as SlaveIdentifierForGrid, hidden from the grid and used by the
                // automation getter.
                return slaveCANID;
            }
        }

        /// <summary>
        /// Specifies the slave identifier.
        /// </summary>
        [SortOrder(-2),
         LocalizableDisplayName("XCP_PLATFORM_CANSLAVEID_DISPLAYNAME", "torneTec.PlatformObjects.Properties.Resources", "torneTec.Platform.XcpDeviceExtension"),
         LocalizableDescription("XCP_PLATFORM_CANSLAVEID_DESCRIPTION", "torneTec.PlatformObjects.Properties.Resources", "torneTec.Platform.XcpDeviceExtension"),
         torneTec.Visualization.HelpID(50388999),
         EditControlCell(typeof(CANIdentifierEditControl)),
         OwnerDrawCell(typeof(OwnerDrawCANIdentifierCell)),
         DependencyInvokeBinding("ConnectionState", torneTec.PlatformManagement.Automation.ConnectionState.Disconnected)]
        public XCPSlaveCANIdentifier SlaveIdentifierForGrid
        {
            get
            {
                return slaveCANID;
            }
            // As with the master identifier, the incoming value is ignored; the setter only
            // announces a change of SlaveIdentifierForGrid.
            set
            {
                if (PropertyChanged != null)
                {
                    PropertyChanged(this, new PropertyChangedEventArgs("SlaveIdentifierForGrid"));
                }
            }
        }

        /// <summary>
        /// Specifies the FD Master frame format
        /// </summary>
        [SortOrder(-3),
        LocalizableDisplayName("XCP_ON_CAN_PLATFORM_FD_MASTER_CAN_FRAME_FORMAT_DISPLAYNAME", "torneTec.PlatformObjects.Properties.Resources", "torneTec.Platform.XcpDeviceExtension"),
        LocalizableDescription("XCP_ON_CAN_PLATFORM_FD_MASTER_CAN_FRAME_FORMAT_DESCRIPTION", "torneTec.PlatformObjects.Properties.Resources", "torneTec.Platform.XcpDeviceExtension"),
        torneTec.Visualization.HelpID(50491960),
        DependencyInvokeBinding("ConnectionState", torneTec.PlatformManagement.Automation.ConnectionState.Disconnected)]
        public torneTec.PlatformManagement.Automation.XcpOnCanFrameFormat FdMasterFrameFormat
        {
            get
            {
                Object value;
                // Read through the shared name constant, so the getter, the setter and the
                // notification all use one string.
                var value_ok = platform.GetDevicePropertyValue(XcpOnCanSettings.DevPropFdMasterFrameFormat, out value);
                EvalBool(value_ok);

                // Fallback for device values the enum does not define: for example, a stored
                // number with no matching member yields Classic_CAN instead of an exception.
                var format = PlatformManagement.Automation.XcpOnCanFrameFormat.Classic_CAN;
                // Enum.IsDefined expects the boxed value to have the enum's underlying type or the
                // enum type itself; other types make it throw ArgumentException.
                if (Enum.IsDefined(typeof(PlatformManagement.Automation.XcpOnCanFrameFormat), value))
                {
                    format = (PlatformManagement.Automation.XcpOnCanFrameFormat)value;
                }

                return format;
            }
            set
            {
                // throws exception if platform is currently connected
                platform.CheckDeviceStateDisconnected();

                // Stored as the enum's int value, matching the int the getter checks with
                // Enum.IsDefined.
                var format = (int)value;
                var write_ok = platform.SetDevicePropertyValue(XcpOnCanSettings.DevPropFdMasterFrameFormat, format);
                EvalBool(write_ok);
                // The event name comes from the constant, which equals the property name.
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(XcpOnCanSettings.DevPropFdMasterFrameFormat));
            }
        }


        /// <summary>
        /// ExpandableObjectConverter lets the grid expand the acknowledge settings into their own
        /// sub-properties. SortOrder -100 places them before the other entries that use sort order.
        /// </summary>
        [TypeConverter(typeof(ExpandableObjectConverter))]
        [SortOrder(-100),
        LocalizableDisplayName("IDS_DISPLAY_NAME_CAN_ACK_SETTINGS", 
                "torneTec.PlatformObjects.XCP.Resources.XcpResource", 
                "torneTec.PlatformBase"),
        LocalizableDescription("IDS_DESCRIPTION_CAN_ACK_SETTINGS",
                "torneTec.PlatformObjects.XCP.Resources.XcpResource",
                "torneTec.PlatformBase"),
        torneTec.Visualization.HelpID(50389007)]
        public XCPCanAckSettings CANAcknowledge
        {
            get
            {
                // Read-only; the instance built in the constructor is always returned, and no
                // change of it is relayed by this object.
                return canAck;
            }
        }


        #region Regions of INotifyPropertyChanged

        /// <summary>
        /// Event occurs wenn property has changed.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;

        #endregion

        #region functions of IXCPp on CAN interface automation support

        /// <summary>
        /// Automation accessor pattern used throughout: if the invoker reports that a switch is
        /// needed, a delegate is bound by name to this same explicit accessor and run through the
        /// invoker. Otherwise the public property is read inside an AutomationFlag scope.
        /// </summary>
        torneTec.PlatformManagement.Automation.IPmXCPCanAckSettings torneTec.PlatformManagement.Automation.IPmXCPonCANSettings.CANAcknowledge
        {
            get
            {
                #region STA invoke

                if (m_STAInvoker.InvokeRequired)
                {
                    // The name string must match this explicit accessor exactly;
                    // Delegate.CreateDelegate throws ArgumentException if no method with that name
                    // fits the delegate type.
                    var Wrapper = (torneTec.Common.Automation.STAInvoker.STACallWrapper<torneTec.PlatformManagement.Automation.IPmXCPCanAckSettings>)Delegate.CreateDelegate(
                        typeof(torneTec.Common.Automation.STAInvoker.STACallWrapper<torneTec.PlatformManagement.Automation.IPmXCPCanAckSettings>),
                        this,
                        "torneTec.PlatformManagement.Automation.IPmXCPonCANSettings.get_CANAcknowledge");
                    return m_STAInvoker.Call(Wrapper);
                }

                #endregion STA invoke

                // The using block disposes the flag even if the getter throws.
                using (new torneTec.Common.Automation.AutomationFlag(true))
                {
                    return CANAcknowledge;
                }
            }
        }

        /// <summary>
        /// Automation view of the frame format; reads and writes go to the public
        /// FdMasterFrameFormat property after thread dispatch.
        /// </summary>
        torneTec.PlatformManagement.Automation.XcpOnCanFrameFormat torneTec.PlatformManagement.Automation.IPmXCPonCANSettings.FdMasterFrameFormat
        {
            get
            {
                #region STA invoke

                if (m_STAInvoker.InvokeRequired)
                {
                    var del = (torneTec.Common.Automation.STAInvoker.STACallWrapper<torneTec.PlatformManagement.Automation.XcpOnCanFrameFormat>)Delegate.CreateDelegate(
                        typeof(torneTec.Common.Automation.STAInvoker.STACallWrapper<torneTec.PlatformManagement.Automation.XcpOnCanFrameFormat>),
                        this,
                        "torneTec.PlatformManagement.Automation.IPmXCPonCANSettings.get_FdMasterFrameFormat");
                    // The getter's result comes back through the invoker, so the caller receives
                    // the value read on the invoker's side.
                    return m_STAInvoker.Call(del);
                }

                #endregion STA invoke

                using (new torneTec.Common.Automation.AutomationFlag(automated: true))
                {
                    return FdMasterFrameFormat;
                }
            }
            set
            {
                #region STA invoke

                // The setter dispatches through the void wrapper and returns immediately, so the
                // write below runs only on the direct path.
                if (m_STAInvoker.InvokeRequired)
                {
                    var del = (torneTec.Common.Automation.STAInvoker.STACallWrapperVoid<torneTec.PlatformManagement.Automation.XcpOnCanFrameFormat>)Delegate.CreateDelegate(
                        typeof(torneTec.Common.Automation.STAInvoker.STACallWrapperVoid<torneTec.PlatformManagement.Automation.XcpOnCanFrameFormat>),
                        this,
                        "torneTec.PlatformManagement.Automation.IPmXCPonCANSettings.set_FdMasterFrameFormat");
                    m_STAInvoker.Call(del, value);
                    return;
                }

                #endregion STA invoke

                using (new torneTec.Common.Automation.AutomationFlag(automated: true))
                {
                    // Configuration gate: the write is refused only when the AppDomain entry is an
                    // object[] of length 2 whose first element is the bool false. For example,
                    // {false, "busy"} throws InvalidOperationException("busy"). A missing entry, a
                    // different length, or true as the first element lets the write proceed.
                    if (AppDomain.CurrentDomain.GetData("torneTec.PlatformManagement.Automation.ConfigurationAllowed") is object[] confAllowed &&
                        (confAllowed.Length == 2) && (confAllowed[0] is bool) && ((bool)confAllowed[0] == false))
                    {
                        // If the first element is false but the second is not a string, nothing is
                        // thrown and the write goes ahead.
                        if (confAllowed[1] is string reasonString)
                        {
                            throw new InvalidOperationException(reasonString);
                        }
                    }

                    // Assigning the public property still applies its own disconnected-state
                    // check, so a connected device rejects the write even when configuration is
                    // allowed.
                    FdMasterFrameFormat = value;
                }
            }
        }

        /// <summary>
        /// Automation view of MAX_DLC_REQUIRED, using the same dispatch, flag and configuration
        /// gate as the frame format wrapper.
        /// </summary>
        bool torneTec.PlatformManagement.Automation.IPmXCPonCANSettings.MAX_DLC_REQUIRED
        {
            get
            {
                #region STA invoke

                if (m_STAInvoker.InvokeRequired)
                {
                    var Wrapper = (torneTec.Common.Automation.STAInvoker.STACallWrapper<bool>)Delegate.CreateDelegate(
                        typeof(torneTec.Common.Automation.STAInvoker.STACallWrapper<bool>),
                        this,
                        "torneTec.PlatformManagement.Automation.IPmXCPonCANSettings.get_MAX_DLC_REQUIRED");
                    return m_STAInvoker.Call(Wrapper);
                }

                #endregion STA invoke

                using (new torneTec.Common.Automation.AutomationFlag(true))
                {
                    // Returns the public property's value, with its nonzero-means-true mapping of
                    // the device int.
                    return MAX_DLC_REQUIRED;
                }
            }
            set
            {
                #region STA invoke

                if (m_STAInvoker.InvokeRequired)
                {
                    var Wrapper = (torneTec.Common.Automation.STAInvoker.STACallWrapperVoid<bool>)Delegate.CreateDelegate(
                        typeof(torneTec.Common.Automation.STAInvoker.STACallWrapperVoid<bool>),
                        this,
                        "torneTec.PlatformManagement.Automation.IPmXCPonCANSettings.set_MAX_DLC_REQUIRED");
                    // The void wrapper carries the value to the accessor that is called through
                    // the invoker; nothing more happens on this path.
                    m_STAInvoker.Call(Wrapper, value);
                    return;
                }

                #endregion STA invoke

                using (new torneTec.Common.Automation.AutomationFlag(true))
                {
                    // Same gate as for the frame format: only {false, string} stops the write, and
                    // it does so with the string as the exception message.
                    if (AppDomain.CurrentDomain.GetData("torneTec.PlatformManagement.Automation.ConfigurationAllowed") is object[] confAllowed &&
                        (confAllowed.Length == 2) && (confAllowed[0] is bool) && ((bool)confAllowed[0] == false))
                    {
                        if (confAllowed[1] is string reasonString)
                        {
                            throw new InvalidOperationException(reasonString);
                        }
                    }

                    // Delegates to the public setter, which checks the connection, writes 0 or 1,
                    // and raises MAX_DLC_REQUIRED.
                    MAX_DLC_REQUIRED = value;
                }
            }
        }

        /// <summary>
        /// Exposes the concrete master identifier through IPmCANIdentifier. There is no setter, so
        /// automation can change the identifier's fields but not swap the object.
        /// </summary>
        torneTec.PlatformManagement.Automation.IPmCANIdentifier torneTec.PlatformManagement.Automation.IPmXCPonCANSettings.MasterIdentifier
        {
            get
            {
                #region STA invoke

                if (m_STAInvoker.InvokeRequired)
                {
                    var Wrapper = (torneTec.Common.Automation.STAInvoker.STACallWrapper<torneTec.PlatformManagement.Automation.IPmCANIdentifier>)Delegate.CreateDelegate(
                        typeof(torneTec.Common.Automation.STAInvoker.STACallWrapper<torneTec.PlatformManagement.Automation.IPmCANIdentifier>),
                        this,
                        "torneTec.PlatformManagement.Automation.IPmXCPonCANSettings.get_MasterIdentifier");
                    return m_STAInvoker.Call(Wrapper);
                }

                #endregion STA invoke

                using (new torneTec.Common.Automation.AutomationFlag(true))
                {
                    // Returns the same instance the grid uses, so automation edits and grid edits
                    // act on one object.
                    return MasterIdentifier;
                }
            }
        }

        /// <summary>
        /// Automation view of SetDAQIdentifier with the usual dispatch and configuration gate.
        /// </summary>
        bool torneTec.PlatformManagement.Automation.IPmXCPonCANSettings.SetDAQIdentifier
        {
            get
            {
                #region STA invoke

                if (m_STAInvoker.InvokeRequired)
                {
                    var Wrapper = (torneTec.Common.Automation.STAInvoker.STACallWrapper<bool>)Delegate.CreateDelegate(
                        typeof(torneTec.Common.Automation.STAInvoker.STACallWrapper<bool>),
                        this,
                        "torneTec.PlatformManagement.Automation.IPmXCPonCANSettings.get_SetDAQIdentifier");
                    return m_STAInvoker.Call(Wrapper);
                }

                #endregion STA invoke

                using (new torneTec.Common.Automation.AutomationFlag(true))
                {
                    return SetDAQIdentifier;
                }
            }
            set
            {
                #region STA invoke

                if (m_STAInvoker.InvokeRequired)
                {
                    var Wrapper = (torneTec.Common.Automation.STAInvoker.STACallWrapperVoid<bool>)Delegate.CreateDelegate(
                        typeof(torneTec.Common.Automation.STAInvoker.STACallWrapperVoid<bool>),
                        this,
                        "torneTec.PlatformManagement.Automation.IPmXCPonCANSettings.set_SetDAQIdentifier");
                    m_STAInvoker.Call(Wrapper, value);
                    return;
                }

                #endregion STA invoke

                using (new torneTec.Common.Automation.AutomationFlag(true))
                {
                    // A refusal here throws before the public setter runs, so neither the
                    // connection check nor the device write takes place.
                    if (AppDomain.CurrentDomain.GetData("torneTec.PlatformManagement.Automation.ConfigurationAllowed") is object[] confAllowed &&
                        (confAllowed.Length == 2) && (confAllowed[0] is bool) && ((bool)confAllowed[0] == false))
                    {
                        if (confAllowed[1] is string reasonString)
                        {
                            throw new InvalidOperationException(reasonString);
                        }
                    }

                    SetDAQIdentifier = value;
                }
            }
        }

        /// <summary>
        /// Read-only automation view of the slave identifier. Like the master, it hands out the
        /// shared child instance.
        /// </summary>
        torneTec.PlatformManagement.Automation.IPmCANIdentifier torneTec.PlatformManagement.Automation.IPmXCPonCANSettings.SlaveIdentifier
        {
            get
            {
                #region STA invoke

                if (m_STAInvoker.InvokeRequired)
                {
                    var Wrapper = (torneTec.Common.Automation.STAInvoker.STACallWrapper<torneTec.PlatformManagement.Automation.IPmCANIdentifier>)Delegate.CreateDelegate(
                        typeof(torneTec.Common.Automation.STAInvoker.STACallWrapper<torneTec.PlatformManagement.Automation.IPmCANIdentifier>),
                        this,
                        "torneTec.PlatformManagement.Automation.IPmXCPonCANSettings.get_SlaveIdentifier");
                    return m_STAInvoker.Call(Wrapper);
                }

                #endregion STA invoke

                using (new torneTec.Common.Automation.AutomationFlag(true))
                {
                    return SlaveIdentifier;
                }
            }
        }
        #endregion functions of IXCPp on CAN interface automation support
    }

    /// <summary>
    /// COM-visible slave CAN identifier. It stores the extended flag and the identifier value as
    /// separate device properties, and its Value setter splits an incoming value carrying bit 31 or
    /// exceeding 11 bits into those two parts.
    /// </summary>
    [ComVisible(true)]
    [ComDefaultInterface(typeof(torneTec.PlatformManagement.Automation.IPmCANIdentifier))]
    [Guid("59D14DE3-B00F-42B3-B7BC-52F23A5AB042")]
    public class XCPSlaveCANIdentifier : INotifyPropertyChanged, torneTec.PlatformManagement.Automation.IPmCANIdentifier,
                                         torneTec.PlatformManagement.Automation.Internal.IPmCANIdentifierInternal
    {
        /// <summary>
        /// Bit 31 of an incoming value marks it as extended. It is stripped before verification and
        /// before storage, so the stored identifier never carries it.
        /// </summary>
        private const uint bit31 = 0x80000000;
        /// <summary>
        /// Property identifier passed to the device's VerifyPropertyValue when checking a new slave
        /// ID.
        /// </summary>
        private const int PropXConfigSlaveId = 0x10000001;
        /// <summary>
        /// Constructor of XCPCANIdentifier.
        /// </summary>
        /// <param name="platform">
        /// Reference to the XCP CAN platform.
        /// </param>
        public XCPSlaveCANIdentifier(XcpBasePlatform platform)
        {
            // All reads and writes, connection checks and error evaluation go through this
            // platform; unlike XcpOnCanSettings, this class calls platform.EvalBool.
            this.platform = platform;
        }

        /// <summary>
        /// Specifies whether to use extended or standard identifiers.
        /// </summary>
        [SortOrder(50),
         LocalizableDisplayName("CAN_ID_EXT_name", "torneTec.PlatformObjects.Properties.Resources", "torneTec.Platform.XcpDeviceExtension"),
         LocalizableDescription("CAN_ID_EXT_slave_descr", "torneTec.PlatformObjects.Properties.Resources", "torneTec.Platform.XcpDeviceExtension"),
         torneTec.Visualization.HelpID(50389003)]
        public bool Extended
        {
            get
            {
                Object value;
                // Read from the "ExtSlaveID" device property, stored separately from the
                // identifier value.
                bool ok = platform.GetDevicePropertyValue("ExtSlaveID", out value);
                platform.EvalBool(ok);
                // Nonzero means extended, using the same int-to-bool mapping as the settings
                // class.
                return (int)value == 0 ? false : true;
            }
            set
            {
                // The connection check runs first. The Value setter also calls this setter, so the
                // check and the notification happen again there.
                platform.CheckDeviceStateDisconnected();
                Object v = value == false ? 0 : 1;
                bool ok = platform.SetDevicePropertyValue("ExtSlaveID", v);
                platform.EvalBool(ok);
                if (PropertyChanged != null)
                {
                    PropertyChanged(this,
                     new PropertyChangedEventArgs("Extended"));
                }
            }
        }

        /// <summary>
        /// Specifies the value of the can identifier.
        /// </summary>
        [SortOrder(100),
         LocalizableDisplayName("XCP_PLATFORM_CANSLAVEID_DISPLAYNAME", "torneTec.PlatformObjects.Properties.Resources", "torneTec.Platform.XcpDeviceExtension"),
         LocalizableDescription("XCP_PLATFORM_CANSLAVEID_DESCRIPTION", "torneTec.PlatformObjects.Properties.Resources", "torneTec.Platform.XcpDeviceExtension"),
         torneTec.Visualization.HelpID(50389004),
         DisplayFormat(DisplayFormat.Hex)]
        public int Value
        {
            get
            {
                Object value;
                // The stored identifier has bit 31 removed, so the getter returns only the numeric
                // ID; whether it is extended must be read from Extended.
                bool ok = platform.GetDevicePropertyValue("SlaveIdentifier", out value);
                platform.EvalBool(ok);
                return (int)value;
            }
            // Verifies, splits and stores the value. For 0x80000123, the value 0x123 is verified,
            // Extended is set true, and 0x123 is stored. For 0x800, which exceeds 11 bits,
            // Extended is set true and 0x800 is stored. For 0x7FF, Extended is left unchanged and
            // 0x7FF is stored.
            set
            {
                platform.CheckDeviceStateDisconnected();
                Object v = value;
                Object msg = null;
                bool ok = true;
                // Unboxes as int and reinterprets as uint, so a negative int such as -1 becomes
                // 0xFFFFFFFF, with bit 31 set.
                uint slaveIDValue = (uint)(int)v;

                // Mask off the extended bit for the verification.
                slaveIDValue &= ~bit31;

                // First verify the value
                try
                {
                    ((torneTec.Common.InterfaceDefinitions.DeviceInterfacesLib.XCP.IXcpPlatformBase)platform.Device).VerifyPropertyValue(
                        PropXConfigSlaveId, (int)slaveIDValue, ref msg);
                }
                catch (Exception exp)
                {
                    // With the platform automated, verification errors propagate to the caller;
                    // interactively, they only suppress the write.
                    if (platform.IsAutomated)
                    {
                        // ExceptionDispatchInfo rethrows the original exception with its stack
                        // trace intact.
                        System.Runtime.ExceptionServices.ExceptionDispatchInfo.Capture(exp).Throw();
                    }
                    else
                    {
                        // Interactive failure skips the write below, but the Value notification at
                        // the end is still raised.
                        ok = false;
                    }
                }

                if (ok)
                {
                    // A non-null message from verification means the value was not accepted as
                    // given.
                    if (msg != null)
                    {
                        // Automated callers get an ArgumentException. Interactive callers have the
                        // returned message used as the new value, which must then unbox as int in
                        // the next step.
                        if (platform.IsAutomated)
                            throw new ArgumentException();
                        else
                            v = msg;
                    }
                    // if bit31 is set, need to set extended flag
                    slaveIDValue = (uint)(int)v;
                    // Extended is only ever set to true here. A standard-range value leaves a
                    // previously set extended flag unchanged.
                    if (IsExtendedID(slaveIDValue))
                    {
                        // This goes through the public setter, which rechecks the connection,
                        // writes "ExtSlaveID", and raises Extended; XcpOnCanSettings relays that
                        // as SlaveIdentifierForGrid.
                        Extended = true;
                        // must mask off bit 31
                        slaveIDValue &= ~bit31;
                    }

                    // now set the value (without the extended bit)
                    ok = platform.SetDevicePropertyValue("SlaveIdentifier", (int)slaveIDValue);
                    // Throws through the platform if the write fails, which also skips the
                    // notification below.
                    platform.EvalBool(ok);
                }

                // Reached both after a successful write and after an interactive verification
                // failure, so listeners may be notified even when nothing was stored.
                if (PropertyChanged != null)
                {
                    PropertyChanged(this, new PropertyChangedEventArgs("Value"));
                }
            }
        }

        /// <summary>
        /// Event occurs wenn property has changed.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;

        #region private methods
        /// <summary>
        /// Returns if id is extended.
        /// </summary>
        /// <param name="canID">
        /// CAN Identifier.
        /// </param>
        private bool IsExtendedID(uint canID)
        {
            // Defaults to standard, 11-bit, unless one of the two tests below fires.
            bool ret = false;
            // check 31st bit or if greater than 11 bits
            if ((bit31 & canID) != 0 || 0x7ff < canID)
            {
                // For example, 0x7FF stays standard, while 0x800 or any value with bit 31 counts
                // as extended.
                ret = true;
            }
            return ret;
        }
        #endregion

        #region fields

        /// <summary>
        /// Assigned once in the constructor; every property of this class depends on it being
        /// non-null.
        /// </summary>
        XcpBasePlatform platform;

        #endregion

        #region fields for automation support

        /// <summary>
        /// Separate invoker from the one in XcpOnCanSettings; it decides dispatch only for this
        /// identifier's automation members.
        /// </summary>
        private torneTec.Common.Automation.STAInvoker m_STAInvoker = new torneTec.Common.Automation.STAInvoker();

        #endregion

        #region functions of CANIdentifier automation support

        /// <summary>
        /// Automation view of Extended, following the same dispatch, AutomationFlag and
        /// configuration gate pattern as the settings class.
        /// </summary>
        bool torneTec.PlatformManagement.Automation.IPmCANIdentifier.Extended
        {
            get
            {
                #region STA invoke

                if (m_STAInvoker.InvokeRequired)
                {
                    var Wrapper = (torneTec.Common.Automation.STAInvoker.STACallWrapper<bool>)Delegate.CreateDelegate(
                        typeof(torneTec.Common.Automation.STAInvoker.STACallWrapper<bool>),
                        this,
                        "torneTec.PlatformManagement.Automation.IPmCANIdentifier.get_Extended");
                    return m_STAInvoker.Call(Wrapper);
                }

                #endregion STA invoke

                using (new torneTec.Common.Automation.AutomationFlag(true))
                {
                    return Extended;
                }
            }
            set
            {
                #region STA invoke

                if (m_STAInvoker.InvokeRequired)
                {
                    var Wrapper = (torneTec.Common.Automation.STAInvoker.STACallWrapperVoid<bool>)Delegate.CreateDelegate(
                        typeof(torneTec.Common.Automation.STAInvoker.STACallWrapperVoid<bool>),
                        this,
                        "torneTec.PlatformManagement.Automation.IPmCANIdentifier.set_Extended");
                    m_STAInvoker.Call(Wrapper, value);
                    return;
                }

                #endregion STA invoke

                using (new torneTec.Common.Automation.AutomationFlag(true))
                {
                    // Only an object[] {false, string} entry blocks the write; any other shape
                    // lets it through to the public setter.
                    if (AppDomain.CurrentDomain.GetData("torneTec.PlatformManagement.Automation.ConfigurationAllowed") is object[] confAllowed &&
                        (confAllowed.Length == 2) && (confAllowed[0] is bool) && ((bool)confAllowed[0] == false))
                    {
                        if (confAllowed[1] is string reasonString)
                        {
                            throw new InvalidOperationException(reasonString);
                        }
                    }

                    Extended = value;
                }
            }
        }

        /// <summary>
        /// Specifies the CAN identifier value.
        /// </summary>
        /// <value>
        /// CAN identifier value.
        /// </value>
        int torneTec.PlatformManagement.Automation.IPmCANIdentifier.Value
        {
            // Automation view of Value. Its setter runs the public Value setter, whose
            // verification errors propagate or are swallowed depending on platform.IsAutomated.
            get
            {
                #region STA invoke

                if (m_STAInvoker.InvokeRequired)
                {
                    var Wrapper = (torneTec.Common.Automation.STAInvoker.STACallWrapper<int>)Delegate.CreateDelegate(
                        typeof(torneTec.Common.Automation.STAInvoker.STACallWrapper<int>),
                        this,
                        "torneTec.PlatformManagement.Automation.IPmCANIdentifier.get_Value");
                    // Returns the identifier without bit 31, as read through the public getter.
                    return m_STAInvoker.Call(Wrapper);
                }

                #endregion STA invoke

                using (new torneTec.Common.Automation.AutomationFlag(true))
                {
                    return Value;
                }
            }
            set
            {
                #region STA invoke

                if (m_STAInvoker.InvokeRequired)
                {
                    var Wrapper = (torneTec.Common.Automation.STAInvoker.STACallWrapperVoid<int>)Delegate.CreateDelegate(
                        typeof(torneTec.Common.Automation.STAInvoker.STACallWrapperVoid<int>),
                        this,
                        "torneTec.PlatformManagement.Automation.IPmCANIdentifier.set_Value");
                    // Passes the int unchanged through the invoker, so bit 31 is still present
                    // when the public setter splits it.
                    m_STAInvoker.Call(Wrapper, value);
                    return;
                }

                #endregion STA invoke

                using (new torneTec.Common.Automation.AutomationFlag(true))
                {
                    // The gate is checked before any verification or device access, so a refused
                    // configuration leaves both ExtSlaveID and SlaveIdentifier untouched.
                    if (AppDomain.CurrentDomain.GetData("torneTec.PlatformManagement.Automation.ConfigurationAllowed") is object[] confAllowed &&
                        (confAllowed.Length == 2) && (confAllowed[0] is bool) && ((bool)confAllowed[0] == false))
                    {
                        if (confAllowed[1] is string reasonString)
                        {
                            throw new InvalidOperationException(reasonString);
                        }
                    }

                    // Runs the full verify-split-store sequence of the public Value setter.
                    Value = value;
                }
            }
        }

        #endregion functions of CANIdentifier automation support
    }
}
