/*
 * Builds a window that collects a device's IP, ID and type, an upgrade method and a file, then
 * runs the chosen upgrade object. Both upgrade objects share the one UDPHelper and PackageSender
 * created here, so the form has a single socket and receive loop. Their progress, success and
 * failure callbacks write straight into the progress bar and result label. Pause and Stop act on
 * whichever object the last Upgrade click selected.
 */
using System.Windows.Forms;
using ASP.Package.Model;
using Share.Net.UDP;
using Share.Package;

namespace ASP
{
    public class Form1 : Form
    {
        TextBox ipText = new TextBox();
        TextBox idText = new TextBox();
        /// <summary>
        /// Maximum 255 keeps Value within the byte cast made on the Upgrade click.
        /// </summary>
        NumericUpDown typeNumber = new NumericUpDown { Maximum = 255 };
        ComboBox methodBox = new ComboBox { DropDownStyle = ComboBoxStyle.DropDownList };
        TextBox fileText = new TextBox { Width = 250 };
        Button pauseButton = new Button { Text = "Pause" };
        ProgressBar progressBar = new ProgressBar { Width = 280 };
        Label resultLabel = new Label { AutoSize = true };
        /// <summary>
        /// Null until the first Upgrade click, so before then Pause returns at once and Stop does
        /// nothing.
        /// </summary>
        UpgradeBase upgrade;

        public Form1()
        {
            var udpComm = new UDPHelper();
            var udpSender = new PackageSender(udpComm);
            UpgradeBase[] upgrades = { new Upgrade1(udpComm, udpSender), new Upgrade2(udpComm, udpSender) };
            foreach (var item in upgrades)
            {
                item.ProgressChanged = value => progressBar.Value = value;
                item.UpgradeSuccessed = () => resultLabel.Text = "Upgrade succeeded";
                item.UpgradeFailed = () => resultLabel.Text = "Upgrade failed";
            }
            // Item order must match the upgrades array, because SelectedIndex indexes that array
            // directly.
            methodBox.Items.AddRange(new object[] { "Upgrade1", "Upgrade2" });
            methodBox.SelectedIndex = 0;

            var browseButton = new Button { Text = "...", Width = 30 };
            browseButton.Click += (s, e) =>
            {
                var dialog = new OpenFileDialog();
                if (dialog.ShowDialog() == DialogResult.OK)
                {
                    fileText.Text = dialog.FileName;
                }
            };
            var upgradeButton = new Button { Text = "Upgrade" };
            upgradeButton.Click += (s, e) =>
            {
                resultLabel.Text = "";
                upgrade = upgrades[methodBox.SelectedIndex];
                upgrade.UpgradeProgram(new Device { IpAddr_s = ipText.Text, DeviceID_s = idText.Text, DevType_b = (byte)typeNumber.Value }, fileText.Text);
            };
            pauseButton.Click += (s, e) =>
            {
                if (upgrade == null)
                    return;
                // The button text is the form's only record of the pause state: "Pause" means
                // running, so this click pauses.
                bool pause = pauseButton.Text == "Pause";
                upgrade.PauseUpgrade = pause;
                pauseButton.Text = pause ? "Continue" : "Pause";
            };
            var stopButton = new Button { Text = "Stop" };
            stopButton.Click += (s, e) =>
            {
                upgrade?.StopUpgrade();
                // Resets the label so that the next click on it reads as a pause again.
                pauseButton.Text = "Pause";
            };

            var panel = new FlowLayoutPanel { Dock = DockStyle.Fill, Padding = new Padding(10) };
            panel.Controls.AddRange(new Control[]
            {
                new Label { Text = "IP address" }, ipText,
                new Label { Text = "Device ID" }, idText,
                new Label { Text = "Device type" }, typeNumber,
                new Label { Text = "Method" }, methodBox,
                new Label { Text = "File" }, fileText, browseButton,
                upgradeButton, pauseButton, stopButton, progressBar, resultLabel
            });
            // A flow break after each of these controls puts each label and its field on a row of
            // their own. browseButton ends the file row, stopButton ends the button row, and
            // progressBar keeps resultLabel below it.
            foreach (Control control in new Control[] { ipText, idText, typeNumber, methodBox, browseButton, stopButton, progressBar })
            {
                panel.SetFlowBreak(control, true);
            }
            Controls.Add(panel);
            Text = "ASP";
            ClientSize = new System.Drawing.Size(420, 260);
        }
    }
}
