/*
 * Drives the tray form, its menu windows, the settings control and both devices editors end to
 * end, clicking their buttons and menu items and reading their private controls by reflection
 * through Get. Each test sets itself up through FileRig, registry setters or a devices file
 * written under a per-test temporary directory. Modal windows appear inside Dialogs.Answer scopes,
 * whose callback picks the forms it handles and returns the action that answers or closes each
 * one. xUnit builds a new instance for every test, so _dir and _registry belong to one test, and
 * Dispose runs after that test finishes.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Windows.Forms;
using NoireStub;
using Torrador.CustomClient;
using Torrador.CustomClient.Configuration;
using Torrador.CustomClient.UI;
using Torrador.Win.DeviceHandling.Devices;
using Xunit;

namespace Tests
{
    /// <summary>
    /// The tray and its windows around the program over the file link: icon, tooltip and balloons,
    /// the menu's windows, the settings tab and the devices editor.
    /// </summary>
    public class TrayTests : IDisposable
    {
        /// <summary>
        /// Each test writes its own files under this directory: devices.xml, client.log, and the
        /// To.txt and From.txt shown by the status window.
        /// </summary>
        private readonly string _dir = Pump.TempDir();
        private readonly SavedRegistry _registry = new SavedRegistry();

        public void Dispose()
        {
            // Runs once a test has finished, after every Utility registry setter that the test
            // called.
            _registry.Dispose();
        }

        [Fact]
        public void TrayIconFollowsTheStatusAndTheStartBalloonItsSetting()
        {
            // The strings after the devices text come in name and value pairs.
            using (FileRig rig = new FileRig(_dir, ProgramTests.SampleDevices, false, "ConnectionTestEnabled", "Y", "ShowTooltipStartup", "Y", "ShowTooltipConnected", "Y"))
            using (frmMain tray = new frmMain(rig.Program))
            {
                NotifyIcon icon = Get<NotifyIcon>(tray, "notifyIcon1");
                // Before Connect the tooltip is the client name and the status on separate lines,
                // joined by \n.
                Assert.Equal("Custom Client\nStatus: Disconnected", icon.Text);
                Assert.Equal("Not connected", icon.BalloonTipTitle);
                frmMain quiet;
                // The second form is built inside the AppSettings scope, and its title is checked
                // after the scope has ended. So the startup balloon setting must be read while the
                // form is constructed.
                using (new AppSettings("ShowTooltipStartup", "N"))
                    quiet = new frmMain(rig.Program);
                Assert.Equal("", Get<NotifyIcon>(quiet, "notifyIcon1").BalloonTipTitle);

                rig.Connect();
                // Only the prefix is compared because a quality value follows it. The current
                // tooltip text is passed as the failure message.
                Assert.True(Pump.Until(() => icon.Text.StartsWith("Custom Client\nStatus: Connected\nQuality: ")), icon.Text);
                Assert.Equal("Connected", icon.BalloonTipTitle);
                // Not held in a using, so it is disposed here while the rig is still open.
                quiet.Dispose();
            }
        }

        [Fact]
        public void TrayMenuOpensStatusLogAndDevicesWindowsAndRepairsTheLink()
        {
            // The terminal id and credentials match the Noire device entry built below, and
            // FreePort chooses its port.
            using (NoireServer terminal = new NoireServer(FreePort(), "pos", "secret") { TerminalId = "T1" })
            {
                terminal.Start();
                // Adds a third device with Id 3 just before the closing tag, pointing at the local
                // server's port, so the devices list later reads 1, 2, 3.
                string devices = ProgramTests.SampleDevices.Replace("</Devices>", "<Noire Id='3' Driver='Noire'><TerminalId>T1</TerminalId><TerminalIpAddress>127.0.0.1:" + terminal.Port
                    + "</TerminalIpAddress><Timeout>10</Timeout><LoginName>pos</LoginName><Password>secret</Password></Noire></Devices>");
                using (FileRig rig = new FileRig(_dir, devices, true))
                using (frmMain tray = new frmMain(rig.Program))
                {
                    rig.Send("REQUESTDEVICES");
                    // Waiting for the reply means both messages are already logged when the log
                    // window opens.
                    rig.WaitFor("NEWDEVICE");
                    Get<ToolStripMenuItem>(tray, "connectionStatusToolStripMenuItem").PerformClick();
                    Form status = Get<Form>(tray, "m_frmConnectionStatus");
                    ctlConnectionStatus control = Get<ctlConnectionStatus>(status, "ctlConnectionStatus1");
                    Assert.True(status.Visible);
                    Assert.Equal(new[] { "Connected", "File", "BACKOFFICE", Path.Combine(_dir, "To.txt"), Path.Combine(_dir, "From.txt") },
                        new[] { "lblConnectionStatus", "lblConnectionType", "lblConnectedTo", "lblInputFile", "lblOutputFile" }.Select(l => Get<Label>(control, l).Text));

                    Get<Button>(control, "cmdLog").PerformClick();
                    Form log = Get<Form>(tray, "m_frmCommunicationLog");
                    Assert.True(log.Visible);
                    // Subitems 1 and 3 joined by a space give entries such as "Received
                    // REQUESTDEVICES".
                    IEnumerable<string> logged = Get<ListView>(log, "lvwMessages").Items.Cast<ListViewItem>().Select(i => i.SubItems[1].Text + " " + i.SubItems[3].Text);
                    Assert.Contains("Received REQUESTDEVICES", logged);
                    Assert.Contains("Sent NEWDEVICE", logged);

                    Get<ToolStripMenuItem>(tray, "devicesToolStripMenuItem").PerformClick();
                    frmDevices list = Get<frmDevices>(tray, "m_frmDevices");
                    ListView view = Get<ListView>(list, "lvwDevices");
                    Assert.Equal(new[] { "1", "2", "3" }, view.Items.Cast<ListViewItem>().Select(i => i.Text));
                    List<string> windows = new List<string>();
                    // Only forms named DialogForm or frmNoireExtraConfig get an action, which
                    // records the form's type name and closes it.
                    using (Dialogs.Answer(f => f.GetType().Name == "DialogForm" || f is frmNoireExtraConfig ? (Action)(() => { windows.Add(f.GetType().Name); f.Close(); }) : null))
                    {
                        view.Items[1].Selected = true;
                        Get<Button>(list, "btnTest").PerformClick();        // the photo selector's picture dialog, cancelled
                        view.Items[2].Selected = true;
                        // With the Noire device selected, the Test button is hidden and the extra
                        // button reads Diagnostics.
                        Assert.False(Get<Button>(list, "btnTest").Visible);
                        Assert.Equal("Diagnostics", Get<Button>(list, "btnExtraConfigure").Text);
                        Get<Button>(list, "btnExtraConfigure").PerformClick();
                    }
                    // The order shows that the photo selector's dialog was closed before the Noire
                    // window opened.
                    Assert.Equal(new[] { "DialogForm", "frmNoireExtraConfig" }, windows);
                    // Closing that picture dialog comes back over the link as PHOTOCANCELLED for
                    // device 2.
                    Assert.Equal(2, rig.WaitFor("PHOTOCANCELLED").DeviceId);

                    // Counting first means the checks below look only at messages sent after the
                    // repair click.
                    int before = rig.AtBackOffice.Count;
                    Get<ToolStripMenuItem>(tray, "repairToolStripMenuItem").PerformClick();
                    Assert.True(Pump.Until(() => rig.AtBackOffice.Skip(before).Any(m => m.Subject == "CONNECT")));
                    // Repair sends TERMINATELINK before the new CONNECT.
                    Assert.Equal(new[] { "TERMINATELINK", "CONNECT" }, rig.AtBackOffice.Skip(before).Select(m => m.Subject).Take(2));
                }
            }
        }

        [Fact]
        public void SettingsAreKeptAndUsedAtTheNextStart()
        {
            // Only the Gantner path is stored, and no file is written for it.
            string devices = Path.Combine(_dir, "devices.xml"), gantner = Path.Combine(_dir, "gantner.xml"), log = Path.Combine(_dir, "client.log");
            File.WriteAllText(devices, ProgramTests.SampleDevices);
            Utility.SetDevicesFileInRegistry(devices);
            Utility.SetGantnerDevicesFileInRegistry(gantner);
            Utility.SetLogFileInRegistry(log);
            using (ctlConnectionStatus settings = new ctlConnectionStatus())
            {
                Assert.Equal(new[] { devices, gantner, log }, new[] { "lblDevicesFileFullName", "lblGantnerConfigFile", "lblLogFile" }.Select(l => Get<Label>(settings, l).Text));
                // The two devices of the sample file are read back through the path set in the
                // registry.
                Assert.Equal(2, ConfigurationController.GetConfiguredDevices().Count);
                Utility.AddToLogFile("logged here");
                Assert.Contains("logged here", File.ReadAllText(log));

                ComboBox locales = Get<ComboBox>(settings, "cmbLocalization");
                locales.SelectedItem = locales.Items.Cast<CultureItem>().Single(c => c.CultureInfo.Name == "fr-FR");
                List<string> texts = new List<string>();
                using (Dialogs.Answer(f => Dialogs.MessageBox(f, texts, DialogResult.OK)))
                    ProgramTests.InOwnLoop(() => settings.GetType().GetMethod("btnLocalization_Click", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(settings, new object[] { null, EventArgs.Empty }));
                Assert.Equal(new[] { "Setting saved successfully" }, texts);
            }
            Utility.SetLogFileInRegistry("");
            using (ctlConnectionStatus next = new ctlConnectionStatus())
            {
                // A new control selects the saved culture, which shows the choice persisted.
                Assert.Equal("fr-FR", ((CultureItem)Get<ComboBox>(next, "cmbLocalization").SelectedItem).CultureInfo.Name);
                Assert.Equal("<none>", Get<Label>(next, "lblLogFile").Text);
            }
        }

        [Fact]
        public void DevicesEditorAddsEditsChecksAndSavesTheDevicesFile()
        {
            string file = Path.Combine(_dir, "devices.xml");
            File.WriteAllText(file, ProgramTests.SampleDevices);
            Utility.SetDevicesFileInRegistry(file);
            DeviceCollection devices = ConfigurationController.GetConfiguredDevices();
            List<string> texts = new List<string>();
            int cancelled = 0;
            devices.OnPhotoCancelled += (s, e) => cancelled++;
            // The answers are tried in turn through ??. Message boxes are recorded and get OK,
            // DialogForm is closed, and the add-device window picks GateKicker and presses OK.
            using (Dialogs.Answer(f => Dialogs.MessageBox(f, texts, DialogResult.OK)
                ?? (f.GetType().Name == "DialogForm" ? (Action)f.Close : null)
                ?? (f is frmAddDevice ? (Action)(() => { Get<ListBox>(f, "lstTypes").SelectedItem = typeof(GateKicker); Get<Button>(f, "btnOK").PerformClick(); }) : null)))
            ProgramTests.InOwnLoop(() =>
            {
                frmEditDevices editor = new frmEditDevices();
                editor.Configure(devices);
                editor.Show();
                ListBox list = Get<ListBox>(editor, "listBox1");
                List<string> names = list.Items.Cast<DeviceData>().Select(d => d.DeviceName).ToList();
                Assert.Contains("KeyboardWedge (1)", names);
                Assert.Contains("PhotoSelector (2)", names);
                Assert.Contains("GateKicker", names);

                list.SelectedIndex = names.IndexOf("PhotoSelector (2)");
                Get<Button>(editor, "btnTest").PerformClick();
                // Testing the photo selector raises OnPhotoCancelled once, after its picture
                // dialog is closed.
                Assert.Equal(1, cancelled);

                Get<Button>(editor, "btnAddDevice").PerformClick();
                Assert.Equal(names.Count + 1, list.Items.Count);
                // The added entry sits at index names.Count, the last position.
                list.SelectedIndex = names.Count;
                ctlEditDevice settings = (ctlEditDevice)Get<Panel>(editor, "pnlDeviceEdit").Controls[0];
                Get<CheckBox>(settings, "chkEnabled").Checked = true;
                // Looks up the TextBox for the named property in the editor's private _boxes map
                // and sets its text.
                Action<string, string> set = (name, value) => Get<Dictionary<PropertyInfo, TextBox>>(settings, "_boxes").Single(b => b.Key.Name == name).Value.Text = value;
                set("GateNumber", "7");
                set("PortName", "/dev/ttyS9");
                set("DeviceId", "2");
                // With DeviceId 2 this save is refused with the duplicate id message (texts[0]).
                Get<Button>(editor, "btnSave").PerformClick();
                set("DeviceId", "4");
                set("ParentDeviceId", "9");
                // With Id 4 and parent 9 it is refused again, this time for the missing parent
                // (texts[1]).
                Get<Button>(editor, "btnSave").PerformClick();
                // The file still matches the sample after both refused saves.
                Assert.Equal(ProgramTests.SampleDevices, File.ReadAllText(file));
                set("ParentDeviceId", "0");
                // Parent 0 is accepted, and the success message is texts[2].
                Get<Button>(editor, "btnSave").PerformClick();
                Assert.True(editor.IsDisposed);     // closed by the exit
            });
            Assert.Equal(3, texts.Count);
            Assert.Equal("Device 'Camera' and 'GateKicker' have both similar device Id of '2'.", texts[0]);
            Assert.StartsWith("Invalid Parent Device Id. Device 4(GateKicker) points to a parent device 9", texts[1]);
            Assert.StartsWith("New settings saved successfully.", texts[2]);
            // Reading the file again shows the new GateKicker with Id 4, gate 7 and the port that
            // was typed.
            GateKicker kicker = ConfigurationController.GetConfiguredDevices().OfType<GateKicker>().Single();
            Assert.Equal(new[] { "4", "7", "/dev/ttyS9" }, new[] { kicker.DeviceId.ToString(), kicker.GateNumber, kicker.PortName });

            string saved = File.ReadAllText(file);
            texts.Clear();
            using (Dialogs.Answer(f => Dialogs.MessageBox(f, texts, DialogResult.OK)))
            ProgramTests.InOwnLoop(() =>
            {
                frmEditDevicesText raw = new frmEditDevicesText();
                raw.Configure();
                raw.Show();
                TextBox text = Get<TextBox>(raw, "txtDevices");
                // The raw editor loads the file exactly as the structured editor saved it.
                Assert.Equal(saved, text.Text);
                // An unknown driver makes the devices invalid, so this save must leave the file
                // unchanged.
                text.Text = "<Devices><Camera Id='2' Driver='Teleporter' /></Devices>";
                Get<Button>(raw, "btnSave").PerformClick();
                Assert.Equal(saved, File.ReadAllText(file));
                text.Text = ProgramTests.SampleDevices;
                // Valid sample text is saved and replaces the file.
                Get<Button>(raw, "btnSave").PerformClick();
            });
            Assert.StartsWith("The devices are not valid and were not saved.", texts[0]);
            Assert.Equal(ProgramTests.SampleDevices, File.ReadAllText(file));
        }

        internal static T Get<T>(object owner, string field)
        {
            // Reads a private instance field by name. A wrong name makes GetField return null, and
            // the following call then throws.
            return (T)owner.GetType().GetField(field, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(owner);
        }

        private static int FreePort()
        {
            // Binding to port 0 makes the system choose an unused loopback port. The listener is
            // stopped right away so NoireServer can bind that port.
            TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            int port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            return port;
        }
    }
}
