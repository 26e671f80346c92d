using Client.Helpers;
using Daldevel.RemoteDesktopManager.Properties;
using Gtk;

namespace Client.Windows
{
    /// <summary>
    /// Asks for a port: OK answers Apply with the typed Port, Default answers Accept (the caller
    /// then takes DefaultPort), Cancel changes nothing.
    /// </summary>
    public class PortSelectionWindow : Dialog
    {
        private readonly SpinButton sbPort;

        public PortSelectionWindow(int defaultPort, int port)
            : base("Port", UIManager.GetCurrentModalWindow(), DialogFlags.Modal, "Default", ResponseType.Accept, UIResources.lblCancel, ResponseType.Cancel, "OK", ResponseType.Apply)
        {
            DefaultPort = defaultPort;
            sbPort = new SpinButton(0, 65535, 1) { Name = nameof(sbPort), Value = port, ActivatesDefault = true, UpdatePolicy = SpinButtonUpdatePolicy.IfValid };
            // Text that is not a port number (an emptied field too) is refused, so the previous port stays.
            sbPort.Input += (sender, args) =>
            {
                var valid = int.TryParse(sbPort.Text, out var typed);
                args.NewValue = typed;
                args.RetVal = valid ? 1 : -1; // -1 is GTK_INPUT_ERROR
            };
            DefaultResponse = ResponseType.Apply;
            ContentArea.PackStart(sbPort, false, false, 6);
            ShowAll();
            // The caller destroys the dialog; the wrapper is released with it, so that no later
            // finalizer unregisters another window that reuses the address.
            Destroyed += (sender, args) => Dispose();
        }

        public int DefaultPort { get; }

        /// <summary>
        /// The typed port, also when it was not confirmed with Enter.
        /// </summary>
        public int Port
        {
            get
            {
                sbPort.Update();
                return sbPort.ValueAsInt;
            }
        }
    }
}
