/*
 * Exposes two acknowledge settings of an XCP platform's CAN connection: whether ACK evaluation is
 * on, and its timeout. They are stored in the "DS_XCP_EVAL_ACK" and "DS_XCP_ACK_TIMEOUT" device
 * properties of the platform given to the constructor. Both setters call
 * CheckDeviceStateDisconnected, write through the platform, pass the result to EvalBool and raise
 * PropertyChanged. The timeout is clamped on write and scaled by 10000 between the value shown and
 * the value stored. A hidden ConnectionState property feeds the attributes that tie both settings
 * to the disconnected state.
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
using torneTec.PlatformManagement.Automation;
using torneTec.PlatformObjects.Properties;
using System.Runtime.CompilerServices;

namespace torneTec.PlatformObjects
{
    /// <summary>
    /// Interface for automation clients for retrieval of the acknowledge settings.
    /// </summary>
    [ClassInterface(ClassInterfaceType.AutoDispatch)]
    [ComVisible(true)]
    public class XCPCanAckSettings : INotifyPropertyChanged, IPmXCPCanAckSettings
    {
        /// <summary>
        /// Shared by all accessors; the constructor does not check it for null.
        /// </summary>
        XcpBasePlatform m_platform;

        /// <summary>
        /// The constructor of the XCPCanAckSettings class.
        /// </summary>
        /// <param name="platform">The XCP device extension.</param>
        public XCPCanAckSettings(XcpBasePlatform platform)
        {
            m_platform = platform; 
        }

        /// <summary>
        /// Connection state of the XCP device extension.
        /// </summary>
        [Browsable(false)]
        public ConnectionState ConnectionState
        {
            get
            {
                ConnectionState rc = ConnectionState.Disconnected;
                // Any exception from the platform is swallowed and reported as Disconnected, so
                // the bindings keyed on ConnectionState always receive a value.
                try
                {
                    rc = m_platform.ConnectionState;
                }
                catch (Exception)
                {
                }
                return rc;
            }
        }

        /// <summary>
        /// Lets you enable and disable evaluating the acknowledge (ACK).
        /// An acknowledge is a proof that a CAN message had been sent successfully.
        /// </summary>
        [DependencyMaster("463FE48C-31F6-422c-B8CB-9F5FD5C2115D")]
        [DependencyInvokeBinding("ConnectionState", ConnectionState.Disconnected)]
        [Description("Lets you enable and disable evaluating the acknowledge (ACK). An acknowledge is a proof that a CAN message had been sent successfully.")]
        [DisplayName("Acknowledge check")]
        [SortOrder(490)]
        public bool ACK
        {
            get
            {
                object _val;
                bool rc = m_platform.GetDevicePropertyValue("DS_XCP_EVAL_ACK", out _val);
                m_platform.EvalBool(rc);

                // Nonzero means enabled; the value must arrive as a boxed Int32, otherwise the
                // cast throws.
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
                // Stored as 1 or 0, matching the getter's nonzero test.
                object _val = value ? 1 : 0;
                bool rc = m_platform.SetDevicePropertyValue("DS_XCP_EVAL_ACK", _val);
                m_platform.EvalBool(rc);
                if (PropertyChanged != null)
                {
                    PropertyChanged(this, new PropertyChangedEventArgs("ACK"));
                }
            }
        }

        /// <summary>
        /// Sets / gets the timeout for reception of an acknowledge message.
        /// </summary>
        [DependencyBindings("463FE48C-31F6-422c-B8CB-9F5FD5C2115D", true)] // toggles GUI enabled state
        [DependencyInvokeBinding("ConnectionState", ConnectionState.Disconnected)]
        [Description("The time to wait for an acknowledge after a CAN message had been copied into the send buffer.")]
        [DisplayName("Timeout")]
        [Unit("ms")]
        [SortOrder(489)]
        public int ACKTimeout
        {
            get
            {
                object _val;
                bool rc = m_platform.GetDevicePropertyValue("DS_XCP_ACK_TIMEOUT", out _val);
                m_platform.EvalBool(rc);

                // Integer division truncates: a stored 123456 reads as 12, while any value written
                // through this setter reads back exactly, for example 500000 reads as 50.
                return ((Int32)_val) / 10000;
            }
            set
            {
                m_platform.CheckDeviceStateDisconnected();
                int val = value;
                // Clamped to 10 through 200000 before scaling, so negative values and 0 become 10.
                // The upper bound keeps the product at 2000000000, below Int32.MaxValue, so the
                // multiplication cannot overflow.
                if (10 > val)
                {
                    val = 10;
                }
                if (200000 < val)
                {
                    val = 200000;
                }
                
                object _val = val * 10000;
                bool rc = m_platform.SetDevicePropertyValue("DS_XCP_ACK_TIMEOUT", _val);
                m_platform.EvalBool(rc);
                if (PropertyChanged != null)
                {
                    PropertyChanged(this, new PropertyChangedEventArgs("ACKTimeout"));
                }
            }
        }

        #region INotifyPropertyChanged Members

        /// <summary>
        /// Raised by both setters only after the write result has been passed to EvalBool.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;

        #endregion
    }
}
