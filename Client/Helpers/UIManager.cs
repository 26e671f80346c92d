/*
 * Shows GTK message and password dialogs over the topmost visible modal window, and picks free
 * local TCP ports. Error and validation messages share one helper that blocks until the dialog is
 * answered. The password generator keeps one dialog open and refills its entry on each Generate.
 * Port picking makes up to 100 random attempts.
 */
using System;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Security.Cryptography;
using Daldevel.RemoteDesktopManager.Properties;
using Gtk;

namespace Client.Helpers
{
    /// <summary>
    /// Dialogs and small services shared by the views.
    /// </summary>
    public static class UIManager
    {
        /// <summary>
        /// The alphabet lacks l, I, O, 0 and 1.
        /// </summary>
        private const string PASSWORD_CHARACTERS = "abcdefghijkmnopqrstuvwxyzABCDEFGHJKLMNPQRSTUVWXYZ23456789!@#$%&*-_=+?";

        /// <summary>
        /// The visible modal window, the parent of the dialogs shown here.
        /// </summary>
        public static Window GetCurrentModalWindow()
        {
            // Null when no modal window is visible; the dialogs then open without a parent.
            return Window.ListToplevels().LastOrDefault(window => window.Modal && window.Visible);
        }

        public static void ShowErrorMessage(string message, string title = null, Window parent = null)
        {
            ShowMessage(MessageType.Error, message, title, parent);
        }

        public static void ShowValidationMessage(string message)
        {
            ShowMessage(MessageType.Warning, message, null, null);
        }

        private static void ShowMessage(MessageType type, string message, string title, Window parent)
        {
            // The "{0}" format keeps braces or percent signs in the message from being read as
            // format text.
            var dialog = new MessageDialog(parent ?? GetCurrentModalWindow(), DialogFlags.Modal, type, ButtonsType.Ok, false, "{0}", message) { Title = title ?? string.Empty };
            dialog.Run();
            // Run only returns the response, so the dialog is disposed here.
            dialog.Dispose();
        }

        /// <summary>
        /// Shows a generated password that the user can take, change or generate again; null when
        /// cancelled.
        /// </summary>
        public static string ShowPasswordGenerator(bool modal, Window parent = null)
        {
            var dialog = new Dialog(string.Empty, parent ?? GetCurrentModalWindow(), modal ? DialogFlags.Modal : 0, "Generate", ResponseType.Apply, UIResources.lblCancel, ResponseType.Cancel, "OK", ResponseType.Ok);
            var entry = new Entry(RandomNumberGenerator.GetString(PASSWORD_CHARACTERS, 16)) { WidthChars = 32 };
            dialog.ContentArea.PackStart(entry, false, false, 6);
            dialog.ShowAll();

            int response;
            // Only Apply keeps the loop going; OK, Cancel or closing the window ends it.
            while ((response = dialog.Run()) == (int)ResponseType.Apply)
            {
                entry.Text = RandomNumberGenerator.GetString(PASSWORD_CHARACTERS, 16);
            }

            // The text is read before Dispose; any response but OK yields null.
            var password = response == (int)ResponseType.Ok ? entry.Text : null;
            dialog.Dispose();
            return password;
        }

        /// <summary>
        /// A random port, free on this machine, other than the ones given; -1 when none was found.
        /// </summary>
        public static int GeneratePort(int[] exclude)
        {
            // After 100 attempts that are excluded or in use, the result is -1.
            for (int i = 0; i < 100; i++)
            {
                // The upper bound is exclusive, so ports run from 1024 to 65535.
                var port = RandomNumberGenerator.GetInt32(1024, 65536);
                if (exclude.Contains(port))
                {
                    continue;
                }

                try
                {
                    // Binding and releasing on loopback only shows the port is free at this
                    // moment; a SocketException means it is taken, and the next attempt follows.
                    var listener = new TcpListener(IPAddress.Loopback, port);
                    listener.Start();
                    listener.Stop();
                    return port;
                }
                catch (SocketException)
                {
                }
            }

            return -1;
        }
    }
}
