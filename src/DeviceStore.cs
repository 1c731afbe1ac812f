/*
 * Keeps the list of saved SNMP devices in an XML file in the user's roaming application data
 * folder, and provides the dialog that edits one device. Load rebuilds SavedDevice objects from
 * that file and decrypts each community for the current Windows user. Save encrypts each community
 * again and replaces the whole file, so callers pass the complete list every time. DeviceDialog
 * writes into the SavedDevice it receives only when the user confirms with a non-blank host, so
 * editing a Clone leaves the stored record untouched until the caller keeps the copy.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Globalization;
using System.IO;
using System.Security.Cryptography;
using System.Text;
using System.Windows.Forms;
using System.Xml.Linq;

namespace ObvoLin
{
    /// <summary>Um equipamento da lista "Dispositivos salvos".</summary>
    public sealed class SavedDevice
    {
        /// <summary>
        /// Text fields start empty rather than null. Load also turns missing string attributes into
        /// empty strings.
        /// </summary>
        public string Name = "", Group = "", Host = "", Community = "", Notes = "";
        /// <summary>
        /// The dialog clamps this to 1..65535 before showing it.
        /// </summary>
        public int Port = 161;
        /// <summary>0 = v1, 1 = v2c.</summary>
        public int Version = 1;
        /// <summary>UTC; DateTime.MinValue = nunca.</summary>
        public DateTime LastUsed = DateTime.MinValue;

        public string Address { get { return Host + ":" + Port; } }

        /// <summary>
        /// A shallow copy is enough here because every field is a string, an int or a DateTime, so
        /// edits to the copy never reach the original.
        /// </summary>
        public SavedDevice Clone() { return (SavedDevice)MemberwiseClone(); }
    }

    /// <summary>
    /// Keeps the saved devices in an XML file under the user's application data folder. The
    /// community is protected for the current user (DPAPI), never written in clear.
    /// </summary>
    public static class DeviceStore
    {
        /// <summary>
        /// The path is computed on each access: dispositivos.xml inside an ObvoLin folder under the
        /// roaming application data folder.
        /// </summary>
        static string FilePath
        {
            get { return Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "ObvoLin", "dispositivos.xml"); }
        }

        public static List<SavedDevice> Load()
        {
            var list = new List<SavedDevice>();
            // The file does not exist before the first Save, so that case gives an empty list.
            if (!File.Exists(FilePath)) return list;
            // Only child elements named device are read. The (int) casts on port and version throw
            // when the attribute is missing, unlike the string casts, which give null and fall
            // back to "".
            foreach (XElement e in XDocument.Load(FilePath).Root.Elements("device"))
            {
                var d = new SavedDevice
                {
                    Name = (string)e.Attribute("name") ?? "", Group = (string)e.Attribute("group") ?? "",
                    Host = (string)e.Attribute("host") ?? "", Port = (int)e.Attribute("port"),
                    Version = (int)e.Attribute("version"), Notes = (string)e.Element("notes") ?? ""
                };
                // Save writes an empty attribute for a device that was never used, so LastUsed
                // keeps DateTime.MinValue.
                string used = (string)e.Attribute("lastUsed");
                if (!string.IsNullOrEmpty(used))
                    d.LastUsed = DateTime.Parse(used, CultureInfo.InvariantCulture, DateTimeStyles.AdjustToUniversal | DateTimeStyles.AssumeUniversal);
                // A community protected by another user or machine cannot be read back and stays empty.
                try { d.Community = Encoding.UTF8.GetString(ProtectedData.Unprotect(Convert.FromBase64String((string)e.Element("community") ?? ""), null, DataProtectionScope.CurrentUser)); }
                catch (Exception) { d.Community = ""; }
                list.Add(d);
            }
            return list;
        }

        /// <summary>
        /// The file is rebuilt from the list alone, so devices left out of the list disappear from
        /// disk.
        /// </summary>
        public static void Save(List<SavedDevice> devices)
        {
            var root = new XElement("devices");
            foreach (SavedDevice d in devices)
                root.Add(new XElement("device",
                    new XAttribute("name", d.Name), new XAttribute("group", d.Group), new XAttribute("host", d.Host),
                    new XAttribute("port", d.Port), new XAttribute("version", d.Version),
                    new XAttribute("lastUsed", d.LastUsed == DateTime.MinValue ? "" : d.LastUsed.ToString("o", CultureInfo.InvariantCulture)),
                    new XElement("community", Convert.ToBase64String(ProtectedData.Protect(Encoding.UTF8.GetBytes(d.Community), null, DataProtectionScope.CurrentUser))),
                    new XElement("notes", d.Notes)));
            // Creates the ObvoLin folder on the first save and does nothing when it already
            // exists.
            Directory.CreateDirectory(Path.GetDirectoryName(FilePath));
            new XDocument(root).Save(FilePath);
        }
    }

    /// <summary>Janela de edição de um dispositivo salvo; OK grava os campos de volta no dispositivo.</summary>
    public sealed class DeviceDialog : Form
    {
        /// <summary>
        /// The record being edited. Only Accept writes to it.
        /// </summary>
        readonly SavedDevice device;
        readonly TextBox txtName, txtHost, txtCommunity, txtNotes;
        readonly ComboBox cmbGroup, cmbVersion;
        readonly NumericUpDown numPort;

        /// <summary>
        /// groups only fills the drop-down suggestions. The DropDown style still lets the user type
        /// a group that is not in the list.
        /// </summary>
        public DeviceDialog(SavedDevice d, string title, List<string> groups)
        {
            device = d;
            Text = title;
            Font = Theme.Base;
            BackColor = Color.White;
            FormBorderStyle = FormBorderStyle.FixedDialog;
            MaximizeBox = MinimizeBox = ShowInTaskbar = false;
            StartPosition = FormStartPosition.CenterParent;
            AutoScaleMode = AutoScaleMode.None;
            // AutoScaleMode is off, so every pixel size in this form goes through Theme.S instead.
            ClientSize = new Size(Theme.S(440), Theme.S(330));

            txtName = new TextBox { Text = d.Name, Dock = DockStyle.Fill };
            cmbGroup = new ComboBox { DropDownStyle = ComboBoxStyle.DropDown, Text = d.Group, Dock = DockStyle.Fill };
            cmbGroup.Items.AddRange(groups.ToArray());
            txtHost = new TextBox { Text = d.Host, Dock = DockStyle.Fill };
            // Minimum and Maximum are set before Value because NumericUpDown throws when Value is
            // out of range. The clamp turns a stored port of 0 into 1 and 70000 into 65535.
            numPort = new NumericUpDown { Minimum = 1, Maximum = 65535, Value = Math.Max(1, Math.Min(65535, d.Port)), Width = Theme.S(80) };
            // The community starts masked, and the checkbox below toggles the mask.
            txtCommunity = new TextBox { Text = d.Community, UseSystemPasswordChar = true };
            var chkShow = new CheckBox { Text = "mostrar", AutoSize = true, ForeColor = Theme.Muted };
            chkShow.CheckedChanged += (s, e) => txtCommunity.UseSystemPasswordChar = !chkShow.Checked;
            cmbVersion = new ComboBox { DropDownStyle = ComboBoxStyle.DropDownList, Width = Theme.S(80) };
            // The item order, v2c at index 0 and v1 at index 1, is the reverse of the Version
            // numbering (0 = v1, 1 = v2c).
            cmbVersion.Items.AddRange(new object[] { "v2c", "v1" });
            // Version 0 selects "v1". Any other stored value, even an out-of-range one, shows as
            // "v2c".
            cmbVersion.SelectedIndex = d.Version == 0 ? 1 : 0;
            txtNotes = new TextBox { Text = d.Notes, Multiline = true, ScrollBars = ScrollBars.Vertical, Height = Theme.S(70), Dock = DockStyle.Fill };

            // Two columns: a fixed-width label column and a field column that takes the rest.
            // AddRow adds the label and then the field, so each pair fills one row.
            var grid = new TableLayoutPanel { Dock = DockStyle.Fill, ColumnCount = 2, Padding = new Padding(Theme.S(14)) };
            grid.ColumnStyles.Add(new ColumnStyle(SizeType.Absolute, Theme.S(110)));
            grid.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 100));
            // The masked text box and its "mostrar" checkbox share a single field cell.
            var community = new FlowLayoutPanel { AutoSize = true, WrapContents = false, Margin = new Padding(0) };
            txtCommunity.Width = Theme.S(200);
            community.Controls.AddRange(new Control[] { txtCommunity, chkShow });
            AddRow(grid, "Nome", txtName);
            AddRow(grid, "Grupo", cmbGroup);
            AddRow(grid, "IP / Host", txtHost);
            AddRow(grid, "Porta", numPort);
            AddRow(grid, "Community", community);
            AddRow(grid, "Versão", cmbVersion);
            AddRow(grid, "Observações", txtNotes);

            // ok has no DialogResult, so clicking it does not close the form. Accept closes it
            // only when validation passes.
            var ok = new Button { Text = "Salvar" };
            Theme.StyleButton(ok, true);
            ok.Click += (s, e) => Accept();
            // The cancel button's DialogResult closes the form and leaves the device unchanged.
            var cancel = new Button { Text = "Cancelar", DialogResult = DialogResult.Cancel };
            Theme.StyleButton(cancel, false);
            var buttons = new FlowLayoutPanel { Dock = DockStyle.Bottom, FlowDirection = FlowDirection.RightToLeft, AutoSize = true, Padding = new Padding(Theme.S(10)) };
            // With RightToLeft flow, cancel, added first, sits at the far right and ok sits to its
            // left.
            buttons.Controls.AddRange(new Control[] { cancel, ok });
            AcceptButton = ok;
            CancelButton = cancel;

            // WinForms docks the control added last first, so the bottom button bar claims its
            // space before grid fills what remains.
            Controls.Add(grid);
            Controls.Add(buttons);
        }

        static void AddRow(TableLayoutPanel grid, string label, Control field)
        {
            // The top margin lowers the label so it lines up with the text inside the field next
            // to it.
            grid.Controls.Add(new Label { Text = label, AutoSize = true, ForeColor = Theme.Muted, Margin = new Padding(0, Theme.S(6), 0, 0) });
            grid.Controls.Add(field);
        }

        void Accept()
        {
            if (txtHost.Text.Trim().Length == 0)
            {
                MessageBox.Show(this, "Informe o IP do equipamento.", Text);
                txtHost.Focus();
                return;
            }
            device.Host = txtHost.Text.Trim();
            device.Name = txtName.Text.Trim().Length > 0 ? txtName.Text.Trim() : device.Host;
            device.Group = cmbGroup.Text.Trim();
            device.Port = (int)numPort.Value;
            device.Community = txtCommunity.Text;
            // Maps back through the reversed item order: index 1 ("v1") becomes 0, and index 0
            // ("v2c") becomes 1.
            device.Version = cmbVersion.SelectedIndex == 1 ? 0 : 1;
            device.Notes = txtNotes.Text.Trim();
            // Setting DialogResult on a modal form closes it and makes ShowDialog return OK.
            DialogResult = DialogResult.OK;
        }
    }
}
