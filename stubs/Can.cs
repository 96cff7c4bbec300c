// Stand-in for the host's CAN library: the CAN interface selection (the channels the host found
// and the selected one), the CAN settings, the search attributes, the interface selection wizard
// page and the grid's type editors.
using System.Collections.Generic;
using System.Drawing.Design;
using torneTec.PlatformManagement.Automation;
using torneTec.PlatformObjects.Controls.InterfaceSelectionDialog.Interfaces;
using torneTec.PlatformObjects.XCP;

namespace torneTec.PlatformObjects.CAN
{
    public class PmCANInterfaceSelection : IPmCANInterfaceSelection, IInterfaceSelectionDialogData
    {
        public PmCANInterfaceSelection(XcpBasePlatform platform)
        {
        }

        public List<string> AvailableChannels { get; } = new List<string>();
        public string SelectedChannel { get; private set; }
        public PmCANInterfaceSearchAttributes InterfaceSearchAttributes { get; } = new PmCANInterfaceSearchAttributes();

        public void UpdateAvailableChannelsAndCurrentSelection(string channel)
        {
            if (channel != null)
            {
                SelectedChannel = channel;
            }
            else if (!AvailableChannels.Contains(SelectedChannel))
            {
                SelectedChannel = null;
            }
        }
    }

    public class PmCANSettings : IPmCANSettings
    {
        public PmCANSettings(XcpBasePlatform platform)
        {
        }
    }

    public class PmCANInterfaceSearchAttributes { }
}

namespace torneTec.PlatformObjects.Controls.InterfaceSelectionDialog.Interfaces
{
    public interface IInterfaceSelectionDialogData { }
}

namespace torneTec.PlatformObjects.Controls.InterfaceSelectionWizardPage
{
    public class InterfaceSelectionWizardPage
    {
        public InterfaceSelectionWizardPage(IInterfaceSelectionDialogData data)
        {
            Data = data;
        }

        public IInterfaceSelectionDialogData Data { get; }
    }
}

namespace torneTec.PlatformObjects.UITypeEditors
{
    public class InterfaceSelectionUITypeEditor : UITypeEditor { }
    public class DSCANSettingsBitTimingParametersTypeEditor : UITypeEditor { }
}
