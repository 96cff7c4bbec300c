/*
 * Exposes an XCP-on-CAN measurement and calibration platform to COM automation and to a property
 * grid, building on XcpBasePlatform. Each explicit IPmXCPonCANPlatform member here follows one
 * shape: when m_STAInvoker reports InvokeRequired the call is wrapped and handed to the invoker;
 * otherwise it runs inside an AutomationFlag scope and forwards to the class or base member of the
 * same name. Connect, Disconnect and the four start/stop operations also hold the tool-automation
 * reentrancy lock around the marshalled call. The constructor builds the CAN-specific sub-objects
 * once, and the property-grid, wizard and interface getters all hand out those same instances. The
 * public On... methods raise the matching platform events and return an int status to their
 * caller.
 */
using System;
using System.ComponentModel;
using System.Drawing.Design;
using System.Runtime.InteropServices;

using torneTec.Common.Automation;
using torneTec.Common.InterfaceDefinitions.DeviceInterfacesLib;
using torneTec.Common.VariableFramework.RasterService.Provider.Xcp.TransportLayer;
using torneTec.InterfaceDefinitions.PlatformManagement;
using torneTec.PlatformManagement.Automation;
using torneTec.Platforms.Common.DeviceLib.Automation;
using torneTec.PlatformObjects.CAN;
using torneTec.PlatformObjects.Controls.InterfaceSelectionDialog.Interfaces;
using torneTec.PlatformObjects.Controls.InterfaceSelectionWizardPage;
using torneTec.PlatformObjects.UITypeEditors;
using torneTec.PlatformObjects.XCP;
using torneTec.Visualization;
using torneTec.Visualization.PropertyGrid;


