// Does the host's part, and no more: creates the XCP on CAN platform, shows its settings as the
// property page does and uses it as an automation client.
using System;
using System.ComponentModel;
using torneTec.PlatformManagement.Automation;
using torneTec.PlatformObjects;
using torneTec.PlatformObjects.XCP;

namespace torneTec.Examples
{
    /// <summary>
    /// Sets up an XcpOnCanPlatform as a host would, with a name, a selected CAN channel and an XCP
    /// instance. It prints the platform's XCPonCANSettings through TypeDescriptor, and attaches a
    /// printing handler to each EventHandler&lt;EventArgs&gt; event. Through IPmXCPonCANPlatform it
    /// then writes and reads back CAN settings, connects, starts measurement and tries a settings
    /// write while connected. Finally it stops, disconnects and disposes the platform.
    /// </summary>
    internal static class Program
    {
        private static void Main()
        {
            var platform = new XcpOnCanPlatform();
            platform.Name = "XCP_on_CAN_1";
            platform.InterfaceSelectionForPropertyGrid.AvailableChannels.Add("CAN channel 1");
            platform.InterfaceSelectionForPropertyGrid.UpdateAvailableChannelsAndCurrentSelection("CAN channel 1");
            platform.XCPInstanceSelection.SelectedInstance = new PmXCPInstance { TransportLayerInstance = 1 };

            Console.WriteLine("Property page of " + platform.Name + ":");
            PrintProperties(platform.XCPonCANSettings, "  ");

            foreach (var e in typeof(XcpOnCanPlatform).GetEvents())
            {
                // Only events of exactly this delegate type get a handler, since AddEventHandler
                // throws when the handler's type does not match; an event such as one of type
                // MeasurementEventHandler is skipped.
                if (e.EventHandlerType == typeof(EventHandler<EventArgs>))
                {
                    // The name is copied into a local so each handler prints the event it was
                    // attached to.
                    string name = e.Name;
                    e.AddEventHandler(platform, new EventHandler<EventArgs>((s, a) => Console.WriteLine("  event: " + name)));
                }
            }

            IPmXCPonCANPlatform automation = platform;
            IPmXCPonCANSettings settings = automation.XCPonCANSettings;
            settings.MasterIdentifier.Value = 0x7E0;
            // 0x80000123 is a uint literal above int.MaxValue; unchecked keeps its bit pattern,
            // giving -2147483357, which the :X format prints back as 80000123.
            settings.SlaveIdentifier.Value = unchecked((int)0x80000123);
            settings.MAX_DLC_REQUIRED = true;
            settings.CANAcknowledge.ACKTimeout = 50;
            Console.WriteLine("Automation:");
            Console.WriteLine($"  master identifier 0x{settings.MasterIdentifier.Value:X} extended {settings.MasterIdentifier.Extended}");
            Console.WriteLine($"  slave identifier 0x{settings.SlaveIdentifier.Value:X} extended {settings.SlaveIdentifier.Extended}");
            Console.WriteLine($"  MAX_DLC_REQUIRED {settings.MAX_DLC_REQUIRED}, acknowledge timeout {settings.CANAcknowledge.ACKTimeout} ms");

            automation.Connect();
            Console.WriteLine("  " + automation.ConnectionState);
            automation.StartMeasurement();
            Console.WriteLine("  " + automation.MeasurementState);
            // The write comes after Connect, so it meets a connected platform; an
            // InvalidOperationException from it is printed, and the run goes on to stop and
            // disconnect.
            try
            {
                settings.MAX_DLC_REQUIRED = false;
            }
            catch (InvalidOperationException error)
            {
                Console.WriteLine("  write while connected: " + error.Message);
            }
            automation.StopMeasurement();
            Console.WriteLine("  " + automation.MeasurementState);
            automation.Disconnect();
            Console.WriteLine("  " + automation.ConnectionState);
            platform.Dispose();
        }

        /// <summary>
        /// Skips non-browsable properties and prints each bool, int or enum value on its own line.
        /// Any other value is listed recursively with two more spaces of indent, so nested settings
        /// show as a tree.
        /// </summary>
        private static void PrintProperties(object component, string indent)
        {
            foreach (PropertyDescriptor property in TypeDescriptor.GetProperties(component))
            {
                if (!property.IsBrowsable)
                {
                    continue;
                }
                object value = property.GetValue(component);
                if (value is bool || value is int || value is Enum)
                {
                    Console.WriteLine($"{indent}{property.DisplayName}: {value}");
                }
                else
                {
                    Console.WriteLine($"{indent}{property.DisplayName}:");
                    PrintProperties(value, indent + "  ");
                }
            }
        }
    }
}