namespace torneTec.PlatformObjects
{
    /// <summary>
    /// Platform object for the measurement and calibration XCP on CAN platform.
    /// </summary>
    [ComVisible(true)]
    [ComDefaultInterface(typeof(IPmXCPonCANPlatform))]
    [Guid("82A15A9F-EE81-4114-A059-F591C35E1550")]
    [ConfigureAttribute(false)]
    public class XcpOnCanPlatform : XcpBasePlatform, IPmXCPonCANPlatform,
        IConnectionEvents, ICalibrationEvents, IMeasurementEvents,
        IConnectionDeviceEvents, ICalibrationDeviceEvents, IMeasurementDeviceEvents
    {
        #region private constants
        //private CAN settings property names
        private const string DevPropSearchAttributesIpAddressesInherited = "CANInterface_SearchAttributes_IpAddresses_Inherited";

        #endregion
        /// <summary>
        /// One invoker per platform instance, created with the object and shared by every explicit
        /// interface member below. Each member checks its InvokeRequired flag first and decides on
        /// that alone whether to marshal the call or run it in place.
        /// </summary>
        private STAInvoker m_STAInvoker = new STAInvoker();

        #region public constants
        //Used to get localized string from resources
        /// <summary>
        /// Namespace of the resource that contains the localized strings
        /// </summary>
        [Browsable(false)]
        public const string ResourcesNamespace = "torneTec.PlatformObjects.Properties.Resources";
        /// <summary>
        /// Assembly of the resource that contains the localized strings
        /// </summary>
        [Browsable(false)]
        public const string ResourcesAssembly = "torneTec.Platform.XcpDeviceExtension";
        /// <summary>
        /// Resource key of the category of the XcpOnCan specific properties
        /// </summary>
        public const string CatXcpCanSettings = "IDS_CATEGORY_XcpCan_Settings";
        #endregion

        #region Explicit interface member implementations
        /// <summary>
        /// Explicit implementation, so this getter is only reachable through an IPmXCPonCANPlatform
        /// reference; the public member of the same name on the class is a separate property.
        /// </summary>
        object IPmXCPonCANPlatform.ActiveVariableDescription
        {
            get
            {
                // Marshalling branch. When the invoker says the current thread needs it, nothing
                // below runs here; the work is packed into a wrapper and executed through the
                // invoker instead.
                if (m_STAInvoker.InvokeRequired)
                {
                    // The lambda casts this to the interface because an explicit member can only
                    // be reached through an interface reference. It therefore re-enters this same
                    // getter, which reaches the AutomationFlag branch on a call where
                    // InvokeRequired is false.
                    STAInvoker.STACallWrapper<object> call = new STAInvoker.STACallWrapper<object>(() => ((IPmXCPonCANPlatform)this).ActiveVariableDescription);
                    // Whatever the wrapped getter produced on the invoker's side is passed
                    // straight back as this getter's result.
                    return m_STAInvoker.Call(call);
                }

                // The flag object lives only for the forwarded read; the using statement disposes
                // it when the read returns or throws, so the flag never outlives the call.
                using (new AutomationFlag(true))
                {
                    // A plain member access reaches the class member, never this explicit
                    // interface implementation, so the call does not recurse back into this
                    // getter.
                    return this.ActiveVariableDescription;
                }
            }
        }
        IPmCANSettings IPmXCPonCANPlatform.CANSettings
        {
            get
            {
                if (m_STAInvoker.InvokeRequired)
                {
                    STAInvoker.STACallWrapper<IPmCANSettings> call = new STAInvoker.STACallWrapper<IPmCANSettings>(() => ((IPmXCPonCANPlatform)this).CANSettings);
                    return m_STAInvoker.Call(call);
                }

                using (new AutomationFlag(true))
                {
                    // Returns the canSettings field, which is assigned only in the constructor, so
                    // every read yields the same PmCANSettings instance, exposed through the
                    // interface as IPmCANSettings.
                    return this.CANSettings;
                }
            }
        }
        PlatformCalibrationState IPmXCPonCANPlatform.CalibrationState
        {
            get
            {
                if (m_STAInvoker.InvokeRequired)
                {
                    STAInvoker.STACallWrapper<PlatformCalibrationState> call = new STAInvoker.STACallWrapper<PlatformCalibrationState>(() => ((IPmXCPonCANPlatform)this).CalibrationState);
                    return m_STAInvoker.Call(call);
                }

                using (new AutomationFlag(true))
                {
                    return this.CalibrationState;
                }
            }
        }
        Capabilities IPmXCPonCANPlatform.Capabilities
        {
            get
            {
                if (m_STAInvoker.InvokeRequired)
                {
                    STAInvoker.STACallWrapper<Capabilities> call = new STAInvoker.STACallWrapper<Capabilities>(() => ((IPmXCPonCANPlatform)this).Capabilities);
                    return m_STAInvoker.Call(call);
                }

                using (new AutomationFlag(true))
                {
                    // Goes to base.Capabilities, so any member named Capabilities declared on this
                    // class is skipped and the XcpBasePlatform value is returned.
                    return base.Capabilities;
                }
            }
        }
        ConnectionState IPmXCPonCANPlatform.ConnectionState
        {
            get
            {
                if (m_STAInvoker.InvokeRequired)
                {
                    STAInvoker.STACallWrapper<ConnectionState> call = new STAInvoker.STACallWrapper<ConnectionState>(() => ((IPmXCPonCANPlatform)this).ConnectionState);
                    return m_STAInvoker.Call(call);
                }

                using (new AutomationFlag(true))
                {
                    // Reads the base connection state; the same value also gates
                    // InterfaceSearchAttributesEnabled and the two DependencyInvokeBinding
                    // attributes further down.
                    return base.ConnectionState;
                }
            }
        }
        string IPmXCPonCANPlatform.DisplayName
        {
            get
            {
                if (m_STAInvoker.InvokeRequired)
                {
                    STAInvoker.STACallWrapper<string> call = new STAInvoker.STACallWrapper<string>(() => ((IPmXCPonCANPlatform)this).DisplayName);
                    return m_STAInvoker.Call(call);
                }

                using (new AutomationFlag(true))
                {
                    return this.DisplayName;
                }
            }
        }
        string IPmXCPonCANPlatform.ECUImageFullPath
        {
            get
            {
                if (m_STAInvoker.InvokeRequired)
                {
                    STAInvoker.STACallWrapper<string> call = new STAInvoker.STACallWrapper<string>(() => ((IPmXCPonCANPlatform)this).ECUImageFullPath);
                    return m_STAInvoker.Call(call);
                }

                using (new AutomationFlag(true))
                {
                    return this.ECUImageFullPath;
                }
            }
        }
        string IPmXCPonCANPlatform.EPK_A2L
        {
            get
            {
                if (m_STAInvoker.InvokeRequired)
                {
                    STAInvoker.STACallWrapper<string> call = new STAInvoker.STACallWrapper<string>(() => ((IPmXCPonCANPlatform)this).EPK_A2L);
                    return m_STAInvoker.Call(call);
                }

                using (new AutomationFlag(true))
                {
                    return this.EPK_A2L;
                }
            }
        }
        string IPmXCPonCANPlatform.EPK_ECU
        {
            get
            {
                if (m_STAInvoker.InvokeRequired)
                {
                    STAInvoker.STACallWrapper<string> call = new STAInvoker.STACallWrapper<string>(() => ((IPmXCPonCANPlatform)this).EPK_ECU);
                    return m_STAInvoker.Call(call);
                }

                using (new AutomationFlag(true))
                {
                    return this.EPK_ECU;
                }
            }
        }
        string IPmXCPonCANPlatform.EPK_Image
        {
            get
            {
                if (m_STAInvoker.InvokeRequired)
                {
                    STAInvoker.STACallWrapper<string> call = new STAInvoker.STACallWrapper<string>(() => ((IPmXCPonCANPlatform)this).EPK_Image);
                    return m_STAInvoker.Call(call);
                }

                using (new AutomationFlag(true))
                {
                    return this.EPK_Image;
                }
            }
        }
        IPmXCPonCANGeneralSettings IPmXCPonCANPlatform.GeneralSettings
        {
            get
            {
                if (m_STAInvoker.InvokeRequired)
                {
                    STAInvoker.STACallWrapper<IPmXCPonCANGeneralSettings> call = new STAInvoker.STACallWrapper<IPmXCPonCANGeneralSettings>(() => ((IPmXCPonCANPlatform)this).GeneralSettings);
                    return m_STAInvoker.Call(call);
                }

                using (new AutomationFlag(true))
                {
                    // Returns the generalSettings field set once in the constructor, typed here as
                    // IPmXCPonCANGeneralSettings.
                    return this.GeneralSettings;
                }
            }
        }
        IPmInheritanceSettings IPmXCPonCANPlatform.InheritanceSettings
        {
            get
            {
                if (m_STAInvoker.InvokeRequired)
                {
                    STAInvoker.STACallWrapper<IPmInheritanceSettings> call = new STAInvoker.STACallWrapper<IPmInheritanceSettings>(() => ((IPmXCPonCANPlatform)this).InheritanceSettings);
                    return m_STAInvoker.Call(call);
                }

                using (new AutomationFlag(true))
                {
                    // Reads the base inheritance settings; InterfaceSearchAttributesEnabled
                    // inspects the same object's InheritanceEnabled and IPAddressEnabled flags.
                    return base.InheritanceSettings;
                }
            }
        }
        IPmCANInterfaceSelection IPmXCPonCANPlatform.InterfaceSelection
        {
            get
            {
                if (m_STAInvoker.InvokeRequired)
                {
                    STAInvoker.STACallWrapper<IPmCANInterfaceSelection> call = new STAInvoker.STACallWrapper<IPmCANInterfaceSelection>(() => ((IPmXCPonCANPlatform)this).InterfaceSelection);
                    return m_STAInvoker.Call(call);
                }

                using (new AutomationFlag(true))
                {
                    // Goes through the public InterfaceSelection getter, so every automation read
                    // also refreshes the available channels before the canInterface instance is
                    // returned.
                    return this.InterfaceSelection;
                }
            }
        }
        bool IPmXCPonCANPlatform.IsAssignable
        {
            get
            {
                if (m_STAInvoker.InvokeRequired)
                {
                    STAInvoker.STACallWrapper<bool> call = new STAInvoker.STACallWrapper<bool>(() => ((IPmXCPonCANPlatform)this).IsAssignable);
                    return m_STAInvoker.Call(call);
                }

                using (new AutomationFlag(true))
                {
                    // Forwarded to base, so the answer comes from XcpBasePlatform and not from any
                    // member of this class.
                    return base.IsAssignable;
                }
            }
        }
        MeasurementState IPmXCPonCANPlatform.MeasurementState
        {
            get
            {
                if (m_STAInvoker.InvokeRequired)
                {
                    STAInvoker.STACallWrapper<MeasurementState> call = new STAInvoker.STACallWrapper<MeasurementState>(() => ((IPmXCPonCANPlatform)this).MeasurementState);
                    return m_STAInvoker.Call(call);
                }

                using (new AutomationFlag(true))
                {
                    return base.MeasurementState;
                }
            }
        }
        IPmMemorySegments IPmXCPonCANPlatform.MemorySegments
        {
            get
            {
                if (m_STAInvoker.InvokeRequired)
                {
                    STAInvoker.STACallWrapper<IPmMemorySegments> call = new STAInvoker.STACallWrapper<IPmMemorySegments>(() => ((IPmXCPonCANPlatform)this).MemorySegments);
                    return m_STAInvoker.Call(call);
                }

                using (new AutomationFlag(true))
                {
                    return base.MemorySegments;
                }
            }
        }
        string IPmXCPonCANPlatform.Name
        {
            get
            {
                if (m_STAInvoker.InvokeRequired)
                {
                    STAInvoker.STACallWrapper<string> call = new STAInvoker.STACallWrapper<string>(() => ((IPmXCPonCANPlatform)this).Name);
                    return m_STAInvoker.Call(call);
                }

                using (new AutomationFlag(true))
                {
                    return base.Name;
                }
            }
        }
        PageConcept IPmXCPonCANPlatform.PageConcept
        {
            get
            {
                if (m_STAInvoker.InvokeRequired)
                {
                    STAInvoker.STACallWrapper<PageConcept> call = new STAInvoker.STACallWrapper<PageConcept>(() => ((IPmXCPonCANPlatform)this).PageConcept);
                    return m_STAInvoker.Call(call);
                }

                using (new AutomationFlag(true))
                {
                    // Forwarded with this, so it reaches the class's own PageConcept member
                    // (declared here or inherited), not the interface getter.
                    return this.PageConcept;
                }
            }
        }
        PlugState IPmXCPonCANPlatform.PlugState
        {
            get
            {
                if (m_STAInvoker.InvokeRequired)
                {
                    STAInvoker.STACallWrapper<PlugState> call = new STAInvoker.STACallWrapper<PlugState>(() => ((IPmXCPonCANPlatform)this).PlugState);
                    return m_STAInvoker.Call(call);
                }

                using (new AutomationFlag(true))
                {
                    return base.PlugState;
                }
            }
        }
        PlatformProposedCalibrationState IPmXCPonCANPlatform.ProposedCalibrationState
        {
            get
            {
                if (m_STAInvoker.InvokeRequired)
                {
                    STAInvoker.STACallWrapper<PlatformProposedCalibrationState> call = new STAInvoker.STACallWrapper<PlatformProposedCalibrationState>(() => ((IPmXCPonCANPlatform)this).ProposedCalibrationState);
                    return m_STAInvoker.Call(call);
                }

                using (new AutomationFlag(true))
                {
                    return this.ProposedCalibrationState;
                }
            }
        }
        string IPmXCPonCANPlatform.ProtocolLayerVersion
        {
            get
            {
                if (m_STAInvoker.InvokeRequired)
                {
                    STAInvoker.STACallWrapper<string> call = new STAInvoker.STACallWrapper<string>(() => ((IPmXCPonCANPlatform)this).ProtocolLayerVersion);
                    return m_STAInvoker.Call(call);
                }

                using (new AutomationFlag(true))
                {
                    return this.ProtocolLayerVersion;
                }
            }
        }
        IPmXCPResourceProtectionStates IPmXCPonCANPlatform.ResourceProtectionStates
        {
            get
            {
                if (m_STAInvoker.InvokeRequired)
                {
                    STAInvoker.STACallWrapper<IPmXCPResourceProtectionStates> call = new STAInvoker.STACallWrapper<IPmXCPResourceProtectionStates>(() => ((IPmXCPonCANPlatform)this).ResourceProtectionStates);
                    return m_STAInvoker.Call(call);
                }

                using (new AutomationFlag(true))
                {
                    // Reads the base resource protection states; this class adds nothing of its
                    // own.
                    return base.ResourceProtectionStates;
                }
            }
        }
        IPmXCPResources IPmXCPonCANPlatform.Resources
        {
            get
            {
                if (m_STAInvoker.InvokeRequired)
                {
                    STAInvoker.STACallWrapper<IPmXCPResources> call = new STAInvoker.STACallWrapper<IPmXCPResources>(() => ((IPmXCPonCANPlatform)this).Resources);
                    return m_STAInvoker.Call(call);
                }

                using (new AutomationFlag(true))
                {
                    return base.Resources;
                }
            }
        }
        IPmXCPSessionStates IPmXCPonCANPlatform.SessionStates
        {
            get
            {
                if (m_STAInvoker.InvokeRequired)
                {
                    STAInvoker.STACallWrapper<IPmXCPSessionStates> call = new STAInvoker.STACallWrapper<IPmXCPSessionStates>(() => ((IPmXCPonCANPlatform)this).SessionStates);
                    return m_STAInvoker.Call(call);
                }

                using (new AutomationFlag(true))
                {
                    return base.SessionStates;
                }
            }
        }
        IPmXCPSlaveIdentifications IPmXCPonCANPlatform.SlaveIdentification
        {
            get
            {
                if (m_STAInvoker.InvokeRequired)
                {
                    STAInvoker.STACallWrapper<IPmXCPSlaveIdentifications> call = new STAInvoker.STACallWrapper<IPmXCPSlaveIdentifications>(() => ((IPmXCPonCANPlatform)this).SlaveIdentification);
                    return m_STAInvoker.Call(call);
                }

                using (new AutomationFlag(true))
                {
                    return base.SlaveIdentification;
                }
            }
        }
        string IPmXCPonCANPlatform.TransportLayerVersion
        {
            get
            {
                if (m_STAInvoker.InvokeRequired)
                {
                    STAInvoker.STACallWrapper<string> call = new STAInvoker.STACallWrapper<string>(() => ((IPmXCPonCANPlatform)this).TransportLayerVersion);
                    return m_STAInvoker.Call(call);
                }

                using (new AutomationFlag(true))
                {
                    // Uses this, like most string getters in this region; only Name reads from
                    // base, which matters if a derived or same-class member of that name differs.
                    return this.TransportLayerVersion;
                }
            }
        }
        PlatformType IPmXCPonCANPlatform.Type
        {
            get
            {
                if (m_STAInvoker.InvokeRequired)
                {
                    STAInvoker.STACallWrapper<PlatformType> call = new STAInvoker.STACallWrapper<PlatformType>(() => ((IPmXCPonCANPlatform)this).Type);
                    return m_STAInvoker.Call(call);
                }

                using (new AutomationFlag(true))
                {
                    return base.Type;
                }
            }
        }
        string IPmXCPonCANPlatform.UniqueName
        {
            get
            {
                if (m_STAInvoker.InvokeRequired)
                {
                    STAInvoker.STACallWrapper<string> call = new STAInvoker.STACallWrapper<string>(() => ((IPmXCPonCANPlatform)this).UniqueName);
                    return m_STAInvoker.Call(call);
                }

                using (new AutomationFlag(true))
                {
                    return this.UniqueName;
                }
            }
        }
        object IPmXCPonCANPlatform.VariableDescriptions
        {
            get
            {
                if (m_STAInvoker.InvokeRequired)
                {
                    STAInvoker.STACallWrapper<object> call = new STAInvoker.STACallWrapper<object>(() => ((IPmXCPonCANPlatform)this).VariableDescriptions);
                    return m_STAInvoker.Call(call);
                }

                using (new AutomationFlag(true))
                {
                    return this.VariableDescriptions;
                }
            }
        }
        IPmXCPInstanceSelection IPmXCPonCANPlatform.XCPInstanceSelection
        {
            get
            {
                if (m_STAInvoker.InvokeRequired)
                {
                    STAInvoker.STACallWrapper<IPmXCPInstanceSelection> call = new STAInvoker.STACallWrapper<IPmXCPInstanceSelection>(() => ((IPmXCPonCANPlatform)this).XCPInstanceSelection);
                    return m_STAInvoker.Call(call);
                }

                using (new AutomationFlag(true))
                {
                    // Reads the base instance selection; GetTransportLayerInfo reads the same
                    // XCPInstanceSelection to take its selected instance.
                    return base.XCPInstanceSelection;
                }
            }
        }
        IPmXCPSettings IPmXCPonCANPlatform.XCPSettings
        {
            get
            {
                if (m_STAInvoker.InvokeRequired)
                {
                    STAInvoker.STACallWrapper<IPmXCPSettings> call = new STAInvoker.STACallWrapper<IPmXCPSettings>(() => ((IPmXCPonCANPlatform)this).XCPSettings);
                    return m_STAInvoker.Call(call);
                }

                using (new AutomationFlag(true))
                {
                    return base.XCPSettings;
                }
            }
        }
        IPmXCPonCANSettings IPmXCPonCANPlatform.XCPonCANSettings
        {
            get
            {
                if (m_STAInvoker.InvokeRequired)
                {
                    STAInvoker.STACallWrapper<IPmXCPonCANSettings> call = new STAInvoker.STACallWrapper<IPmXCPonCANSettings>(() => ((IPmXCPonCANPlatform)this).XCPonCANSettings);
                    return m_STAInvoker.Call(call);
                }

                using (new AutomationFlag(true))
                {
                    // Returns the xcpOnCanSettings field created in the constructor and disposed
                    // in Dispose, so reads after disposal hand out a disposed object.
                    return this.XCPonCANSettings;
                }
            }
        }
        #endregion
        #region IPmXCPonCANPlatform interface member implementations
        /// <summary>
        /// Void operations follow the getter pattern but have no result to return across the
        /// invoker.
        /// </summary>
        void IPmXCPonCANPlatform.ActivateDataPageFreezing()
        {
            if (m_STAInvoker.InvokeRequired)
            {
                // A method group is passed instead of a lambda; it still binds to this explicit
                // interface method, so the invoked wrapper re-enters here.
                STAInvoker.STACallWrapperVoid call = new STAInvoker.STACallWrapperVoid(((IPmXCPonCANPlatform)this).ActivateDataPageFreezing);
                m_STAInvoker.Call(call);
                // The early return stops the forwarded call from running a second time on the
                // calling thread after the invoker has already executed it.
                return;
            }

            using (new AutomationFlag(true))
            {
                // Forwarded with this, so the class member of the same name runs, not this
                // explicit implementation.
                this.ActivateDataPageFreezing();
            }
        }
        bool IPmXCPonCANPlatform.CanStartMeasurement()
        {
            if (m_STAInvoker.InvokeRequired)
            {
                STAInvoker.STACallWrapper<bool> call = new STAInvoker.STACallWrapper<bool>(((IPmXCPonCANPlatform)this).CanStartMeasurement);
                return m_STAInvoker.Call(call);
            }

            using (new AutomationFlag(true))
            {
                // The capability checks forward to base and return its boolean unchanged; a false
                // answer is passed to the caller and does not throw here.
                return base.CanStartMeasurement();
            }
        }
        bool IPmXCPonCANPlatform.CanStartOnlineCalibration()
        {
            if (m_STAInvoker.InvokeRequired)
            {
                STAInvoker.STACallWrapper<bool> call = new STAInvoker.STACallWrapper<bool>(((IPmXCPonCANPlatform)this).CanStartOnlineCalibration);
                return m_STAInvoker.Call(call);
            }

            using (new AutomationFlag(true))
            {
                return base.CanStartOnlineCalibration();
            }
        }
        bool IPmXCPonCANPlatform.CanStopMeasurement()
        {
            if (m_STAInvoker.InvokeRequired)
            {
                STAInvoker.STACallWrapper<bool> call = new STAInvoker.STACallWrapper<bool>(((IPmXCPonCANPlatform)this).CanStopMeasurement);
                return m_STAInvoker.Call(call);
            }

            using (new AutomationFlag(true))
            {
                return base.CanStopMeasurement();
            }
        }
        bool IPmXCPonCANPlatform.CanStopOnlineCalibration()
        {
            if (m_STAInvoker.InvokeRequired)
            {
                STAInvoker.STACallWrapper<bool> call = new STAInvoker.STACallWrapper<bool>(((IPmXCPonCANPlatform)this).CanStopOnlineCalibration);
                return m_STAInvoker.Call(call);
            }

            using (new AutomationFlag(true))
            {
                return base.CanStopOnlineCalibration();
            }
        }
        void IPmXCPonCANPlatform.ClearQuickStartConfiguration()
        {
            if (m_STAInvoker.InvokeRequired)
            {
                STAInvoker.STACallWrapperVoid call = new STAInvoker.STACallWrapperVoid(((IPmXCPonCANPlatform)this).ClearQuickStartConfiguration);
                m_STAInvoker.Call(call);
                return;
            }

            using (new AutomationFlag(true))
            {
                // Forwarded through this; unlike Connect and the start/stop operations, the
                // marshalled path for this operation takes no reentrancy lock.
                this.ClearQuickStartConfiguration();
            }
        }

        /// <summary>
        /// One of six operations (Connect, Disconnect, StartMeasurement, StartOnlineCalibration,
        /// StopMeasurement, StopOnlineCalibration) whose marshalled path runs under the
        /// tool-automation lock.
        /// </summary>
        void IPmXCPonCANPlatform.Connect()
        {
            if (m_STAInvoker.InvokeRequired)
            {
                STAInvoker.STACallWrapperVoid call = new STAInvoker.STACallWrapperVoid(((IPmXCPonCANPlatform)this).Connect);
                // The invoker call is wrapped in StaInvokerDecoration, so the lock is held for the
                // whole marshalled Connect. The direct branch below runs without taking it.
                StaInvokerDecoration(() => { m_STAInvoker.Call(call); });
                return;
            }

            using (new AutomationFlag(true))
            {
                // Direct path: calls the base Connect inside the automation flag scope and without
                // the reentrancy lock.
                base.Connect();
            }
        }
        void IPmXCPonCANPlatform.CopyReferencePageToWorkingPage()
        {
            if (m_STAInvoker.InvokeRequired)
            {
                STAInvoker.STACallWrapperVoid call = new STAInvoker.STACallWrapperVoid(((IPmXCPonCANPlatform)this).CopyReferencePageToWorkingPage);
                m_STAInvoker.Call(call);
                return;
            }

            using (new AutomationFlag(true))
            {
                // The page-copy operations forward to the class members of the same name; their
                // marshalled path is a plain invoker call with no lock.
                this.CopyReferencePageToWorkingPage();
            }
        }
        void IPmXCPonCANPlatform.CopyWorkingPageToReferencePage()
        {
            if (m_STAInvoker.InvokeRequired)
            {
                STAInvoker.STACallWrapperVoid call = new STAInvoker.STACallWrapperVoid(((IPmXCPonCANPlatform)this).CopyWorkingPageToReferencePage);
                m_STAInvoker.Call(call);
                return;
            }

            using (new AutomationFlag(true))
            {
                this.CopyWorkingPageToReferencePage();
            }
        }
        void IPmXCPonCANPlatform.Disconnect()
        {
            if (m_STAInvoker.InvokeRequired)
            {
                STAInvoker.STACallWrapperVoid call = new STAInvoker.STACallWrapperVoid(((IPmXCPonCANPlatform)this).Disconnect);
                // Same lock-wrapped marshalling as Connect, so a marshalled Disconnect waits on,
                // and holds, the same tool-automation lock.
                StaInvokerDecoration(() => { m_STAInvoker.Call(call); });
                return;
            }

            using (new AutomationFlag(true))
            {
                base.Disconnect();
            }
        }
        void IPmXCPonCANPlatform.PrepareECUForQuickStart()
        {
            if (m_STAInvoker.InvokeRequired)
            {
                STAInvoker.STACallWrapperVoid call = new STAInvoker.STACallWrapperVoid(((IPmXCPonCANPlatform)this).PrepareECUForQuickStart);
                m_STAInvoker.Call(call);
                return;
            }

            using (new AutomationFlag(true))
            {
                // Quick-start preparation forwards through this and, like
                // ClearQuickStartConfiguration, is not wrapped in the reentrancy lock.
                this.PrepareECUForQuickStart();
            }
        }
        void IPmXCPonCANPlatform.StartMeasurement()
        {
            if (m_STAInvoker.InvokeRequired)
            {
                STAInvoker.STACallWrapperVoid call = new STAInvoker.STACallWrapperVoid(((IPmXCPonCANPlatform)this).StartMeasurement);
                // Start and stop of measurement and of online calibration all marshal under the
                // lock, so two such marshalled calls cannot hold it at the same time.
                StaInvokerDecoration(() => { m_STAInvoker.Call(call); });
                return;
            }

            using (new AutomationFlag(true))
            {
                base.StartMeasurement();
            }
        }
        void IPmXCPonCANPlatform.StartOnlineCalibration()
        {
            if (m_STAInvoker.InvokeRequired)
            {
                STAInvoker.STACallWrapperVoid call = new STAInvoker.STACallWrapperVoid(((IPmXCPonCANPlatform)this).StartOnlineCalibration);
                StaInvokerDecoration(() => { m_STAInvoker.Call(call); });
                return;
            }

            using (new AutomationFlag(true))
            {
                // Direct path: the base implementation runs without the lock because no invoker
                // hop is involved.
                base.StartOnlineCalibration();
            }
        }
        void IPmXCPonCANPlatform.StopMeasurement()
        {
            if (m_STAInvoker.InvokeRequired)
            {
                STAInvoker.STACallWrapperVoid call = new STAInvoker.STACallWrapperVoid(((IPmXCPonCANPlatform)this).StopMeasurement);
                StaInvokerDecoration(() => { m_STAInvoker.Call(call); });
                return;
            }

            using (new AutomationFlag(true))
            {
                base.StopMeasurement();
            }
        }
        void IPmXCPonCANPlatform.StopOnlineCalibration()
        {
            if (m_STAInvoker.InvokeRequired)
            {
                STAInvoker.STACallWrapperVoid call = new STAInvoker.STACallWrapperVoid(((IPmXCPonCANPlatform)this).StopOnlineCalibration);
                StaInvokerDecoration(() => { m_STAInvoker.Call(call); });
                return;
            }

            using (new AutomationFlag(true))
            {
                base.StopOnlineCalibration();
            }
        }
        #endregion
        #region private interface
        /// <summary>
        /// Runs the given action while holding the tool-automation reentrancy lock. The lock object
        /// is disposed by the using statement when the action returns or throws, so an exception
        /// from the marshalled call still releases it.
        /// </summary>
        private void StaInvokerDecoration(Action action)
        {
            using (torneTec.ControlDesk.ReentrancyLib.Sync.ReentrancyLock.GetToolautomationLock())
            {
                // The action is run synchronously on the current thread; nothing is queued, so the
                // caller is blocked until it finishes.
                action.Invoke();
            }
        }
        #endregion

        #region private variables
        /// <summary>
        /// The four CAN-specific sub-objects are created once in the constructor, each with a
        /// back-reference to this platform, and never reassigned afterwards.
        /// </summary>
        private XcpOnCanSettings xcpOnCanSettings;
        private PmCANInterfaceSelection canInterface;
        private PmCANSettings canSettings;
        private XCPonCANGeneralSettings generalSettings;
        #endregion

        /// <summary>
        /// Initializes a new instance of the <see cref="XcpOnCanPlatform"/> class.
        /// </summary>
        public XcpOnCanPlatform()
        {
            // Constructing sub objects
            this.xcpOnCanSettings = new XcpOnCanSettings(this);
            // The same canInterface instance serves InterfaceSelection,
            // InterfaceSelectionForPropertyGrid, InterfaceSearchAttributes and the wizard page, so
            // a change made through one of them shows in all of them.
            this.canInterface = new PmCANInterfaceSelection(this);
            this.canSettings = new PmCANSettings(this);
            this.generalSettings = new XCPonCANGeneralSettings(this);
        }
        #region overrides
        /// <summary>
        /// Only the XcpOnCanSettings sub-object is disposed here, and only on the disposing path;
        /// base.Dispose runs afterwards in both the disposing and the finalizing case.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            // Call the dispose method on sub device objects
            if (disposing)
            {
                this.xcpOnCanSettings.Dispose();
            }
            // Called after the sub-object cleanup, so the base class is still intact while
            // xcpOnCanSettings releases its resources.
            base.Dispose(disposing);
        }

        /// <inheritdoc/>
        public override string IPAddressPropertyName
        {
            // Hands the base class the name of the CAN setting that carries the inherited IP
            // address search attribute, taken from the private constant above.
            get { return DevPropSearchAttributesIpAddressesInherited; }
        }

        /// <inheritdoc/>
        /// <remarks>Note that the platform object depends on the used XCP option (on CAN).</remarks>
        protected override Guid GetDeviceGuid()
        {
            // Fixed GUID, identical for every instance of this platform type.
            return new Guid("05367486-A10F-4217-8E18-13386D809149");
        }

        /// <summary>
        /// Gets the platform type of this platform instance.
        /// </summary>
        [Browsable(false)]
        public override PfmPlatformType ProvidedPlatformType
        {
            // Always reports the XCP platform type; CAN is not distinguished here and appears only
            // in GetTransportLayerInfo.
            get { return PfmPlatformType.PFM_PLATFORM_XCP; }
        }

        /// <inheritdoc/>
        protected override int GetSubModuleNumber()
        {
            // Constant sub-module number, the same for every instance and independent of any
            // settings.
            return 40;
        }
        #endregion
        #region torneTec specific members
        /// <summary>
        /// Gets the reference to the XCP on CAN specific properties.
        /// </summary>
        /// <returns>Properties that are used in torneTec automation interface.</returns>
        [TypeConverter(typeof(ExpandableObjectConverter))]
        [LocalizableCategory(CatXcpCanSettings, ResourcesNamespace, ResourcesAssembly, 26500)]
        [HelpID(50389002)]
        public XcpOnCanSettings XCPonCANSettings
        {
            // Shown in the property grid as an expandable node under the XCP-on-CAN category; it
            // returns the constructor-created instance.
            get { return this.xcpOnCanSettings; }
        }
        /// <summary>
        /// Gets access to the current CAN channel selection.
        /// </summary>
        [Browsable(false)]
        public PmCANInterfaceSelection InterfaceSelection
        {
            // Each read refreshes the channel list before returning, so reading this property in a
            // loop repeats that update every time.
            get
            {
                //Remember current channel in case the device list changes
                canInterface.UpdateAvailableChannelsAndCurrentSelection(null);
                // The same canInterface object is returned after the refresh, not a copy.
                return canInterface;
            }
        }

        /// <summary>
        /// The property page accesses this property to reflect the actual editing state of the SearchAttributes.
        /// </summary>
        [Browsable(false)]
        public bool InterfaceSearchAttributesEnabled
        {
            get
            {
                // True only while disconnected and when inheritance is off or does not cover the
                // IP address; it reduces to disconnected && (!InheritanceEnabled ||
                // !IPAddressEnabled). Example: disconnected, inheritance on, IPAddressEnabled on
                // gives false; disconnected with inheritance off gives true whatever
                // IPAddressEnabled is; any connected state gives false.
                return this.ConnectionState == ConnectionState.ConnectionStateDisconnected &&
                    (!this.InheritanceSettings.InheritanceEnabled ||
                    this.InheritanceSettings.InheritanceEnabled && !this.InheritanceSettings.IPAddressEnabled);
            }
        }

        /// <summary>
        /// Gets the search attributes that are used to search for an appropriate ECU.
        /// </summary>
        [LocalizableCategory("Category_CANInterfaceSelection_DisplayString", "torneTec.PlatformObjects.CAN.Resources.CanResources", "torneTec.PlatformBase", 28000)]
        [LocalizableDisplayName("Property_CANInterfaceSelection_SearchAttributes_DisplayString", "torneTec.PlatformObjects.CAN.Resources.CanResources", "torneTec.PlatformBase")]
        [LocalizableDescription("Property_CANInterfaceSelection_SearchAttributes_Description", "torneTec.PlatformObjects.CAN.Resources.CanResources", "torneTec.PlatformBase")]
        [DependencyInvokeBinding("InterfaceSearchAttributesEnabled", true)]
        [ExpandableStyle(ExpandableStyle.Editable)]
        [HelpID(50491897)]
        public PmCANInterfaceSearchAttributes InterfaceSearchAttributes
        {
            // Passes through to canInterface; editing is tied by the attribute above to
            // InterfaceSearchAttributesEnabled being true.
            get { return this.canInterface.InterfaceSearchAttributes; }
        }

        /// <summary>
        /// Gets the interface selection properties in PropertyGrid representation.
        /// <remarks>Only used to fit the type editor.</remarks>
        /// </summary>
        [LocalizableCategory("Category_CANInterfaceSelection_DisplayString", "torneTec.PlatformObjects.CAN.Resources.CanResources", "torneTec.PlatformBase", 27500)]
        [LocalizableDisplayName("Property_CANInterfaceSelection_DisplayString", "torneTec.PlatformObjects.CAN.Resources.CanResources", "torneTec.PlatformBase")]
        [LocalizableDescription("Property_CANInterfaceSelection_Description", "torneTec.PlatformObjects.CAN.Resources.CanResources", "torneTec.PlatformBase")]
        [HelpID(50405380)]
        [Editor(typeof(InterfaceSelectionUITypeEditor), typeof(UITypeEditor))]
        [DependencyInvokeBinding("ConnectionState", ConnectionState.ConnectionStateDisconnected)]
        public PmCANInterfaceSelection InterfaceSelectionForPropertyGrid
        {
            // Returns canInterface without the channel refresh done by InterfaceSelection; the
            // property grid reaches it through the custom type editor, and editing is tied to the
            // disconnected state.
            get { return this.canInterface; }
        }

        /// <summary>
        /// Gets the CAN settings.
        /// <seealso cref="Capabilities"/>
        /// </summary>
        [LocalizableCategory("Category_CANSettings_DisplayString", "torneTec.PlatformObjects.CAN.Resources.CanResources", "torneTec.PlatformBase", 27000)]
        [LocalizableDisplayName("Property_CANSettings_DisplayString", "torneTec.PlatformObjects.CAN.Resources.CanResources", "torneTec.PlatformBase")]
        [LocalizableDescription("Property_CANSettings_Description", "torneTec.PlatformObjects.CAN.Resources.CanResources", "torneTec.PlatformBase")]
        [HelpID(50388993)]
        [Editor(typeof(DSCANSettingsBitTimingParametersTypeEditor), typeof(UITypeEditor))]
        [DependencyInvokeBinding("ConnectionState", ConnectionState.ConnectionStateDisconnected)]
        public PmCANSettings CANSettings
        {
            // Returns the constructor-created CAN settings object; the attribute ties editing to
            // the disconnected state and the bit timing editor handles the value.
            get { return this.canSettings; }
        }

        /// <summary>
        /// Gets all wizard pages provided by XCP on CAN platform.
        /// </summary>
        /// <returns>All wizard pages.</returns>
        public override object[] ProvideWizardPages(WizardPurpose purpose, int commandID)
        {
            // Starts as null and is set on both branches below, so the null start value never
            // reaches the return statement.
            object[] wizardPages = null;

            // Only the OpenInPmManager purpose gets the extra page; every other purpose returns
            // the base pages unchanged.
            if (purpose == WizardPurpose.OpenInPmManager)
            {
                // Relies on the base returning an array here; an empty array yields a result
                // holding only the interface selection page.
                object[] basePages = base.ProvideWizardPages(purpose, commandID);
                // One slot larger than the base result to make room for the interface selection
                // page at index 0.
                wizardPages = new object[basePages.Length + 1];
                // The page works on canInterface through the IInterfaceSelectionDialogData
                // interface, so choices made in the wizard change the same object the platform
                // uses.
                wizardPages[0] = new InterfaceSelectionWizardPage(
                    ((IInterfaceSelectionDialogData)this.canInterface));

                // Shifts every base page up by one. Example: base pages [A, B, C] become
                // [InterfaceSelectionPage, A, B, C], with i running 1 to 3 and copying
                // basePages[0] to basePages[2].
                for (int i = 1; i < wizardPages.Length; i++)
                    wizardPages[i] = basePages[i - 1];
            }
            else
                wizardPages = base.ProvideWizardPages(purpose, commandID);

            // Either the extended array for OpenInPmManager or exactly what the base returned for
            // every other purpose.
            return wizardPages;
        }
        #endregion
        /// <inheritdoc/>
        protected override ITransportLayerInfo GetTransportLayerInfo()
        {
            // Combines the fixed CAN transport layer with the transport layer instance of the
            // currently selected XCP instance, so SelectedInstance must be set when this is
            // called.
            return new TransportLayerInfo(
                TransportLayer.Can,
                XCPInstanceSelection.SelectedInstance.TransportLayerInstance);
        }

        #region general settings
        /// <summary>
        /// Gets the general setting specific properties.
        /// </summary>
        /// <returns>Properties that are common to all devices of a DCI node.</returns>
        /// <remarks>
        /// When this device is plugged into a DCI node, the platform object provides inherited, so the DCI node's
        /// GeneralSettings are used.
        /// </remarks>
        [LocalizableCategory("IDS_CATEGORY_GENERAL_SETTINGS", "torneTec.PlatformObjects.Common.Resources.CommonResources", "torneTec.PlatformBase", -10000)]
        [HelpID(1323)]
        [TypeConverter(typeof(ExpandableObjectConverter))]
        [ExpandableStyle(ExpandableStyle.ReadOnly)]
        public XCPonCANGeneralSettings GeneralSettings
        {
            // Returns the general settings object created in the constructor; the grid shows it as
            // a read-only expandable node.
            get { return this.generalSettings; }
        }
        #endregion
        #region IPmPlatformObjectCollection implementation
        /// <summary>
        /// Returns the number of platform objects represented by this object, which is always one.
        /// </summary>
        [Browsable(false)]
        public int Count
        {
            // Fixed at 1 because this object stands for a single platform.
            get { return 1; }
        }
        #endregion
        #region Events

        /// <summary>
        /// Event will be fired when the platform object is connected to its ECU.
        /// </summary>
        public event EventHandler<EventArgs> PlatformConnected;

        /// <summary>
        /// Event will be fired when the platform object is disconnected from its ECU.
        /// </summary>
        public event EventHandler<EventArgs> PlatformDisconnected;

        /// <summary>
        /// Event will be fired when the platform object is plugged into to a port module.
        /// </summary>
        public event EventHandler<EventArgs> PlatformPlugged;

        /// <summary>
        /// Event will be fired when the platform object is unplugged from its port module.
        /// </summary>
        public event EventHandler<EventArgs> PlatformUnplugged;

        /// <summary>
        /// Event will be fired when the platform object has started the online calibration.
        /// </summary>
        public event EventHandler<EventArgs> PlatformOnlineCalibrationStarted;

        /// <summary>
        /// Event will be fired right before the platform object starts the online calibration.
        /// </summary>
        public event EventHandler<EventArgs> PlatformOnlineCalibrationStarting;

        /// <summary>
        /// Event will be fired when the platform object fails to start the online calibration.
        /// </summary>
        public event EventHandler<EventArgs> PlatformOnlineCalibrationStartingFailed;

        /// <summary>
        /// Event will be fired when the platform object has stopped the online calibration.
        /// </summary>
        public event EventHandler<EventArgs> PlatformOnlineCalibrationStopped;

        /// <summary>
        /// Event will be fired when the platform object recognized that its measurement raster is overloaded (lost samples).
        /// </summary>
        public event EventHandler<EventArgs> PlatformMeasurementDataLost;

        /// <summary>
        /// Event will be fired when the platform object has started to measure.
        /// </summary>
        public event EventHandler<EventArgs> PlatformMeasurementStarted;

        /// <summary>
        /// Event will be fired right before the platform object starts to measure.
        /// </summary>
        public event EventHandler<EventArgs> PlatformMeasurementStarting;

        /// <summary>
        /// Event will be fired when the platform object fails to start the measurement.
        /// </summary>
        public event EventHandler<EventArgs> PlatformMeasurementStartingFailed;

        /// <summary>
        /// Event will be fired when the platform object has stopped the measurement.
        /// </summary>
        public event EventHandler<EventArgs> PlatformMeasurementStopped;

        /// <summary>
        /// Platform object has recognized a buffer overflow while measuring. This event only can be raised if the property
        /// <em><see cref="MeasurementState"/></em> equals to <em>PlatformMeasurementStateInProgressDataOverflow</em>.
        /// </summary>
        public event MeasurementEventHandler PlatformMeasurementDataLossDetected;
        #endregion
        #region connection events
        /// <summary>
        /// Indicate connection state event for platform object
        /// </summary>
        public int OnPlatformConnected()
        {
            // Passes the current PlatformConnected delegate, which may be null when nobody has
            // subscribed, to FireEvent and returns its int result to the caller of this callback.
            return FireEvent(PlatformConnected);
        }

        public int OnPlatformDisconnected()
        {
            // Same shape as OnPlatformConnected: the event's current delegate goes to FireEvent
            // and its result is returned unchanged.
            return FireEvent(PlatformDisconnected);
        }

        public int OnPlatformPlugged()
        {
            // Plug and unplug notifications use the same FireEvent path as the connection events.
            return FireEvent(PlatformPlugged);
        }

        public int OnPlatformUnplugged()
        {
            return FireEvent(PlatformUnplugged);
        }
        #endregion
        #region calibration events
        public int OnPlatformOnlineCalibrationStarted()
        {
            // Calibration callbacks each raise exactly one event; Starting, StartingFailed,
            // Started and Stopped are separate events, so a subscriber needs each one it cares
            // about.
            return FireEvent(PlatformOnlineCalibrationStarted);
        }

        public int OnPlatformOnlineCalibrationStarting()
        {
            return FireEvent(PlatformOnlineCalibrationStarting);
        }

        public int OnPlatformOnlineCalibrationStartingFailed()
        {
            // Raised for a failed start; this method does not itself touch the calibration state.
            return FireEvent(PlatformOnlineCalibrationStartingFailed);
        }

        public int OnPlatformOnlineCalibrationStopped()
        {
            return FireEvent(PlatformOnlineCalibrationStopped);
        }
        #endregion
        #region measurement events
        public int OnPlatformMeasurementDataLost()
        {
            // Data-lost notification without a timestamp; the timestamped overflow report goes
            // through OnPlatformMeasurementBufferOverflowDetected instead.
            return FireEvent(PlatformMeasurementDataLost);
        }

        public int OnPlatformMeasurementStarted()
        {
            return FireEvent(PlatformMeasurementStarted);
        }

        public int OnPlatformMeasurementStarting()
        {
            // Raised before the measurement starts, as distinct from PlatformMeasurementStarted,
            // which OnPlatformMeasurementStarted raises.
            return FireEvent(PlatformMeasurementStarting);
        }

        public int OnPlatformMeasurementStartingFailed()
        {
            return FireEvent(PlatformMeasurementStartingFailed);
        }

        public int OnPlatformMeasurementStopped()
        {
            // Last of the FireEvent-based callbacks; each of them returns whatever FireEvent
            // reports.
            return FireEvent(PlatformMeasurementStopped);
        }

        /// <summary>
        /// Indicate buffer overflow detection event for <see cref="XcpBasePlatform"/> object
        /// </summary>
        /// <returns>Always 0 to indicate success</returns>
        public int OnPlatformMeasurementBufferOverflowDetected(double timestamp)
        {
            // Without subscribers the event field is null, so the loop is skipped and the method
            // still returns 0.
            if (PlatformMeasurementDataLossDetected != null)
            {
                // Walks the invocation list and calls each subscriber in turn; a handler that
                // throws ends the loop and the exception leaves this method, so later handlers are
                // skipped and no 0 is returned.
                foreach (MeasurementEventHandler handler in PlatformMeasurementDataLossDetected.GetInvocationList())
                {
                    // Each handler gets its own MeasurementEventArgs built from the same
                    // timestamp, so one handler changing its argument object does not affect the
                    // next.
                    handler(this, new MeasurementEventArgs(timestamp));
                }
            }
            // Returned whenever all handlers complete, including when there are none.
            return 0;
        }
        #endregion
    }
}
