/*
 * Implements the main window of an SNMP monitoring tool. It builds every tab in code, loads a
 * device on a thread-pool thread, then polls interface counters on a timer and hands results back
 * to the UI thread with BeginInvoke. Shared state is the current SnmpClient, the DeviceInfo it
 * loaded and the ifaces map keyed by interface index; its IfInfo objects also hold their grid rows
 * and chart history. A session counter, bumped by each Connect, lets late results from an older
 * connection be dropped. Saved devices are persisted through DeviceStore, and the Walk and Zabbix
 * tabs turn read OIDs and collected data into HTML reports and YAML templates.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.IO;
using System.Reflection;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using System.Windows.Forms;

namespace ObvoLin
{
    /// <summary>
    /// The grids and cards declared below are created once in BuildUi and then refilled, not
    /// rebuilt, on each connect and poll. Every handler runs on the UI thread, and background work
    /// reaches the form only through BeginInvoke.
    /// </summary>
    public sealed class MainForm : Form
    {
        /// <summary>
        /// Built once from the app name and the assembly's product version. ShowDevice puts the
        /// device name in front of it for the window title, and message boxes use it as their
        /// caption.
        /// </summary>
        private static readonly string AppTitle = "ObvoLin " + Application.ProductVersion + " - Contoso Redes";

        // ---- UI -------------------------------------------------------------
        private HeaderPanel header;
        private TextBox txtHost, txtCommunity;
        private CheckBox chkShowCommunity;
        private ComboBox cmbVersion;
        /// <summary>
        /// numPort allows 1..65535 and numInterval 1..3600 seconds. The interval is converted to
        /// timer milliseconds, so the maximum becomes 3,600,000 ms.
        /// </summary>
        private NumericUpDown numPort, numInterval;
        private Button btnConnect, btnMonitor;
        private TabControl tabs;
        /// <summary>
        /// Holds one button per tab page, in the same order as tabs.TabPages, so SelectTab can
        /// highlight button i for page i.
        /// </summary>
        private readonly List<NavButton> navButtons = new List<NavButton>();

        // Sistema
        private StatCard cardModel, cardUptime, cardCpu, cardMem, cardTemp, cardIfs;
        private DataGridView gridSystem;

        // Interfaces
        private DataGridView gridIf;
        private CheckBox chkOnlyUp, chkOnlyDescr;
        private TextBox txtFilter;

        // Gráfico
        private ComboBox cmbChartIf;
        private ChartPanel chart;
        private Label lblChartInfo;

        // Ópticos
        private DataGridView gridOpt;
        private ComboBox cmbOptUnit;
        private CheckBox chkOptAll;

        // IPs
        private DataGridView gridIp;

        // Rádio
        private StatCard cardSignal, cardCcq, cardAirMax, cardRate, cardFreq, cardStations;
        private DataGridView gridRadio, gridStations;

        // PON
        private StatCard cardPonTotal, cardPonOnline, cardPonOffline, cardPonPorts;
        private DataGridView gridPon, gridOnus;
        private TextBox txtOnuSearch;
        private CheckBox chkOnuProblems;
        private Label lblOnus;

        // SNMP Walk / relatório
        private CheckBox chkZWireless, chkZPon;
        private ComboBox cmbWalkOid, cmbReportScope;
        private Button btnWalk, btnReport;
        private DataGridView gridWalk;
        private Label lblWalkMarked;
        /// <summary>
        /// Set on the UI thread by a second click on the report button. It is read on the worker
        /// thread by the report's progress callback, which stops the report when it sees true.
        /// </summary>
        private volatile bool reportCancel;
        /// <summary>
        /// Touched only on the UI thread. While it is true, the report button acts as a cancel
        /// button instead of starting a report.
        /// </summary>
        private bool reportRunning;
        /// <summary>
        /// Health, PON tables and uptime are reread only on every sixth poll. With the default
        /// 5-second interval that is once every 30 seconds.
        /// </summary>
        private const int HealthEveryPolls = 6;
        /// <summary>
        /// Upper bound on the number of rows one walk may return. A walk that reaches it is
        /// reported in the status bar as interrupted.
        /// </summary>
        private const int WalkLimit = 20000;

        // Modelos salvos
        private TextBox txtZbxName, txtZbxGroup, txtZbxTraffic, txtZbxStatus, txtZbxOther, txtZbxPreview;
        private CheckBox chkZSystem, chkZTraffic, chkZStatus, chkZErrors, chkZUtil, chkZHealth, chkZOptics,
                         chkZBgp, chkZCustom, chkZOnlyDescr, chkZAdminUp, chkZSkipVirtual;
        private NumericUpDown numZUtil, numZRx;

        // Dispositivos salvos
        private Panel sidebar, sideLine;
        private DataGridView gridDevices;
        private TextBox txtDevSearch;
        private Label lblDevEmpty;
        /// <summary>
        /// In-memory copy of the stored device list. Every change is written through
        /// PersistDevices, and grid rows keep references to these same objects in their Tag, so
        /// selection is matched by reference.
        /// </summary>
        private List<SavedDevice> savedDevices = new List<SavedDevice>();

        private Label lblStatus, lblLastPoll;
        private System.Windows.Forms.Timer pollTimer;

        // ---- Estado ---------------------------------------------------------
        private SnmpClient client;
        private DeviceInfo device;
        /// <summary>
        /// Keyed by ifIndex, or by a pseudo-index for ports outside ifTable. It is refilled from
        /// DeviceInfo.Interfaces on each connect and passed to Collector.ApplySample, which updates
        /// the same IfInfo objects that the grid rows and the chart read.
        /// </summary>
        private readonly Dictionary<int, IfInfo> ifaces = new Dictionary<int, IfInfo>();
        /// <summary>
        /// session grows by one on every Connect, and background work compares its captured copy
        /// with it to tell whether the result still belongs to the current device. pollCount counts
        /// polls since the last ShowDevice and decides which extra data a poll reads.
        /// </summary>
        private int session, pollCount;
        /// <summary>
        /// Set on the UI thread when a poll starts and cleared on the worker in its finally block.
        /// A timer tick that arrives while a poll is still running is therefore skipped instead of
        /// starting a second one.
        /// </summary>
        private volatile bool polling;

        /// <summary>
        /// Runs the parameterless constructor first, so every control exists before the arguments
        /// fill them. For example, the arguments host community v1 --tab 3 fill host and community,
        /// choose v1, open the fourth tab, and connect once the form is first shown.
        /// </summary>
        public MainForm(string[] args) : this()
        {
            // ObvoLin [IP] [Community] [v1|v2c] [--tab N]
            var rest = new List<string>();
            for (int i = 0; i < args.Length; i++)
            {
                // Both tokens are consumed only when an integer follows "--tab". Otherwise "--tab"
                // falls through and counts as a positional value. SelectTab ignores an index
                // outside the page range.
                if (args[i] == "--tab" && i + 1 < args.Length && int.TryParse(args[i + 1], out int tab))
                {
                    SelectTab(tab);
                    i++;
                }
                else if (args[i].Equals("v1", StringComparison.OrdinalIgnoreCase))
                {
                    // Index 1 of cmbVersion is v1. Only "v1" is recognised as a version token, so
                    // a token such as "v2c" ends up as a positional value.
                    cmbVersion.SelectedIndex = 1;
                }
                else
                {
                    rest.Add(args[i]);
                }
            }
            // The first positional value is the host and the second the community; any further
            // values are ignored.
            if (rest.Count >= 1) txtHost.Text = rest[0];
            if (rest.Count >= 2)
            {
                txtCommunity.Text = rest[1];
                // Auto-connect happens only when a community was given, and only after Shown. By
                // then the window handle exists, which the BeginInvoke calls from Connect's
                // background work need.
                Shown += (s, e) => Connect();
            }
        }

        public MainForm()
        {
            // The DPI factor must be set before BuildUi, because every size there passes through
            // Theme.S; at 144 DPI the factor is 144 / 96 = 1.5. AutoScaleMode is then turned off
            // so the form does not scale the already scaled sizes again.
            using (Graphics g = this.CreateGraphics())
                Theme.Scale = g.DpiX / 96f;
            this.AutoScaleMode = AutoScaleMode.None;
            Text = AppTitle;
            Font = Theme.Base;
            BackColor = Theme.BgAlt;
            ForeColor = Theme.Ink;
            StartPosition = FormStartPosition.CenterScreen;
            Size = new Size(Theme.S(1320), Theme.S(800));
            MinimumSize = new Size(Theme.S(960), Theme.S(560));
            // If the executable's icon cannot be extracted, the exception is swallowed and the
            // form keeps its default icon.
            try { Icon = Icon.ExtractAssociatedIcon(Application.ExecutablePath); } catch { }

            BuildUi();

            // The timer is started only by ShowDevice and ToggleMonitor, and each tick calls Poll
            // on the UI thread.
            pollTimer = new System.Windows.Forms.Timer();
            pollTimer.Tick += (s, e) => Poll();
            // The timer is stopped before the client is disposed, so no tick can start a poll with
            // a disposed client while the form closes.
            FormClosing += (s, e) =>
            {
                pollTimer.Stop();
                if (client != null) client.Dispose();
            };
        }

        // ---------------------------------------------------------------- Layout

        private void BuildUi()
        {
            // Layout is suspended while the whole control tree is built and resumed once at the
            // end, so docking is computed a single time.
            SuspendLayout();

            // Topo: logo
            header = new HeaderPanel();

            // Barra de conexão
            var conn = new FlowLayoutPanel
            {
                Dock = DockStyle.Top, AutoSize = true, BackColor = Color.White,
                Padding = new Padding(Theme.S(12), Theme.S(10), Theme.S(12), Theme.S(8)),
                WrapContents = true
            };
            txtHost = new TextBox { Width = Theme.S(135), BorderStyle = BorderStyle.FixedSingle };
            // The community is masked by default; chkShowCommunity toggles UseSystemPasswordChar.
            txtCommunity = new TextBox { Width = Theme.S(125), BorderStyle = BorderStyle.FixedSingle, UseSystemPasswordChar = true };
            chkShowCommunity = new CheckBox
            {
                Text = "mostrar", AutoSize = true, ForeColor = Theme.Muted,
                Margin = new Padding(Theme.S(4), Theme.S(6), Theme.S(4), 0)
            };
            chkShowCommunity.CheckedChanged += (s, e) => txtCommunity.UseSystemPasswordChar = !chkShowCommunity.Checked;
            cmbVersion = new ComboBox { DropDownStyle = ComboBoxStyle.DropDownList, Width = Theme.S(64), FlatStyle = FlatStyle.Flat };
            cmbVersion.Items.AddRange(new object[] { "v2c", "v1" });
            // Index 0 (v2c) is the default. Connect maps index 1 to SNMP version number 0 and
            // index 0 to version number 1, the numbers the protocol uses for v1 and v2c.
            cmbVersion.SelectedIndex = 0;
            numPort = new NumericUpDown { Minimum = 1, Maximum = 65535, Value = 161, Width = Theme.S(72), BorderStyle = BorderStyle.FixedSingle };
            numInterval = new NumericUpDown { Minimum = 1, Maximum = 3600, Value = 5, Width = Theme.S(60), BorderStyle = BorderStyle.FixedSingle };
            // A new interval applies to the running timer at once; for example 5 seconds becomes
            // 5000 ms.
            numInterval.ValueChanged += (s, e) => pollTimer.Interval = (int)numInterval.Value * 1000;
            btnConnect = new Button { Text = "Conectar" };
            Theme.StyleButton(btnConnect, primary: true);
            btnConnect.Margin = new Padding(Theme.S(14), Theme.S(1), Theme.S(4), Theme.S(1));
            btnConnect.Click += (s, e) => Connect();
            btnMonitor = new Button { Text = "Pausar", Enabled = false };
            Theme.StyleButton(btnMonitor, primary: false);
            btnMonitor.Click += (s, e) => ToggleMonitor();

            // Saves what the connection bar holds, not the device selected in the sidebar.
            Button btnSave = Btn("Salvar", false, (s, e) => SaveCurrentDevice());
            // The sidebar and its one-pixel separator line are always shown or hidden together.
            Button btnSideToggle = Btn("☰", false, (s, e) => { sidebar.Visible = !sidebar.Visible; sideLine.Visible = sidebar.Visible; });
            btnSideToggle.Margin = new Padding(0, Theme.S(1), Theme.S(8), Theme.S(1));

            conn.Controls.Add(btnSideToggle);
            conn.Controls.Add(Lbl("IP / Host")); conn.Controls.Add(txtHost);
            conn.Controls.Add(Lbl("Community")); conn.Controls.Add(txtCommunity);
            conn.Controls.Add(chkShowCommunity);
            conn.Controls.Add(Lbl("Versão")); conn.Controls.Add(cmbVersion);
            conn.Controls.Add(Lbl("Porta")); conn.Controls.Add(numPort);
            conn.Controls.Add(Lbl("Intervalo (s)")); conn.Controls.Add(numInterval);
            conn.Controls.Add(btnConnect); conn.Controls.Add(btnMonitor); conn.Controls.Add(btnSave);
            // Enter anywhere on the form clicks Conectar, except while the device search box has
            // focus.
            AcceptButton = btnConnect;

            // Abas
            var navBar = new FlowLayoutPanel
            {
                Dock = DockStyle.Top, AutoSize = true, BackColor = Color.White,
                Padding = new Padding(Theme.S(8), 0, 0, 0), WrapContents = false
            };
            var navLine = new Panel { Dock = DockStyle.Top, Height = 1, BackColor = Theme.Line };
            var bottomLine = new Panel { Dock = DockStyle.Top, Height = 1, BackColor = Theme.Line };
            // The tab strip is reduced to a fixed one-pixel item size, so only the nav buttons
            // above act as tab headers. Pages are switched through SelectTab.
            tabs = new TabControl
            {
                Dock = DockStyle.Fill,
                Appearance = TabAppearance.FlatButtons,
                ItemSize = new Size(0, 1),
                SizeMode = TabSizeMode.Fixed
            };

            // The order of these calls fixes each page's index: 0 system, 1 interfaces, 2 chart,
            // and so on. The interface double-click, which opens index 2, and the --tab argument
            // both depend on this order.
            AddPage(navBar, "Sistema", BuildSystemPage());
            AddPage(navBar, "Interfaces", BuildInterfacesPage());
            AddPage(navBar, "Gráfico", BuildChartPage());
            AddPage(navBar, "Ópticos", BuildOpticsPage());
            AddPage(navBar, "Rádio", BuildRadioPage());
            AddPage(navBar, "PON", BuildPonPage());
            AddPage(navBar, "Endereços IP", BuildIpPage());
            AddPage(navBar, "Walk / Relatório", BuildWalkPage());
            AddPage(navBar, "Zabbix", BuildZabbixPage());
            SelectTab(0);

            // Rodapé
            var footer = new Panel { Dock = DockStyle.Bottom, Height = Theme.S(28), BackColor = Theme.Navy900, Padding = new Padding(Theme.S(12), 0, Theme.S(12), 0) };
            lblStatus = new Label { Dock = DockStyle.Fill, ForeColor = Color.White, TextAlign = ContentAlignment.MiddleLeft, AutoEllipsis = true, Text = "Informe o IP e a community SNMP e clique em Conectar." };
            lblLastPoll = new Label
            {
                Dock = DockStyle.Right, AutoSize = false, Width = Theme.S(200),
                ForeColor = Color.FromArgb(170, 220, 240), TextAlign = ContentAlignment.MiddleRight
            };
            // The Fill label is added before the right-docked one. WinForms docks the later-added
            // control first, so lblLastPoll takes its strip on the right and lblStatus fills the
            // rest.
            footer.Controls.Add(lblStatus); footer.Controls.Add(lblLastPoll);

            var body = new Panel { Dock = DockStyle.Fill, BackColor = Theme.BgAlt };
            body.Controls.Add(tabs);
            body.Controls.Add(navLine);
            body.Controls.Add(navBar);

            sidebar = BuildDevicesPanel();
            sideLine = new Panel { Dock = DockStyle.Left, Width = 1, BackColor = Theme.Line };

            // Controls are added in the reverse of their docking order. The header docks first at
            // the very top, then the connection bar and its line, then the footer at the bottom,
            // then the sidebar and its line on the left; the body fills what remains.
            Controls.Add(body);
            Controls.Add(sideLine);
            Controls.Add(sidebar);
            Controls.Add(footer);
            Controls.Add(bottomLine);
            Controls.Add(conn);
            Controls.Add(header);

            // Saved devices are loaded last, because RefreshDevicesGrid needs gridDevices,
            // txtDevSearch and lblDevEmpty from the sidebar built above.
            ResumeLayout(false);
            PerformLayout();
            LoadDevices();
        }

        private Panel BuildDevicesPanel()
        {
            // Builds the saved-devices sidebar: a title, a search box with hint, a grid or
            // empty-state label, and a row of four action buttons. All of them act on the device
            // in the current grid row.
            var p = new Panel { Dock = DockStyle.Left, Width = Theme.S(380), BackColor = Color.White };

            var title = new Label
            {
                Dock = DockStyle.Top, Height = Theme.S(42), Text = "Dispositivos salvos",
                Font = Theme.Bold, ForeColor = Theme.Navy800, TextAlign = ContentAlignment.MiddleLeft,
                Padding = new Padding(Theme.S(12), 0, 0, 0)
            };

            var searchBar = new Panel { Dock = DockStyle.Top, Height = Theme.S(36), Padding = new Padding(Theme.S(12), 0, Theme.S(12), Theme.S(8)) };
            txtDevSearch = new TextBox { Dock = DockStyle.Fill, BorderStyle = BorderStyle.FixedSingle };
            // Every keystroke rebuilds the filtered device list.
            txtDevSearch.TextChanged += (s, e) => RefreshDevicesGrid();
            txtDevSearch.KeyDown += (s, e) =>
            {
                // Enter connects to the selected match, or to the only remaining row when the
                // filter leaves exactly one. Down moves focus into the grid so the arrow keys can
                // pick a row.
                if (e.KeyCode == Keys.Return) { e.SuppressKeyPress = true; ConnectSelectedDevice(); }
                else if (e.KeyCode == Keys.Down && gridDevices != null) gridDevices.Focus();
            };
            // The form's default button would take Enter before KeyDown sees it, so it is off while
            // the search box has focus.
            txtDevSearch.Enter += (s, e) => AcceptButton = null;
            txtDevSearch.Leave += (s, e) => AcceptButton = btnConnect;
            searchBar.Controls.Add(txtDevSearch);

            var searchHint = new Label
            {
                Dock = DockStyle.Top, Height = Theme.S(18), Text = "Buscar por nome, IP, grupo ou observação",
                ForeColor = Theme.Muted, Font = Theme.Small, Padding = new Padding(Theme.S(12), 0, 0, 0)
            };

            gridDevices = MakeGrid();
            gridDevices.Dock = DockStyle.Fill;
            gridDevices.MultiSelect = false;
            gridDevices.ShowCellToolTips = true;
            // The column order group, name, address matches the object array that
            // RefreshDevicesGrid adds. Cell 1, the name, is the cell made current when a row is
            // selected.
            AddCol(gridDevices, "grp", "Grupo", 78, false).DefaultCellStyle.ForeColor = Theme.Navy700;
            AddCol(gridDevices, "nome", "Nome", 140, false).DefaultCellStyle.Font = Theme.Bold;
            AddCol(gridDevices, "end", "Endereço", 110, false).DefaultCellStyle.ForeColor = Theme.Muted;
            gridDevices.Columns["nome"].AutoSizeMode = DataGridViewAutoSizeColumnMode.Fill;
            // A double-click on the header row has RowIndex -1 and is ignored.
            gridDevices.CellDoubleClick += (s, e) => { if (e.RowIndex >= 0) ConnectSelectedDevice(); };
            gridDevices.KeyDown += (s, e) =>
            {
                if (e.KeyCode == Keys.Return) { e.SuppressKeyPress = true; ConnectSelectedDevice(); }
                else if (e.KeyCode == Keys.Delete) { e.SuppressKeyPress = true; RemoveSelectedDevice(); }
                else if (e.KeyCode == Keys.F2) { e.SuppressKeyPress = true; EditSelectedDevice(); }
            };
            var ctx = new ContextMenuStrip();
            ctx.Items.Add("Conectar", null, (s, e) => ConnectSelectedDevice());
            ctx.Items.Add("Editar (F2)", null, (s, e) => EditSelectedDevice());
            ctx.Items.Add("Duplicar", null, (s, e) => DuplicateSelectedDevice());
            ctx.Items.Add(new ToolStripSeparator());
            ctx.Items.Add("Remover (Del)", null, (s, e) => RemoveSelectedDevice());
            gridDevices.ContextMenuStrip = ctx;
            // A right-click makes the row under the mouse current before the context menu opens.
            // The menu's actions then apply to that row rather than to the previously selected
            // one.
            gridDevices.CellMouseDown += (s, e) =>
            {
                if (e.Button == MouseButtons.Right && e.RowIndex >= 0)
                    gridDevices.CurrentCell = gridDevices.Rows[e.RowIndex].Cells[1];
            };

            lblDevEmpty = new Label
            {
                Dock = DockStyle.Fill, Text = "Nenhum dispositivo salvo.\n\nConecte-se a um equipamento e clique em \"Salvar dispositivo\", " +
                    "ou use \"+ Novo\".", TextAlign = ContentAlignment.MiddleCenter, ForeColor = Theme.Muted,
                Padding = new Padding(Theme.S(20)), BackColor = Color.White
            };

            // devicesFrame's one-pixel padding over the Line colour draws a border around the
            // grid. The grid and the empty-state label share that frame, and RefreshDevicesGrid
            // makes exactly one of them visible.
            Panel devicesBorder = new Panel { Dock = DockStyle.Fill, Padding = new Padding(Theme.S(12), 0, Theme.S(12), 0), BackColor = Color.White };
            Panel devicesFrame = new Panel { Dock = DockStyle.Fill, Padding = new Padding(1), BackColor = Theme.Line };
            devicesFrame.Controls.Add(gridDevices);
            devicesFrame.Controls.Add(lblDevEmpty);
            devicesBorder.Controls.Add(devicesFrame);

            var actions = new TableLayoutPanel
            {
                Dock = DockStyle.Bottom, Height = Theme.S(54), ColumnCount = 4, RowCount = 1,
                Padding = new Padding(Theme.S(8), Theme.S(8), Theme.S(8), Theme.S(8)),
                BackColor = Color.White
            };
            // Four columns of 25% each give the four action buttons equal widths.
            for (int i = 0; i < 4; i++) actions.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 25));
            Button[] buttons =
            {
                Btn("Conectar", true, (s, e) => ConnectSelectedDevice()),
                Btn("Novo", false, (s, e) => NewDevice()),
                Btn("Editar", false, (s, e) => EditSelectedDevice()),
                Btn("Remover", false, (s, e) => RemoveSelectedDevice())
            };
            for (int i = 0; i < buttons.Length; i++)
            {
                buttons[i].AutoSize = false;
                buttons[i].Dock = DockStyle.Fill;
                buttons[i].Padding = Padding.Empty;
                actions.Controls.Add(buttons[i], i, 0);
            }

            p.Controls.Add(devicesBorder);
            p.Controls.Add(actions);
            p.Controls.Add(searchHint);
            p.Controls.Add(searchBar);
            p.Controls.Add(title);
            return p;
        }

        // ---------------------------------------------------------------- Dispositivos salvos

        private void LoadDevices()
        {
            // If the store cannot be read, the sidebar starts empty and the reason is shown in the
            // status bar instead of a dialog.
            try { savedDevices = DeviceStore.Load(); }
            catch (Exception ex)
            {
                savedDevices = new List<SavedDevice>();
                SetStatus("Não foi possível ler os dispositivos salvos: " + ex.Message);
            }
            RefreshDevicesGrid();
        }

        /// <summary>
        /// Saves the whole list and returns false after a warning box when the store throws.
        /// Callers refresh the grid or report success only on true; the in-memory list keeps the
        /// change either way.
        /// </summary>
        private bool PersistDevices()
        {
            try
            {
                DeviceStore.Save(savedDevices);
                return true;
            }
            catch (Exception ex)
            {
                MessageBox.Show(this, "Não foi possível salvar a lista de dispositivos:\n" + ex.Message,
                    AppTitle, MessageBoxButtons.OK, MessageBoxIcon.Warning);
                return false;
            }
        }

        /// <summary>
        /// Rebuilds every row from savedDevices. The device to select is the one passed in, or else
        /// the row that was current before the rebuild. It is matched by reference, so it must be
        /// an object held in savedDevices.
        /// </summary>
        private void RefreshDevicesGrid(SavedDevice select = null)
        {
            if (select == null)
                select = SelectedDevice();
            string q = txtDevSearch.Text.Trim();

            var ordered = new List<SavedDevice>(savedDevices);
            // Sorting works on a copy, so savedDevices keeps its own order for saving. Groups "B",
            // "" and "a" come out as "", "a", "B", with names ordered case-insensitively inside
            // each group.
            ordered.Sort((a, b) =>
            {
                int c = string.Compare(a.Group, b.Group, StringComparison.CurrentCultureIgnoreCase);
                return c != 0 ? c : string.Compare(a.Name, b.Name, StringComparison.CurrentCultureIgnoreCase);
            });

            gridDevices.Rows.Clear();
            foreach (SavedDevice d in ordered)
            {
                // An empty query keeps every device. Otherwise the query must be a
                // case-insensitive substring of name, host, group or notes; the displayed Address
                // column itself is not searched.
                if (q.Length > 0 && !(Contains(d.Name, q) || Contains(d.Host, q) || Contains(d.Group, q) || Contains(d.Notes, q)))
                    continue;
                int i = gridDevices.Rows.Add(new object[] { d.Group, d.Name, d.Address });
                DataGridViewRow row = gridDevices.Rows[i];
                row.Tag = d;
                // The tooltip gives name, address and SNMP version (Version 0 is v1, anything else
                // v2c), then the notes and last access when present. LastUsed is stored in UTC and
                // shown in local time; DateTime.MinValue means the device was never used.
                string tip = d.Name + "\n" + d.Address + "  (SNMP " + (d.Version == 0 ? "v1" : "v2c") + ")" +
                    (d.Notes.Length > 0 ? "\n" + d.Notes : "") +
                    (d.LastUsed > DateTime.MinValue ? "\nÚltimo acesso: " + d.LastUsed.ToLocalTime().ToString("dd/MM/yyyy HH:mm") : "");
                foreach (DataGridViewCell c in row.Cells)
                    c.ToolTipText = tip;
                if (d == select)
                    gridDevices.CurrentCell = row.Cells[1];
            }
            // The empty-state label depends on the whole list, not on the filter. A search with no
            // matches shows an empty grid, not the label.
            lblDevEmpty.Visible = savedDevices.Count == 0;
            gridDevices.Visible = savedDevices.Count > 0;
        }

        /// <summary>
        /// Returns null before the sidebar exists, when no row is current, or when the current row
        /// has no SavedDevice tag.
        /// </summary>
        private SavedDevice SelectedDevice()
        {
            if (gridDevices == null || gridDevices.CurrentRow == null) return null;
            return gridDevices.CurrentRow.Tag as SavedDevice;
        }

        private void ConnectSelectedDevice()
        {
            SavedDevice d = SelectedDevice();
            if (d == null)
            {
                // With no current row but exactly one visible row, that row is used, so typing a
                // unique search and pressing Enter connects.
                if (gridDevices.Rows.Count == 1) d = gridDevices.Rows[0].Tag as SavedDevice;
                if (d == null) return;
            }
            // An empty community means none is stored for this device. The edit dialog is offered,
            // and cancelling it aborts the connect.
            if (d.Community.Length == 0)
            {
                MessageBox.Show(this, "A community de \"" + d.Name + "\" não está salva neste usuário do Windows. Informe-a novamente.", AppTitle);
                if (!EditDevice(d)) return;
            }
            txtHost.Text = d.Host;
            // The port is clamped to the control's 1..65535 range, because assigning an
            // out-of-range Value to a NumericUpDown throws ArgumentOutOfRangeException.
            numPort.Value = Math.Max(1, Math.Min(65535, d.Port));
            txtCommunity.Text = d.Community;
            // Stored Version 0 (v1) selects combo index 1; anything else selects index 0 (v2c).
            cmbVersion.SelectedIndex = d.Version == 0 ? 1 : 0;
            // LastUsed is stamped and saved before connecting, so it records the attempt even when
            // the connection then fails. A save failure only shows its warning and does not stop
            // the connect.
            d.LastUsed = DateTime.UtcNow;
            PersistDevices();
            Connect();
        }

        private SavedDevice CurrentConnectionFields()
        {
            string host = txtHost.Text.Trim();
            int port = (int)numPort.Value;
            int colon = host.IndexOf(':');
            if (colon > 0 && colon == host.LastIndexOf(':') && int.TryParse(host.Substring(colon + 1), out int parsed))
            {
                port = parsed;
                host = host.Substring(0, colon);
            }
            return new SavedDevice { Host = host, Port = port, Community = txtCommunity.Text, Version = cmbVersion.SelectedIndex == 1 ? 0 : 1 };
        }

        /// <summary>
        /// Matches on port plus case-insensitive host text. If duplicates were saved, the first one
        /// in list order is returned.
        /// </summary>
        private SavedDevice FindDevice(string host, int port)
        {
            foreach (SavedDevice d in savedDevices)
                if (d.Port == port && string.Equals(d.Host, host, StringComparison.OrdinalIgnoreCase))
                    return d;
            return null;
        }

        private void SaveCurrentDevice()
        {
            SavedDevice cur = CurrentConnectionFields();
            if (cur.Host.Length == 0)
            {
                MessageBox.Show(this, "Informe o IP do equipamento antes de salvar.", AppTitle);
                txtHost.Focus();
                return;
            }
            // An existing entry with the same host and port is updated rather than added. Only
            // community and version are taken from the bar; name, group and notes keep their saved
            // values unless changed in the dialog.
            SavedDevice existing = FindDevice(cur.Host, cur.Port);
            if (existing != null)
            {
                SavedDevice proposal = existing.Clone();
                proposal.Community = cur.Community;
                proposal.Version = cur.Version;
                if (!ShowDeviceDialog(proposal, "Atualizar dispositivo")) return;
                Copy(proposal, existing);
                if (PersistDevices())
                {
                    RefreshDevicesGrid(existing);
                    SetStatus("Dispositivo \"" + existing.Name + "\" atualizado.");
                }
                return;
            }
            // The entry counts as the connected device only when the typed host equals the text of
            // the client's endpoint address and the ports agree. Only then are sysName and model
            // offered as the name and notes.
            bool connected = device != null && client != null && client.Endpoint.Address.ToString() == cur.Host && client.Endpoint.Port == cur.Port;
            cur.Name = connected && device.SysName.Length > 0 ? device.SysName : cur.Host;
            if (connected && device.Model.Length > 0) cur.Notes = device.Model;
            // DateTime.MinValue marks an entry that has never been connected.
            cur.LastUsed = connected ? DateTime.UtcNow : DateTime.MinValue;
            if (!ShowDeviceDialog(cur, "Salvar dispositivo")) return;
            AddDevice(cur);
        }

        private void NewDevice()
        {
            var d = new SavedDevice();
            if (!ShowDeviceDialog(d, "Novo dispositivo")) return;
            AddDevice(d);
        }

        private void AddDevice(SavedDevice d)
        {
            // A second entry for the same host and port is allowed, but only after the user
            // confirms it.
            SavedDevice dup = FindDevice(d.Host, d.Port);
            if (dup != null &&
                MessageBox.Show(this, "Já existe \"" + dup.Name + "\" com o endereço " + dup.Address + ". Salvar mesmo assim?",
                    AppTitle, MessageBoxButtons.YesNo, MessageBoxIcon.Question) != DialogResult.Yes)
                return;
            savedDevices.Add(d);
            if (PersistDevices())
            {
                // Clearing the search makes sure the new device is among the rows; that assignment
                // already triggers one refresh through TextChanged, and the explicit call then
                // selects d.
                txtDevSearch.Text = "";
                RefreshDevicesGrid(d);
                SetStatus("Dispositivo \"" + d.Name + "\" salvo.");
            }
        }

        /// <summary>
        /// Edits a clone and copies it back only when the dialog is accepted. It returns true once
        /// the dialog is accepted, whether or not saving to disk succeeded, so
        /// ConnectSelectedDevice goes on with the newly entered community.
        /// </summary>
        private bool EditDevice(SavedDevice d)
        {
            SavedDevice proposal = d.Clone();
            if (!ShowDeviceDialog(proposal, "Editar dispositivo")) return false;
            Copy(proposal, d);
            if (PersistDevices()) RefreshDevicesGrid(d);
            return true;
        }

        private void EditSelectedDevice()
        {
            SavedDevice d = SelectedDevice();
            if (d != null) EditDevice(d);
        }

        /// <summary>
        /// The copy keeps the original's host and port and is added without the same-address
        /// question that AddDevice asks. Its LastUsed is reset so it shows as never used.
        /// </summary>
        private void DuplicateSelectedDevice()
        {
            SavedDevice d = SelectedDevice();
            if (d == null) return;
            var copy = d.Clone();
            copy.Name = d.Name + " (cópia)";
            copy.LastUsed = DateTime.MinValue;
            if (!ShowDeviceDialog(copy, "Duplicar dispositivo")) return;
            savedDevices.Add(copy);
            if (PersistDevices()) RefreshDevicesGrid(copy);
        }

        private void RemoveSelectedDevice()
        {
            SavedDevice d = SelectedDevice();
            if (d == null) return;
            if (MessageBox.Show(this, "Remover \"" + d.Name + "\" (" + d.Address + ") da lista?", AppTitle,
                    MessageBoxButtons.YesNo, MessageBoxIcon.Question) != DialogResult.Yes)
                return;
            savedDevices.Remove(d);
            if (PersistDevices()) RefreshDevicesGrid();
        }

        /// <summary>
        /// Copies all eight stored fields. EditDevice and the update path of SaveCurrentDevice use
        /// it to write an accepted clone back into the object already in savedDevices, so grid tags
        /// and selection keep pointing at the same instance.
        /// </summary>
        private static void Copy(SavedDevice from, SavedDevice to)
        {
            to.Name = from.Name; to.Group = from.Group; to.Host = from.Host; to.Port = from.Port;
            to.Community = from.Community; to.Version = from.Version; to.Notes = from.Notes; to.LastUsed = from.LastUsed;
        }

        /// <summary>
        /// Collects the distinct non-empty groups as suggestions for the dialog, sorted
        /// case-insensitively. List.Contains compares exactly, so groups that differ only in case
        /// are both listed.
        /// </summary>
        private bool ShowDeviceDialog(SavedDevice d, string title)
        {
            var groups = new List<string>();
            foreach (SavedDevice x in savedDevices)
                if (x.Group.Length > 0 && !groups.Contains(x.Group)) groups.Add(x.Group);
            groups.Sort(StringComparer.CurrentCultureIgnoreCase);
            // Callers pass a clone or a fresh object and apply it to saved data only when this
            // returns true, so a cancelled dialog changes nothing that is stored.
            using (var dlg = new DeviceDialog(d, title, groups))
                return dlg.ShowDialog(this) == DialogResult.OK;
        }

        private void AddPage(FlowLayoutPanel nav, string title, Control content)
        {
            var page = new TabPage(title) { BackColor = Theme.BgAlt, Padding = new Padding(Theme.S(14), Theme.S(12), Theme.S(14), Theme.S(12)) };
            page.Controls.Add(content);
            tabs.TabPages.Add(page);
            // The index is captured when the page is added, so each nav button's click selects its
            // own page even though the lambda runs later.
            int index = tabs.TabPages.Count - 1;

            var btn = new NavButton(title);
            btn.Click += (s, e) => SelectTab(index);
            navButtons.Add(btn);
            nav.Controls.Add(btn);
        }

        /// <summary>
        /// An index outside the page range is ignored. Otherwise exactly one nav button, the one
        /// with the same position, is marked selected.
        /// </summary>
        private void SelectTab(int index)
        {
            if (index < 0 || index >= tabs.TabCount) return;
            tabs.SelectedIndex = index;
            for (int i = 0; i < navButtons.Count; i++)
                navButtons[i].Selected = i == index;
        }

        private static Label Lbl(string text)
        {
            return new Label { Text = text, AutoSize = true, ForeColor = Theme.Muted, Margin = new Padding(Theme.S(6), Theme.S(6), Theme.S(2), 0) };
        }

        /// <summary>
        /// Wraps content in a one-pixel Line-coloured frame, with an optional bottom control inside
        /// the frame and an optional wrapping toolbar above it. The content is added before the
        /// bottom control and the frame before the toolbar, so the later-added controls dock first
        /// and the content fills what is left.
        /// </summary>
        private static Control Page(Control content, Control bottom, params Control[] toolbar)
        {
            var outer = new Panel { Dock = DockStyle.Fill, BackColor = Theme.BgAlt };
            var frame = new Panel { Dock = DockStyle.Fill, BackColor = Theme.Line, Padding = new Padding(1) };
            content.Dock = DockStyle.Fill;
            frame.Controls.Add(content);
            if (bottom != null)
            {
                bottom.Dock = DockStyle.Bottom;
                frame.Controls.Add(bottom);
            }
            outer.Controls.Add(frame);
            if (toolbar.Length > 0)
            {
                var bar = new FlowLayoutPanel
                {
                    Dock = DockStyle.Top, AutoSize = true, WrapContents = true,
                    BackColor = Theme.BgAlt,
                    Padding = new Padding(0, 0, 0, Theme.S(8))
                };
                bar.Controls.AddRange(toolbar);
                outer.Controls.Add(bar);
            }
            return outer;
        }

        private static DataGridView MakeGrid()
        {
            var g = new DataGridView
            {
                ReadOnly = true, AllowUserToAddRows = false, AllowUserToDeleteRows = false,
                AllowUserToResizeRows = false, RowHeadersVisible = false,
                SelectionMode = DataGridViewSelectionMode.FullRowSelect,
                AutoSizeRowsMode = DataGridViewAutoSizeRowsMode.None
            };
            // DoubleBuffered is a protected property of Control, so it is set through reflection
            // to cut flicker when polls rewrite many cells.
            typeof(DataGridView).GetProperty("DoubleBuffered", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(g, true, null);
            Theme.StyleGrid(g);
            // A header click sorts the rows by the cell values, ascending then descending. Mono's
            // automatic sort parses the formatted text of numeric cells and throws, so the columns
            // sort programmatically here.
            g.ColumnHeaderMouseClick += (s, e) =>
            {
                if (e.Button != MouseButtons.Left) return;
                DataGridViewColumnHeaderCell h = g.Columns[e.ColumnIndex].HeaderCell;
                // The clicked column switches to descending only from ascending and otherwise to
                // ascending. All other columns lose their glyph, so at most one column carries a
                // sort direction.
                SortOrder order = h.SortGlyphDirection == SortOrder.Ascending ? SortOrder.Descending : SortOrder.Ascending;
                foreach (DataGridViewColumn c in g.Columns) c.HeaderCell.SortGlyphDirection = SortOrder.None;
                h.SortGlyphDirection = order;
                SortRows(g);
            };
            return g;
        }

        // Sorts the rows by the values of the column that shows the sort glyph, nulls first. The
        // grids that polls refill call it again, so the user's order survives the refill.
        private static void SortRows(DataGridView g)
        {
            // Comparer.Default compares the raw cell values, so every value in a column must be of
            // one comparable type. That is why UpdateRow and the fill methods store numbers and
            // leave the text to CellFormatting.
            foreach (DataGridViewColumn c in g.Columns)
            {
                if (c.HeaderCell.SortGlyphDirection == SortOrder.None) continue;
                int sign = c.HeaderCell.SortGlyphDirection == SortOrder.Ascending ? 1 : -1;
                g.Sort(Comparer<DataGridViewRow>.Create((a, b) =>
                    sign * System.Collections.Comparer.Default.Compare(a.Cells[c.Index].Value, b.Cells[c.Index].Value)));
            }
        }

        private static DataGridViewColumn AddCol(DataGridView g, string name, string header, int width, bool right)
        {
            // Programmatic sort mode keeps the grid from sorting by itself and shows the glyph
            // that MakeGrid's header handler sets.
            var c = new DataGridViewTextBoxColumn { Name = name, HeaderText = header, Width = Theme.S(width), SortMode = DataGridViewColumnSortMode.Programmatic };
            if (right)
            {
                c.DefaultCellStyle.Alignment = DataGridViewContentAlignment.MiddleRight;
                c.HeaderCell.Style.Alignment = DataGridViewContentAlignment.MiddleRight;
            }
            g.Columns.Add(c);
            return c;
        }

        /// <summary>
        /// The column is named "descr", which is the name ShowDescriptionColumn looks up to hide or
        /// show it.
        /// </summary>
        private static DataGridViewColumn AddDescrCol(DataGridView g, int width)
        {
            DataGridViewColumn c = AddCol(g, "descr", "Descrição", width, false);
            c.DefaultCellStyle.ForeColor = Theme.Navy700;
            c.DefaultCellStyle.Font = Theme.Bold;
            return c;
        }

        private static Button Btn(string text, bool primary, EventHandler click)
        {
            var b = new Button { Text = text };
            Theme.StyleButton(b, primary);
            b.Click += click;
            return b;
        }

        private static CheckBox Chk(string text, EventHandler changed)
        {
            var c = new CheckBox
            {
                Text = text, AutoSize = true, ForeColor = Theme.Ink,
                Margin = new Padding(Theme.S(4), Theme.S(7), Theme.S(12), 0)
            };
            c.CheckedChanged += changed;
            return c;
        }

        // ---------------- Aba Sistema

        private Control BuildSystemPage()
        {
            // Stat cards sit in a wrapping flow panel, so on a narrow window they move to a second
            // line instead of being clipped.
            var cards = new FlowLayoutPanel { Dock = DockStyle.Top, AutoSize = true, WrapContents = true, BackColor = Theme.BgAlt };
            cardModel = new StatCard("Equipamento") { Width = Theme.S(260) };
            cardUptime = new StatCard("Uptime");
            cardCpu = new StatCard("CPU") { Width = Theme.S(130) };
            cardMem = new StatCard("Memória") { Width = Theme.S(130) };
            cardTemp = new StatCard("Temperatura") { Width = Theme.S(140) };
            cardIfs = new StatCard("Interfaces UP") { Width = Theme.S(170) };
            cards.Controls.AddRange(new Control[] { cardModel, cardUptime, cardCpu, cardMem, cardTemp, cardIfs });

            gridSystem = MakeGrid();
            AddCol(gridSystem, "item", "Item", 240, false).DefaultCellStyle.ForeColor = Theme.Muted;
            AddCol(gridSystem, "valor", "Valor", 800, false).AutoSizeMode = DataGridViewAutoSizeColumnMode.Fill;

            var fill = new Panel { Dock = DockStyle.Fill, BackColor = Theme.BgAlt };
            // The page with the grid is added before the cards, so the cards dock first at the top
            // and the grid fills the space below them.
            fill.Controls.Add(Page(gridSystem, null,
                Btn("Copiar tudo", false, (s, e) => CopyGrid(gridSystem))));
            fill.Controls.Add(cards);
            return fill;
        }

        // ---------------- Aba Interfaces

        private Control BuildInterfacesPage()
        {
            gridIf = MakeGrid();
            AddCol(gridIf, "idx", "ifIndex", 64, true);
            AddCol(gridIf, "name", "Interface", 200, false).DefaultCellStyle.Font = Theme.Bold;
            AddDescrCol(gridIf, 260);
            AddCol(gridIf, "oper", "Status", 92, false);
            AddCol(gridIf, "speed", "Velocidade", 100, true);
            AddCol(gridIf, "inbps", "Entrada", 104, true);
            AddCol(gridIf, "outbps", "Saída", 104, true);
            AddCol(gridIf, "inpct", "% Ent", 62, true);
            AddCol(gridIf, "outpct", "% Saí", 62, true);
            AddCol(gridIf, "intot", "Total Ent", 92, true);
            AddCol(gridIf, "outtot", "Total Saí", 92, true);
            AddCol(gridIf, "inerr", "Erros Ent", 80, true);
            AddCol(gridIf, "outerr", "Erros Saí", 80, true);
            AddCol(gridIf, "indisc", "Descartes Ent", 100, true);
            AddCol(gridIf, "outdisc", "Descartes Saí", 100, true);
            AddCol(gridIf, "admin", "Admin", 70, false);
            AddCol(gridIf, "mac", "MAC", 130, false);
            // Freezing descr also freezes the columns to its left, ifIndex and name, so all three
            // stay in view while scrolling right.
            gridIf.Columns["descr"].Frozen = true;
            gridIf.CellFormatting += GridIfCellFormatting;
            // The double-click selects the row's interface in the chart combo, whose
            // SelectedIndexChanged hands it to the chart, then opens the chart page at index 2.
            gridIf.CellDoubleClick += (s, e) =>
            {
                if (e.RowIndex < 0) return;
                var iface = gridIf.Rows[e.RowIndex].Tag as IfInfo;
                if (iface == null) return;
                cmbChartIf.SelectedItem = iface;
                SelectTab(2);
            };

            // Any change to the two checkboxes or the search text reruns ApplyFilter over the
            // existing rows; the rows are not rebuilt.
            chkOnlyUp = Chk("Somente UP", (s, e) => ApplyFilter());
            chkOnlyDescr = Chk("Somente com descrição", (s, e) => ApplyFilter());
            txtFilter = new TextBox { Width = Theme.S(220), BorderStyle = BorderStyle.FixedSingle, Margin = new Padding(Theme.S(4), Theme.S(4), Theme.S(8), 0) };
            txtFilter.TextChanged += (s, e) => ApplyFilter();

            var hint = new Label
            {
                Text = "Duplo clique numa interface abre o gráfico.", AutoSize = true,
                ForeColor = Theme.Muted, Margin = new Padding(Theme.S(12), Theme.S(7), 0, 0)
            };
            return Page(gridIf, null,
                Lbl("Buscar"), txtFilter, chkOnlyUp, chkOnlyDescr,
                Btn("Exportar CSV", false, (s, e) => ExportGrid(gridIf, "interfaces")), hint);
        }

        // ---------------- Aba Gráfico

        private Control BuildChartPage()
        {
            cmbChartIf = new ComboBox { DropDownStyle = ComboBoxStyle.DropDownList, Width = Theme.S(520), FlatStyle = FlatStyle.Flat, Margin = new Padding(Theme.S(4), Theme.S(4), Theme.S(8), 0) };
            // The combo's items are the IfInfo objects themselves, so the selection goes straight
            // to the chart, which redraws, and the summary line is recomputed.
            cmbChartIf.SelectedIndexChanged += (s, e) => { chart.Iface = cmbChartIf.SelectedItem as IfInfo; chart.Invalidate(); UpdateChartInfo(); };
            chart = new ChartPanel();
            lblChartInfo = new Label
            {
                Height = Theme.S(34), TextAlign = ContentAlignment.MiddleLeft, Padding = new Padding(Theme.S(10), 0, 0, 0),
                BackColor = Theme.RowAlt, ForeColor = Theme.Navy800, Font = Theme.Base
            };
            return Page(chart, lblChartInfo,
                Lbl("Interface"), cmbChartIf);
        }

        // ---------------- Aba Ópticos

        private Control BuildOpticsPage()
        {
            gridOpt = MakeGrid();
            AddCol(gridOpt, "ent", "Porta", 210, false).DefaultCellStyle.Font = Theme.Bold;
            AddDescrCol(gridOpt, 260);
            AddCol(gridOpt, "rx", "Rx", 100, true);
            AddCol(gridOpt, "tx", "Tx", 100, true);
            AddCol(gridOpt, "temp", "Temp. (°C)", 90, true);
            AddCol(gridOpt, "bias", "Bias", 80, true);
            AddCol(gridOpt, "wave", "Onda (nm)", 90, true);
            AddCol(gridOpt, "volt", "Tensão", 80, true);
            AddCol(gridOpt, "mod", "Módulo", 200, false).DefaultCellStyle.ForeColor = Theme.Muted;
            AddCol(gridOpt, "rxraw", "Rx bruto", 80, true);
            AddCol(gridOpt, "txraw", "Tx bruto", 80, true);

            // Index 0, 1 or 2 is passed as the unit to Collector.OpticalPower for modules that
            // report no unit of their own. BuildZabbixOptions also reads it, which is why a change
            // refreshes the preview too.
            cmbOptUnit = new ComboBox { DropDownStyle = ComboBoxStyle.DropDownList, Width = Theme.S(250), FlatStyle = FlatStyle.Flat, Margin = new Padding(Theme.S(4), Theme.S(4), Theme.S(8), 0) };
            cmbOptUnit.Items.AddRange(new object[] { "Automático", "Valor bruto em µW (switches S)", "Valor bruto em 0,01 dBm" });
            cmbOptUnit.SelectedIndex = 0;
            cmbOptUnit.SelectedIndexChanged += (s, e) => { FillOptics(); UpdateZabbixPreview(); };
            // Unchecked, modules without a reading are left out of the optics grid.
            chkOptAll = Chk("Mostrar entidades sem leitura", (s, e) => FillOptics());

            return Page(gridOpt, null,
                Lbl("Unidade"), cmbOptUnit, chkOptAll,
                Btn("Atualizar", true, (s, e) => RefreshOptics()),
                Btn("Exportar CSV", false, (s, e) => ExportGrid(gridOpt, "opticos")));
        }

        // ---------------- Aba Rádio

        private Control BuildRadioPage()
        {
            var cards = new FlowLayoutPanel { Dock = DockStyle.Top, AutoSize = true, WrapContents = true, BackColor = Theme.BgAlt };
            cardSignal = new StatCard("Sinal") { Width = Theme.S(170) };
            cardCcq = new StatCard("CCQ") { Width = Theme.S(120) };
            cardAirMax = new StatCard("airMAX") { Width = Theme.S(170) };
            cardRate = new StatCard("Taxa Tx / Rx") { Width = Theme.S(240) };
            cardFreq = new StatCard("Frequência") { Width = Theme.S(170) };
            cardStations = new StatCard("Estações") { Width = Theme.S(120) };
            cards.Controls.AddRange(new Control[] { cardSignal, cardCcq, cardAirMax, cardRate, cardFreq, cardStations });

            gridRadio = MakeGrid();
            AddCol(gridRadio, "item", "Rádio", 150, false).DefaultCellStyle.ForeColor = Theme.Muted;
            AddCol(gridRadio, "valor", "", 230, false).AutoSizeMode = DataGridViewAutoSizeColumnMode.Fill;

            gridStations = MakeGrid();
            AddCol(gridStations, "nome", "Estação", 170, false).DefaultCellStyle.Font = Theme.Bold;
            AddCol(gridStations, "sinal", "Sinal", 80, true);
            AddCol(gridStations, "ruido", "Ruído", 95, true);
            AddCol(gridStations, "ccq", "CCQ", 60, true);
            AddCol(gridStations, "amq", "airMAX Q", 80, true);
            AddCol(gridStations, "amc", "airMAX C", 80, true);
            AddCol(gridStations, "tx", "Tx", 95, true);
            AddCol(gridStations, "rx", "Rx", 95, true);
            AddCol(gridStations, "cinr", "CINR", 70, true);
            AddCol(gridStations, "cap", "Capacidade Tx / Rx", 150, true);
            AddCol(gridStations, "air", "Airtime Tx / Rx", 120, true);
            AddCol(gridStations, "dist", "Distância", 85, true);
            AddCol(gridStations, "ip", "IP", 115, false);
            AddCol(gridStations, "mac", "MAC", 130, false).DefaultCellStyle.ForeColor = Theme.Muted;
            AddCol(gridStations, "conn", "Conectada há", 120, false);
            AddCol(gridStations, "bytes", "Tráfego Tx / Rx", 160, true).DefaultCellStyle.ForeColor = Theme.Muted;
            // Only long cell values are formatted; text cells pass through unchanged. Negative
            // CCQ, airMAX and CINR values mean no reading and show "-". Examples: signal -70 gets
            // SignalColor's Navy700, CCQ 60 is Warn, CINR 25 is Up.
            gridStations.CellFormatting += (s, e) =>
            {
                if (e.RowIndex < 0 || !(e.Value is long)) return;
                string col = gridStations.Columns[e.ColumnIndex].Name;
                long v = (long)e.Value;
                if (col == "sinal")
                {
                    e.Value = v + " dBm";
                    e.CellStyle.ForeColor = SignalColor(v);
                    e.CellStyle.Font = Theme.Bold;
                    e.FormattingApplied = true;
                }
                else if (col == "ruido")
                {
                    e.Value = v + " dBm";
                    e.FormattingApplied = true;
                }
                else if (col == "ccq" || col == "amq" || col == "amc")
                {
                    e.Value = v < 0 ? "-" : v + "%";
                    if (v >= 0) e.CellStyle.ForeColor = v < 50 ? Theme.Down : v < 75 ? Theme.Warn : Theme.Up;
                    e.FormattingApplied = true;
                }
                else if (col == "tx" || col == "rx")
                {
                    e.Value = Fmt.Bps(v);
                    e.FormattingApplied = true;
                }
                else if (col == "cinr")
                {
                    e.Value = v < 0 ? "-" : v + " dB";
                    if (v >= 0) e.CellStyle.ForeColor = v < 10 ? Theme.Down : v < 20 ? Theme.Warn : Theme.Up;
                    e.FormattingApplied = true;
                }
                else if (col == "dist")
                {
                    // Distance is in metres: 850 shows "850 m" and 1500 shows "1.5 km".
                    e.Value = v >= 1000 ? (v / 1000.0).ToString("0.0") + " km" : v + " m";
                    e.FormattingApplied = true;
                }
            };

            // Layout: à esquerda a tabela do rádio, à direita as estações.
            var left = new Panel { Dock = DockStyle.Left, Width = Theme.S(480), BackColor = Theme.Line, Padding = new Padding(1) };
            // The radio detail grid fills a fixed-width left panel whose one-pixel padding draws
            // its border.
            gridRadio.Dock = DockStyle.Fill;
            left.Controls.Add(gridRadio);

            var split = new Panel { Dock = DockStyle.Left, Width = Theme.S(12), BackColor = Theme.BgAlt };

            var right = new Panel { Dock = DockStyle.Fill, BackColor = Theme.Line, Padding = new Padding(1) };
            gridStations.Dock = DockStyle.Fill;
            right.Controls.Add(gridStations);

            // right is added before split and left, so left docks first, split sits beside it, and
            // right fills what remains.
            var body = new Panel { Dock = DockStyle.Fill, BackColor = Theme.BgAlt };
            body.Controls.Add(right);
            body.Controls.Add(split);
            body.Controls.Add(left);

            var outer = new Panel { Dock = DockStyle.Fill, BackColor = Theme.BgAlt };
            outer.Controls.Add(body);
            outer.Controls.Add(cards);

            FillRadio(); // mostra as mensagens de vazio
            return outer;
        }

        // ---------------- Aba PON

        private Control BuildPonPage()
        {
            var cards = new FlowLayoutPanel { Dock = DockStyle.Top, AutoSize = true, WrapContents = true, BackColor = Theme.BgAlt };
            cardPonTotal = new StatCard("ONUs") { Width = Theme.S(150) };
            cardPonOnline = new StatCard("Online") { Width = Theme.S(170) };
            cardPonOffline = new StatCard("Offline") { Width = Theme.S(150) };
            cardPonPorts = new StatCard("Portas PON") { Width = Theme.S(150) };
            cards.Controls.AddRange(new Control[] { cardPonTotal, cardPonOnline, cardPonOffline, cardPonPorts });

            gridPon = MakeGrid();
            AddCol(gridPon, "porta", "Porta PON", 160, false).DefaultCellStyle.Font = Theme.Bold;
            AddDescrCol(gridPon, 200);
            AddCol(gridPon, "total", "ONUs", 80, true);
            AddCol(gridPon, "online", "Online", 80, true).DefaultCellStyle.ForeColor = Theme.Up;
            AddCol(gridPon, "offline", "Offline", 80, true);
            AddCol(gridPon, "pct", "% online", 90, true);
            AddCol(gridPon, "tx", "SFP", 190, true);
            AddCol(gridPon, "temp", "Temp. SFP", 90, true);
            AddCol(gridPon, "trafego", "Tráfego Ent / Saí", 200, true);
            gridPon.Height = Theme.S(250);
            // Offline counts above zero are bold Warn. The online percentage is a double or null;
            // 93.4 shows "93.4%" in Warn, and under 90 is Down. A null, used for ports with no
            // ONUs, stays blank.
            gridPon.CellFormatting += (s, e) =>
            {
                if (e.RowIndex < 0) return;
                string col = gridPon.Columns[e.ColumnIndex].Name;
                if (col == "offline" && e.Value is long && (long)e.Value > 0)
                {
                    e.CellStyle.ForeColor = Theme.Warn;
                    e.CellStyle.Font = Theme.Bold;
                }
                if (col == "pct" && e.Value is double)
                {
                    double p = (double)e.Value;
                    e.Value = p.ToString("0.0") + "%";
                    e.CellStyle.ForeColor = p < 90 ? Theme.Down : p < 95 ? Theme.Warn : Theme.Up;
                    e.FormattingApplied = true;
                }
            };

            gridOnus = MakeGrid();
            AddCol(gridOnus, "nome", "ONU / cliente", 230, false).DefaultCellStyle.Font = Theme.Bold;
            AddCol(gridOnus, "serial", "Serial", 120, false).DefaultCellStyle.ForeColor = Theme.Muted;
            AddCol(gridOnus, "modelo", "Modelo", 100, false);
            AddCol(gridOnus, "pon", "PON", 55, true);
            AddCol(gridOnus, "status", "Status", 85, false);
            AddCol(gridOnus, "sinal", "Sinal", 95, true);
            AddCol(gridOnus, "dist", "Distância", 85, true);
            AddCol(gridOnus, "conn", "Conectada há", 120, false);
            AddCol(gridOnus, "bytes", "Tráfego Tx / Rx", 170, true).DefaultCellStyle.ForeColor = Theme.Muted;
            // The signal is a double in dBm where 0 means no reading and shows "-". Distance in
            // metres shows "-" when zero or less, so 1234 becomes "1.23 km". A PON number of zero
            // or less also shows "-".
            gridOnus.CellFormatting += (s, e) =>
            {
                if (e.RowIndex < 0) return;
                string col = gridOnus.Columns[e.ColumnIndex].Name;
                if (col == "sinal" && e.Value is double)
                {
                    double v = (double)e.Value;
                    e.Value = v == 0 ? "-" : v.ToString("0.00") + " dBm";
                    e.CellStyle.ForeColor = OnuSignalColor(v);
                    e.CellStyle.Font = Theme.Bold;
                    e.FormattingApplied = true;
                }
                else if (col == "status" && e.Value is bool)
                {
                    bool on = (bool)e.Value;
                    e.Value = on ? "●  online" : "●  offline";
                    e.CellStyle.ForeColor = on ? Theme.Up : Theme.Down;
                    e.FormattingApplied = true;
                }
                else if (col == "dist" && e.Value is long)
                {
                    long v = (long)e.Value;
                    e.Value = v <= 0 ? "-" : v >= 1000 ? (v / 1000.0).ToString("0.00") + " km" : v + " m";
                    e.FormattingApplied = true;
                }
                else if (col == "pon" && e.Value is int)
                {
                    e.Value = (int)e.Value <= 0 ? "-" : e.Value.ToString();
                    e.FormattingApplied = true;
                }
            };
            // Searching and the problems checkbox both rebuild the ONU rows from device.Onus;
            // neither queries the device.
            txtOnuSearch = new TextBox { Width = Theme.S(220), BorderStyle = BorderStyle.FixedSingle, Margin = new Padding(Theme.S(4), Theme.S(4), Theme.S(8), 0) };
            txtOnuSearch.TextChanged += (s, e) => FillOnus();
            chkOnuProblems = Chk("Somente problemas (offline ou sinal < -27 dBm)", (s, e) => FillOnus());
            lblOnus = new Label { AutoSize = true, ForeColor = Theme.Muted, Margin = new Padding(Theme.S(12), Theme.S(7), 0, 0) };

            // The PON port grid takes a fixed-height strip at the top, and the ONU list fills the
            // rest of the page.
            var top = new Panel { Dock = DockStyle.Top, Height = Theme.S(185), BackColor = Theme.Line, Padding = new Padding(1) };
            gridPon.Dock = DockStyle.Fill;
            top.Controls.Add(gridPon);
            var split = new Panel { Dock = DockStyle.Top, Height = Theme.S(10), BackColor = Theme.BgAlt };

            Control onuPage = Page(gridOnus, null,
                Lbl("Buscar ONU"), txtOnuSearch, chkOnuProblems,
                Btn("Exportar ONUs", false, (s, e) => ExportGrid(gridOnus, "onus")),
                Btn("Exportar PONs", false, (s, e) => ExportGrid(gridPon, "pon")),
                lblOnus);

            var outer = new Panel { Dock = DockStyle.Fill, BackColor = Theme.BgAlt };
            outer.Controls.Add(onuPage);
            outer.Controls.Add(split);
            outer.Controls.Add(top);
            outer.Controls.Add(cards);
            // With no device yet, FillPon shows the dashed cards and the connect prompt row. It
            // calls FillOnus, so lblOnus, txtOnuSearch and chkOnuProblems must already exist at
            // this point.
            FillPon();
            return outer;
        }

        /// <summary>
        /// Zero means no reading and is Muted. Examples: -31 is Down, -28 Warn, -20 Up and -6 Warn.
        /// </summary>
        private static Color OnuSignalColor(double dbm)
        {
            if (dbm == 0) return Theme.Muted;
            if (dbm < -30) return Theme.Down;
            if (dbm < -27) return Theme.Warn;
            if (dbm > -8) return Theme.Warn; // sinal forte demais satura o receptor
            return Theme.Up;
        }

        /// <summary>
        /// Rebuilds the ONU grid from device.Onus, applying the problems filter and the search,
        /// then updates the summary label.
        /// </summary>
        private void FillOnus()
        {
            gridOnus.Rows.Clear();
            List<OnuInfo> all = device != null ? device.Onus : null;
            if (all == null || all.Count == 0)
            {
                // The explanation is shown only when the device has PON ports but no ONU list;
                // with no device or no ports the label is cleared.
                lblOnus.Text = device != null && device.Pon.Count > 0
                    ? "Esta OLT não expõe a lista de ONUs por SNMP (só a contagem por porta)." : "";
                return;
            }
            string q = txtOnuSearch.Text.Trim();
            int shown = 0, bad = 0;
            var rows = new List<DataGridViewRow>();
            foreach (OnuInfo o in all)
            {
                // An ONU is a problem when it is offline, or when it has a reading (Signal not 0)
                // below -27 dBm. bad counts only online ONUs with a weak signal, so an offline ONU
                // is never counted twice.
                bool problem = !o.Online || (o.Signal != 0 && o.SignalDbm < -27);
                if (problem && o.Online) bad++;
                if (chkOnuProblems.Checked && !problem) continue;
                if (q.Length > 0 && !(Contains(o.Name, q) || Contains(o.Serial, q) || Contains(o.Model, q))) continue;
                DataGridViewRow row = new DataGridViewRow();
                // The nine values follow the grid's column order. Status stays a bool, signal a
                // double and distance a long, so CellFormatting can colour them and SortRows can
                // compare them.
                row.CreateCells(gridOnus, o.Name, o.Serial, o.Model, o.Port, o.Online, o.SignalDbm,
                    o.Distance, o.Online ? Fmt.Uptime(o.ConnTicks) : "-", Fmt.Bytes(o.TxBytes) + " / " + Fmt.Bytes(o.RxBytes));
                rows.Add(row);
                shown++;
            }
            // All rows are added in one AddRange, then the user's sort column is applied again.
            gridOnus.Rows.AddRange(rows.ToArray());
            SortRows(gridOnus);
            // The offline count in the label covers every ONU, not only the rows left by the
            // filters.
            int off = all.FindAll(o => !o.Online).Count;
            lblOnus.Text = shown + " de " + all.Count + " ONUs   ·   " + off + " offline   ·   " + bad +
                " com sinal abaixo de -27 dBm";
        }

        /// <summary>
        /// Rebuilds the PON port grid and the four PON cards from device.Pon, then refreshes the
        /// ONU list. It runs on connect and after every poll for a device with PON ports, so the
        /// traffic column follows the latest rates.
        /// </summary>
        private void FillPon()
        {
            gridPon.Rows.Clear();
            List<PonPort> pon = device != null ? device.Pon : null;
            if (pon == null || pon.Count == 0)
            {
                foreach (StatCard c in new[] { cardPonTotal, cardPonOnline, cardPonOffline, cardPonPorts })
                    c.Set("-", "", Theme.Line);
                // The placeholder row passes null for the numeric columns, which the
                // CellFormatting handler leaves blank.
                gridPon.Rows.Add(device == null ? "Conecte-se a uma OLT." : "Sem portas PON reconhecidas (suporte atual: Datacom DmOS e Ubiquiti UFiber).", "", null, null, null, null, "", "", "");
                FillOnus();
                return;
            }
            long total = 0, online = 0, offline = 0;
            foreach (PonPort p in pon)
            {
                total += p.Total;
                online += p.Online;
                offline += p.Offline;
                // The optical module is found by matching its entity index to the port's ifIndex;
                // without a match the SFP column falls back to the port's module text.
                OpticalInfo o = device.Optics.Find(x => x.EntityIndex == p.IfIndex);
                IfInfo iface;
                // Traffic shows "..." until the interface has a rate, which needs at least two
                // counter samples.
                string traffic = ifaces.TryGetValue(p.IfIndex, out iface) && iface.HasRate
                    ? Fmt.Bps(iface.InBps) + " / " + Fmt.Bps(iface.OutBps) : "...";
                string opt = o != null ? "Tx " + Collector.OpticalPower(o.Tx, o.PowerUnit) : (p.Module.Length > 0 ? p.Module : "-");
                // The description is shown only when an interface exists and its alias, without
                // the "SFP " prefix, differs from the module text. The percentage is null for a
                // port with no ONUs.
                gridPon.Rows.Add(p.Name, iface != null && !p.Module.Equals(iface.Alias.Replace("SFP ", "")) ? iface.Description : "", p.Total,
                    p.Online, p.Offline, p.Total > 0 ? p.OnlinePercent : (double?)null, opt,
                    o != null ? o.TemperatureText + " °C" : "-", p.Up ? traffic : "porta down");
            }
            // When the ONU list exists, the cards count it instead of summing the port totals. For
            // example, ports reporting 120 in total with a 118-entry list show 118.
            if (device.Onus.Count > 0)
            {
                total = device.Onus.Count;
                online = device.Onus.FindAll(o => o.Online).Count;
                offline = total - online;
            }
            SortRows(gridPon);
            FillOnus();
            // For example, 950 online of 1000 gives 95.0%, which is Up; 94.9% would be Warn and
            // anything below 90% Down.
            double pct = total > 0 ? online * 100.0 / total : 0;
            cardPonTotal.Set(total.ToString("#,0"), "cadastradas", Theme.Cyan400);
            cardPonOnline.Set(online.ToString("#,0"), pct.ToString("0.0") + "% do total", pct < 90 ? Theme.Down : pct < 95 ? Theme.Warn : Theme.Up);
            cardPonOffline.Set(offline.ToString("#,0"), "", offline > 0 ? Theme.Warn : Theme.Up);
            cardPonPorts.Set(pon.Count.ToString(), "", Theme.Cyan400);
        }

        /// <summary>
        /// Zero means no reading. Examples: -60 dBm is Up, -70 Navy700, -78 Warn and -85 Down.
        /// </summary>
        private static Color SignalColor(long dbm)
        {
            if (dbm == 0) return Theme.Muted;
            if (dbm >= -65) return Theme.Up;
            if (dbm >= -75) return Theme.Navy700;
            if (dbm >= -80) return Theme.Warn;
            return Theme.Down;
        }

        private void FillRadio()
        {
            gridRadio.Rows.Clear();
            gridStations.Rows.Clear();
            // device.Wireless is null when no radio was recognised. Then every radio card shows
            // "-" and a single message row is added.
            WirelessInfo w = device != null ? device.Wireless : null;
            if (w == null)
            {
                foreach (StatCard c in new[] { cardSignal, cardCcq, cardAirMax, cardRate, cardFreq, cardStations })
                    c.Set("-", "", Theme.Line);
                gridRadio.Rows.Add("", device == null
                    ? "Conecte-se a um equipamento."
                    : "Sem rádio reconhecido neste equipamento (suporte atual: Ubiquiti airOS).");
                return;
            }

            // The signal card shows signal in dBm, plus noise and SNR as its subtitle.
            cardSignal.Set(w.Signal + " dBm", "ruído " + w.Noise + " dBm  ·  SNR " + w.Snr.ToString("0.#") + " dB",
                SignalColor(w.Signal));
            // The CINR and capacity cards on the AirOs8 profile describe the first station only;
            // the subtitle says so when there are several.
            WirelessStation s1 = w.Stations.Count > 0 ? w.Stations[0] : null;
            // Three profiles decide what the second and third cards mean: AirOs8 shows CINR and
            // capacity, one vendor profile shows SNR and link state, and the rest show CCQ and
            // airMAX. Captions are set every time, because the same cards are reused from one
            // device to the next.
            if (w.AirOs8)
            {
                cardCcq.Caption = "CINR";
                long cinr = s1 != null ? s1.Cinr : -1;
                cardCcq.Set(cinr >= 0 ? cinr + " dB" : "-", w.Stations.Count > 1 ? "1ª estação" : "", cinr < 0 ? Theme.Line : cinr < 10 ? Theme.Down : cinr < 20 ? Theme.Warn : Theme.Up);
                cardAirMax.Caption = "Capacidade";
                // Capacities are divided by 1000 for the card, so 150000 shows as 150. A negative
                // capacity shows "-".
                cardAirMax.Set(s1 != null && s1.TxCapacity >= 0 ? (s1.TxCapacity / 1000) + " / " + (s1.RxCapacity / 1000) + " Mbps" : "-",
                    "Tx / Rx estimada", Theme.Cyan400);
            }
            else if (w.Vendor == Vendor.Mimosa)
            {
                cardCcq.Caption = "SNR";
                cardCcq.Set(w.Snr.ToString("0.0") + " dB", "média das chains", w.Snr < 15 ? Theme.Down : w.Snr < 25 ? Theme.Warn : Theme.Up);
                cardAirMax.Caption = "Link";
                cardAirMax.Set(w.StationCount > 0 ? "conectado" : "desconectado", "", w.StationCount > 0 ? Theme.Up : Theme.Down);
            }
            else
            {
                cardCcq.Caption = "CCQ";
                cardCcq.Set(w.Ccq >= 0 ? w.Ccq + "%" : "-", "", w.Ccq < 0 ? Theme.Line : w.Ccq < 50 ? Theme.Down : w.Ccq < 75 ? Theme.Warn : Theme.Up);
                cardAirMax.Caption = "airMAX";
                cardAirMax.Set(w.AirMaxEnabled ? w.AirMaxQuality + "% / " + w.AirMaxCapacity + "%" : "desligado",
                    w.AirMaxEnabled ? "qualidade / capacidade" : "", !w.AirMaxEnabled ? Theme.Line : w.AirMaxQuality < 50 ? Theme.Warn : Theme.Up);
            }
            // The CCQ and airMAX station columns and the CINR, capacity and airtime columns are
            // swapped by the same AirOs8 flag, so the grid matches the cards.
            foreach (string c in new[] { "ccq", "amq", "amc" }) gridStations.Columns[c].Visible = !w.AirOs8;
            foreach (string c in new[] { "cinr", "cap", "air" }) gridStations.Columns[c].Visible = w.AirOs8;
            cardRate.Set(Fmt.Speed(w.TxRate) + " / " + Fmt.Speed(w.RxRate) + "bps", "taxa negociada do enlace", Theme.Cyan400);
            cardFreq.Set(w.Frequency + " MHz", w.ChannelWidth + " MHz  ·  " + (w.TxPower > -999 ? w.TxPower + " dBm" : ""), Theme.Cyan400);
            // A negative StationCount means no count was read, so the length of the station list
            // is shown instead. A zero count is coloured Down.
            cardStations.Set(w.StationCount < 0 ? w.Stations.Count.ToString() : w.StationCount.ToString(), "",
                w.StationCount == 0 ? Theme.Down : Theme.Cyan400);

            // Tabela de informações do rádio
            gridRadio.Rows.Add("Modo", w.Mode);
            gridRadio.Rows.Add("SSID", w.Ssid);
            // The security row is added only when the security mode is known, and an open network
            // is highlighted in bold Down.
            if (w.SecurityKnown)
            {
                int ri = gridRadio.Rows.Add("Segurança", w.IsOpen ? "ABERTA - sem criptografia" : w.Security);
                if (w.IsOpen)
                {
                    gridRadio.Rows[ri].DefaultCellStyle.ForeColor = Theme.Down;
                    gridRadio.Rows[ri].DefaultCellStyle.Font = Theme.Bold;
                }
            }
            // The same MAC row is labelled as the far end for one vendor profile and as the AP
            // otherwise.
            gridRadio.Rows.Add(w.Vendor == Vendor.Mimosa ? "MAC do outro lado" : "MAC do AP", w.ApMac);
            gridRadio.Rows.Add("Frequência", w.Frequency + " MHz (canal de " + w.ChannelWidth + " MHz)");
            // Power is listed only above -999 and ACK distance only when not negative; distances
            // of 1000 m or more are shown in km with one decimal.
            if (w.TxPower > -999) gridRadio.Rows.Add("Potência", w.TxPower + " dBm");
            if (w.Distance >= 0) gridRadio.Rows.Add("Distância (ACK)", w.Distance < 1000 ? w.Distance + " m" : (w.Distance / 1000.0).ToString("0.0") + " km");
            if (w.Antenna.Length > 0) gridRadio.Rows.Add("Antena", w.Antenna);
            if (w.Vendor == Vendor.Ubiquiti)
                gridRadio.Rows.Add("airMAX", w.AirMaxEnabled ? "ativo" : "desligado");
            gridRadio.Rows.Add("Sinal / ruído", w.Signal + " / " + w.Noise + " dBm (SNR " + w.Snr.ToString("0.#") + " dB)");
            // Extra rows come as name/value string pairs from the collector and are added in order
            // without formatting.
            foreach (string[] extra in w.Extra)
                gridRadio.Rows.Add(extra[0], extra[1]);

            // Estações
            foreach (WirelessStation st in w.Stations)
                gridStations.Rows.Add(st.Name.Length > 0 ? st.Name : st.Mac, st.Signal, st.Noise, st.Ccq,
                    st.AmQuality, st.AmCapacity, st.TxRate, st.RxRate, st.Cinr,
                    st.TxCapacity >= 0 ? Fmt.Bps(st.TxCapacity * 1000.0) + " / " + Fmt.Bps(st.RxCapacity * 1000.0) : "-",
                    st.TxAirtime >= 0 ? (st.TxAirtime / 10.0).ToString("0.0") + "% / " + (st.RxAirtime / 10.0).ToString("0.0") + "%" : "-",
                    st.Distance, st.LastIp == "0.0.0.0" ? "-" : st.LastIp, st.Mac,
                    Fmt.Uptime(st.ConnTicks), Fmt.Bytes(st.TxBytes) + " / " + Fmt.Bytes(st.RxBytes));
            // The station rows added above hold raw numbers for signal, noise, quality, rates,
            // CINR and distance, which the CellFormatting handler turns into text. Airtime is
            // shown in tenths, so 235 becomes 23.5%. The user's sort is applied again after the
            // refill.
            SortRows(gridStations);
        }

        // ---------------- Aba IPs

        private Control BuildIpPage()
        {
            // The four IP columns match the four strings of each entry in DeviceInfo.IpAddresses.
            gridIp = MakeGrid();
            AddCol(gridIp, "ip", "Endereço IP", 190, false).DefaultCellStyle.Font = Theme.Bold;
            AddCol(gridIp, "mask", "Máscara", 150, false);
            AddCol(gridIp, "if", "Interface", 230, false);
            AddDescrCol(gridIp, 300);
            return Page(gridIp, null,
                Btn("Exportar CSV", false, (s, e) => ExportGrid(gridIp, "enderecos-ip")));
        }

        // ---------------- Aba SNMP Walk / Relatório

        private Control BuildWalkPage()
        {
            // The combo is editable, so any OID may be typed. RunWalk uses only the text up to the
            // first space or tab, which drops the labels of the preset entries.
            cmbWalkOid = new ComboBox { Width = Theme.S(520), DropDownStyle = ComboBoxStyle.DropDown, Margin = new Padding(Theme.S(4), Theme.S(4), Theme.S(8), 0) };
            cmbWalkOid.Items.AddRange(new object[]
            {
                "1.3.6.1.2.1.1   (Sistema)",
                "1.3.6.1.2.1.2.2.1   (ifTable)",
                "1.3.6.1.2.1.31.1.1.1   (ifXTable)",
                "1.3.6.1.2.1.4.22.1.2   (Tabela ARP - MAC por IP)",
                "1.3.6.1.2.1.4.21.1.7   (Rotas - próximo salto)",
                "1.3.6.1.2.1.17.7.1.2.2.1.2   (Tabela MAC por VLAN)",
                "1.0.8802.1.1.2.1.4.1.1.9   (Vizinhos LLDP - nome)",
                "1.0.8802.1.1.2.1.4.1.1.7   (Vizinhos LLDP - porta remota)",
                "1.3.6.1.2.1.15.3.1.2   (BGP - estado dos peers)",
                "1.3.6.1.2.1.14.10.1.6   (OSPF - estado dos vizinhos)",
                "1.3.6.1.2.1.47.1.1.1.1.7   (Entidades - nome)",
                "1.3.6.1.4.1.2011.5.25.31.1.1.1.1   (Huawei - CPU/Memória/Temperatura)",
                "1.3.6.1.4.1.2011.5.25.31.1.1.3.1   (Huawei - Módulos ópticos)",
                "1.3.6.1.4.1.2011.5.25.42.2.1.3.1.4   (Huawei - VLANs)"
            });
            btnWalk = Btn("Executar walk", false, (s, e) => RunWalk());
            cmbReportScope = new ComboBox { DropDownStyle = ComboBoxStyle.DropDownList, Width = Theme.S(250), FlatStyle = FlatStyle.Flat, Margin = new Padding(Theme.S(20), Theme.S(4), Theme.S(4), 0) };
            cmbReportScope.Items.AddRange(new object[] { "Relatório essencial (rápido)", "Relatório completo (todas as MIBs)" });
            cmbReportScope.SelectedIndex = 0;
            btnReport = Btn("Gerar relatório de OIDs", true, (s, e) => RunReport());

            gridWalk = MakeGrid();
            // The grid is made editable only so the checkbox column can be toggled; the loop below
            // locks every other column.
            gridWalk.ReadOnly = false;
            gridWalk.EditMode = DataGridViewEditMode.EditOnEnter;
            var sel = new DataGridViewCheckBoxColumn { Name = "sel", HeaderText = "Template", Width = Theme.S(76), SortMode = DataGridViewColumnSortMode.Programmatic };
            gridWalk.Columns.Add(sel);
            AddCol(gridWalk, "oid", "OID", 330, false);
            AddCol(gridWalk, "obj", "Objeto", 220, false).DefaultCellStyle.Font = Theme.Bold;
            AddCol(gridWalk, "tipo", "Tipo", 100, false).DefaultCellStyle.ForeColor = Theme.Muted;
            AddCol(gridWalk, "valor", "Valor", 500, false).AutoSizeMode = DataGridViewAutoSizeColumnMode.Fill;
            foreach (DataGridViewColumn c in gridWalk.Columns)
                c.ReadOnly = c.Name != "sel";
            // A checkbox click commits at once, so CellValueChanged fires on the click rather than
            // only when the cell loses focus.
            gridWalk.CurrentCellDirtyStateChanged += (s, e) => { if (gridWalk.IsCurrentCellDirty) gridWalk.CommitEdit(DataGridViewDataErrorContexts.Commit); };
            // Column 0 is the "sel" checkbox column; only its changes recount the marked OIDs.
            gridWalk.CellValueChanged += (s, e) => { if (e.RowIndex >= 0 && e.ColumnIndex == 0) UpdateMarkedCount(); };
            lblWalkMarked = new Label
            {
                AutoSize = true, ForeColor = Theme.Muted,
                Margin = new Padding(Theme.S(12), Theme.S(7), 0, 0),
                Text = "Marque OIDs na coluna \"Template\" para incluir no template Zabbix."
            };
            return Page(gridWalk, null,
                Lbl("OID"), cmbWalkOid, btnWalk, cmbReportScope, btnReport,
                Btn("Exportar CSV", false, (s, e) => ExportGrid(gridWalk, "walk")),
                Btn("Copiar", false, (s, e) => CopyGrid(gridWalk)),
                lblWalkMarked);
        }

        // ---------------- Aba Zabbix

        private static Label Section(string text)
        {
            return new Label
            {
                Text = text, AutoSize = true, Font = Theme.Bold, ForeColor = Theme.Navy800,
                Margin = new Padding(0, Theme.S(14), 0, Theme.S(4))
            };
        }

        /// <summary>
        /// The handler is attached after the initial Checked value is set, so building the page
        /// does not rebuild the preview once per checkbox.
        /// </summary>
        private CheckBox ZChk(string text, bool on)
        {
            var c = new CheckBox
            {
                Text = text, Checked = on, AutoSize = true, MaximumSize = new Size(Theme.S(470), 0),
                ForeColor = Theme.Ink, Margin = new Padding(0, Theme.S(3), 0, Theme.S(3))
            };
            c.CheckedChanged += (s, e) => UpdateZabbixPreview();
            return c;
        }

        /// <summary>
        /// Groups controls on one line that does not wrap, such as a checkbox with its number box
        /// and unit label.
        /// </summary>
        private static FlowLayoutPanel Row(params Control[] controls)
        {
            var f = new FlowLayoutPanel { AutoSize = true, WrapContents = false, Margin = new Padding(0), Padding = new Padding(0) };
            f.Controls.AddRange(controls);
            return f;
        }

        /// <summary>
        /// As with ZChk, the handler comes after the initial text, so only user edits refresh the
        /// preview.
        /// </summary>
        private TextBox ZText(string value, int width)
        {
            var t = new TextBox { Text = value, Width = Theme.S(width), BorderStyle = BorderStyle.FixedSingle, Margin = new Padding(0, Theme.S(2), Theme.S(12), Theme.S(2)) };
            t.TextChanged += (s, e) => UpdateZabbixPreview();
            return t;
        }

        /// <summary>
        /// The range is applied before the value and the handler after both, so the initial value
        /// never raises ValueChanged.
        /// </summary>
        private NumericUpDown ZNum(int min, int max, int value)
        {
            var n = new NumericUpDown
            {
                Minimum = min, Maximum = max, Value = value, Width = Theme.S(60),
                BorderStyle = BorderStyle.FixedSingle,
                Margin = new Padding(Theme.S(4), Theme.S(1), Theme.S(4), 0)
            };
            n.ValueChanged += (s, e) => UpdateZabbixPreview();
            return n;
        }

        private Control BuildZabbixPage()
        {
            var left = new FlowLayoutPanel
            {
                Dock = DockStyle.Left, Width = Theme.S(520), FlowDirection = FlowDirection.TopDown,
                WrapContents = false, AutoScroll = true, BackColor = Color.White,
                Padding = new Padding(Theme.S(18), Theme.S(4), Theme.S(12), Theme.S(12))
            };

            txtZbxName = ZText("ObvoLin SNMP", 440);
            txtZbxGroup = ZText("Templates/Contoso Redes", 440);

            chkZSystem = ZChk("Sistema: nome, uptime e disponibilidade SNMP (+ alertas)", true);
            chkZTraffic = ZChk("Interfaces: tráfego de entrada e saída (bps) com gráfico", true);
            chkZStatus = ZChk("Interfaces: status (+ alerta de link down)", true);
            chkZErrors = ZChk("Interfaces: erros e descartes (+ alerta)", true);
            chkZUtil = ZChk("Interfaces: alerta de utilização acima de", true);
            // The utilisation threshold allows 10..100% (default 90), and the Rx alert threshold
            // allows -40..0 dBm (default -25).
            numZUtil = ZNum(10, 100, 90);
            chkZHealth = ZChk("Saúde: CPU, memória, temperatura e fontes (+ alertas)", false);
            chkZOptics = ZChk("Ópticos: potência Rx/Tx dos SFPs (+ alerta com Rx <", false);
            numZRx = ZNum(-40, 0, -25);
            chkZBgp = ZChk("BGP: estado dos peers (+ alerta)", false);
            chkZWireless = ZChk("Rádio: sinal, SNR/CCQ, taxas e estações (+ alertas)", false);
            chkZPon = ZChk("PON: ONUs online/offline por porta (+ alerta de queda em massa)", false);
            // UpdateMarkedCount rewrites the count in this text whenever the walk grid's
            // checkboxes change.
            chkZCustom = ZChk("OIDs marcadas na aba SNMP Walk (0)", true);

            chkZOnlyDescr = ZChk("Somente interfaces com descrição", false);
            chkZAdminUp = ZChk("Somente interfaces habilitadas (sem shutdown)", true);
            chkZSkipVirtual = ZChk("Ignorar NULL0, InLoopBack0 e Virtual-Template", true);
            txtZbxTraffic = ZText("1m", 50);
            txtZbxStatus = ZText("1m", 50);
            txtZbxOther = ZText("5m", 50);

            var help = new Label
            {
                AutoSize = true, MaximumSize = new Size(Theme.S(470), 0), ForeColor = Theme.Muted,
                Margin = new Padding(0, Theme.S(12), 0, 0),
                Text = "Importe no Zabbix em Coleta de dados > Templates > Importar (no 6.0: Configuração > Templates > Importar). " +
                       "Formato compatível com Zabbix 6.0 e superiores, inclusive 7.x. No host, configure a interface SNMP v2 com a community " +
                       "(ex.: macro {$SNMP_COMMUNITY}). Os contadores são lidos com GET, que no Huawei NE traz o valor atual."
            };
            left.Controls.AddRange(new Control[] {
                Section("Template"), Lbl0("Nome"), txtZbxName, Lbl0("Grupo"), txtZbxGroup,
                Section("O que monitorar"),
                chkZSystem, chkZTraffic, chkZStatus, chkZErrors, Row(chkZUtil, numZUtil, Lbl0("%")),
                chkZHealth, Row(chkZOptics, numZRx, Lbl0("dBm)")), chkZBgp, chkZWireless, chkZPon, chkZCustom,
                Section("Filtro de interfaces"), chkZOnlyDescr, chkZAdminUp, chkZSkipVirtual,
                Section("Intervalo de coleta"),
                Row(Lbl0("Tráfego"), txtZbxTraffic, Lbl0("Status"), txtZbxStatus, Lbl0("Demais"), txtZbxOther),
                Row(Btn("Salvar template (.yaml)", true, (s, e) => SaveZabbixTemplate()),
                    Btn("Copiar YAML", false, (s, e) => { if (txtZbxPreview.Text.Length > 0) { Clipboard.SetText(txtZbxPreview.Text); SetStatus("YAML copiado para a área de transferência."); } })),
                help
            });
            // These two checkboxes sit in rows next to a number box, so the wrap width that ZChk
            // gives them is removed.
            chkZUtil.MaximumSize = Size.Empty;
            chkZOptics.MaximumSize = Size.Empty;

            txtZbxPreview = new TextBox
            {
                Dock = DockStyle.Fill, Multiline = true, ReadOnly = true, ScrollBars = ScrollBars.Both,
                WordWrap = false, BorderStyle = BorderStyle.None, BackColor = Theme.RowAlt,
                ForeColor = Theme.Navy800, Font = new Font("Consolas", 9.5f)
            };
            var prevHead = new Label
            {
                Dock = DockStyle.Top, Height = Theme.S(34), Text = "  Pré-visualização do template (YAML)",
                TextAlign = ContentAlignment.MiddleLeft, BackColor = Theme.Navy800, ForeColor = Color.White, Font = Theme.Bold
            };
            var prevFrame = new Panel { Dock = DockStyle.Fill, Padding = new Padding(Theme.S(1), 0, 0, 0), BackColor = Theme.Line };
            prevFrame.Controls.Add(txtZbxPreview);
            prevFrame.Controls.Add(prevHead);

            // The preview is added before the options column, so the options dock on the left
            // first and the preview fills the rest.
            var outer = new Panel { Dock = DockStyle.Fill };
            outer.Controls.Add(prevFrame);
            outer.Controls.Add(left);
            // The preview is built once with the defaults, before any device is connected.
            UpdateZabbixPreview();
            return Page(outer, null);
        }

        private static Label Lbl0(string text)
        {
            return new Label { Text = text, AutoSize = true, ForeColor = Theme.Muted, Margin = new Padding(0, Theme.S(4), Theme.S(6), Theme.S(2)) };
        }

        /// <summary>
        /// Collects the walk rows whose checkbox is true and that carry a VarBind in their Tag.
        /// Each one gets a readable name from OidCatalog when known, otherwise the raw OID text.
        /// </summary>
        private List<CustomOid> MarkedOids()
        {
            var list = new List<CustomOid>();
            if (gridWalk == null) return list;
            foreach (DataGridViewRow row in gridWalk.Rows)
            {
                var vb = row.Tag as VarBind;
                if (vb == null || !(row.Cells[0].Value is bool) || !(bool)row.Cells[0].Value) continue;
                string inst;
                OidInfo o = OidCatalog.Lookup(vb.Oid, out inst);
                // A catalogued OID with an instance gets a name like "description (ifInOctets.3)";
                // without an instance the suffix is left out.
                string desc = o != null ? o.Description + " (" + o.Name + (string.IsNullOrEmpty(inst) ? "" : "." + inst) + ")" : vb.Oid.ToString();
                list.Add(new CustomOid { Oid = vb.Oid.ToString(), Name = desc, Type = vb.Type });
            }
            return list;
        }

        /// <summary>
        /// Updates the walk tab's hint label, the Zabbix checkbox text and the YAML preview
        /// together, so all three show the same count.
        /// </summary>
        private void UpdateMarkedCount()
        {
            int n = MarkedOids().Count;
            lblWalkMarked.Text = n == 0 ? "Marque OIDs na coluna \"Template\" para incluir no template Zabbix."
                : n + " OID(s) marcada(s) para o template Zabbix.";
            chkZCustom.Text = "OIDs marcadas na aba SNMP Walk (" + n + ")";
            UpdateZabbixPreview();
        }

        /// <summary>
        /// Reads every option control on each call, so the preview and the saved file come from the
        /// same settings. With no device the vendor is Generic and 64-bit counters are assumed.
        /// </summary>
        private ZabbixOptions BuildZabbixOptions()
        {
            var o = new ZabbixOptions
            {
                TemplateName = txtZbxName.Text.Trim(),
                GroupName = txtZbxGroup.Text.Trim().Length > 0 ? txtZbxGroup.Text.Trim() : "Templates/Contoso Redes",
                System = chkZSystem.Checked, IfTraffic = chkZTraffic.Checked, IfStatus = chkZStatus.Checked,
                IfErrors = chkZErrors.Checked, IfUtil = chkZUtil.Checked, UtilMax = (int)numZUtil.Value,
                Vendor = device != null ? device.Vendor : Vendor.Generic,
                Health = chkZHealth.Checked, Optics = chkZOptics.Checked,
                Wireless = chkZWireless.Checked, Pon = chkZPon.Checked,
                AirOs8 = device != null && device.Wireless != null && device.Wireless.AirOs8,
                UcdMemory = device != null && device.HasUcdMemory,
                OpticRxMin = (int)numZRx.Value, Bgp = chkZBgp.Checked,
                IfOnlyWithDescription = chkZOnlyDescr.Checked, IfOnlyAdminUp = chkZAdminUp.Checked,
                IfSkipVirtual = chkZSkipVirtual.Checked,
                TrafficDelay = Delay(txtZbxTraffic.Text, "1m"), StatusDelay = Delay(txtZbxStatus.Text, "1m"),
                OtherDelay = Delay(txtZbxOther.Text, "5m"),
                UseHC = device == null || device.UseHC
            };
            // In automatic mode the unit is guessed from the Rx readings, skipping sentinels and
            // zeros. Readings 350 and 420 mean microwatts; -5.1 together with 300 gives dBm,
            // because any negative reading wins. Index 2 leaves OpticMicroWatt at its default.
            int unit = cmbOptUnit.SelectedIndex;
            if (unit == 1) o.OpticMicroWatt = true;
            else if (unit == 0 && device != null)
            {
                bool dBm = false, uW = false;
                foreach (OpticalInfo op in device.Optics)
                {
                    if (Collector.IsOpticalSentinel(op.Rx) || op.Rx == 0) continue;
                    if (op.Rx < 0) dBm = true; else uW = true;
                }
                o.OpticMicroWatt = uW && !dBm;
            }
            // The description names the source device and its address only when a device is
            // connected.
            if (device != null)
                o.Description = "Gerado pelo ObvoLin (Contoso Redes) a partir de " + device.SysName + " (" + device.Model + ", " +
                    (client != null ? client.Endpoint.Address.ToString() : "") + ") em " + DateTime.Now.ToString("dd/MM/yyyy") + ".";
            // Marked OIDs go into the template only while the custom checkbox is ticked.
            if (chkZCustom.Checked) o.Custom.AddRange(MarkedOids());
            return o;
        }

        /// <summary>
        /// Accepts digits with an optional s, m, h, d or w suffix after trimming. "30s" and "2"
        /// pass; "1.5m" or an empty box falls back to the default.
        /// </summary>
        private static string Delay(string s, string fallback)
        {
            s = s.Trim();
            return Regex.IsMatch(s, @"^[0-9]+[smhdw]?$") ? s : fallback;
        }

        /// <summary>
        /// Returns early until both the preview box and the optics unit combo exist, because
        /// handlers can fire while the pages are still being built. Line breaks become CRLF so the
        /// multiline TextBox shows them.
        /// </summary>
        private void UpdateZabbixPreview()
        {
            if (txtZbxPreview == null || cmbOptUnit == null) return;
            txtZbxPreview.Text = ZabbixTemplate.Build(BuildZabbixOptions()).Replace("\n", "\r\n");
        }

        /// <summary>
        /// The template is built again from the current options rather than taken from the preview,
        /// so it keeps plain "\n" line breaks. It is written as UTF-8 without a byte order mark.
        /// </summary>
        private void SaveZabbixTemplate()
        {
            ZabbixOptions o = BuildZabbixOptions();
            string yaml = ZabbixTemplate.Build(o);
            using (var d = new SaveFileDialog
            {
                Filter = "Template Zabbix (*.yaml)|*.yaml",
                FileName = ZabbixTemplate.TechnicalName(o.TemplateName) + ".yaml"
            })
            {
                if (d.ShowDialog(this) != DialogResult.OK) return;
                File.WriteAllText(d.FileName, yaml, new UTF8Encoding(false));
                SetStatus("Template Zabbix salvo: " + d.FileName);
            }
        }

        private void ConfigureZabbixDefaults(DeviceInfo dev)
        {
            // Strips one vendor prefix from the model. The template name uses the model only when
            // it has 1 to 30 characters and falls back to "SNMP" otherwise.
            string model = dev.Model.Replace("HUAWEI ", "").Trim();
            // A Generic device uses its vendor name, unless that name begins with "Enterprise", in
            // which case no vendor text is used.
            string vendor = dev.Vendor == Vendor.Generic ? (dev.VendorName.StartsWith("Enterprise") ? "" : dev.VendorName) : dev.Vendor.ToString();
            // The double space left by an empty vendor is collapsed: "<app> -  SNMP" becomes
            // "<app> - SNMP".
            txtZbxName.Text = ("ObvoLin - " + vendor + " " + (model.Length > 0 && model.Length <= 30 ? model : "SNMP")).Replace("  ", " ");
            chkZHealth.Checked = dev.Health.Count > 0;
            bool any = false;
            // Optics are ticked when any module has a reading, but the box is enabled only for
            // three vendor profiles, and a disabled box is always unticked.
            foreach (OpticalInfo o in dev.Optics) if (o.HasReading) any = true;
            chkZOptics.Checked = any;
            // Radio and PON are ticked and enabled only when the device has that data, so a user
            // cannot add items the device cannot answer.
            chkZOptics.Enabled = dev.Vendor == Vendor.Huawei || dev.Vendor == Vendor.MikroTik || dev.Vendor == Vendor.Datacom;
            if (!chkZOptics.Enabled) chkZOptics.Checked = false;
            chkZWireless.Checked = dev.Wireless != null;
            chkZWireless.Enabled = dev.Wireless != null;
            chkZPon.Checked = dev.Pon.Count > 0;
            chkZPon.Enabled = dev.Pon.Count > 0;
            int est = 0;
            // Each BGP peer entry is an array whose element 1 is the state; the checkbox text
            // reports how many peers are in the "established" state.
            foreach (string[] p in dev.BgpPeers) if (p[1] == "established") est++;
            chkZBgp.Checked = dev.BgpPeers.Count > 0;
            chkZBgp.Text = "BGP: estado dos peers (+ alerta)  -  " +
                (dev.BgpPeers.Count > 0 ? dev.BgpPeers.Count + " peer(s), " + est + " established" : "nenhum peer");
            UpdateZabbixPreview();
        }

        // ---------------------------------------------------------------- helpers de UI

        private void SetStatus(string s) { lblStatus.Text = s; }

        /// <summary>
        /// With no device or client the header is cleared. Otherwise it shows name, address and
        /// version, with the online flag given by the caller: true after a good poll, false after a
        /// failed one.
        /// </summary>
        private void SetHeader(bool online)
        {
            if (device == null || client == null)
            {
                header.DeviceText = "";
                header.HasDevice = false;
            }
            else
            {
                string name = device.SysName.Length > 0 ? device.SysName : client.Endpoint.Address.ToString();
                header.DeviceText = name + "   ·   " + client.Endpoint.Address + "   ·   " + (client.Version == 0 ? "v1" : "v2c");
                header.HasDevice = true;
                header.Online = online;
            }
            header.Invalidate();
        }

        // ---------------------------------------------------------------- SNMP

        private void Connect()
        {
            // The host and community are checked on the UI thread before any background work
            // starts.
            string host = txtHost.Text.Trim();
            string community = txtCommunity.Text;
            if (host.Length == 0) { MessageBox.Show(this, "Informe o IP ou hostname do equipamento.", AppTitle); txtHost.Focus(); return; }
            if (community.Length == 0) { MessageBox.Show(this, "Informe a community SNMP.", AppTitle); txtCommunity.Focus(); return; }
            int port = (int)numPort.Value;
            // Same single-colon host:port split as CurrentConnectionFields. The parsed port is
            // used as given, and only the value shown in numPort is clamped to 1..65535.
            int colon = host.IndexOf(':');
            if (colon > 0 && colon == host.LastIndexOf(':') && int.TryParse(host.Substring(colon + 1), out int parsed))
            {
                port = parsed;
                host = host.Substring(0, colon);
                numPort.Value = Math.Max(1, Math.Min(65535, port));
            }
            // Combo index 1 (v1) becomes SNMP version number 0 and index 0 (v2c) becomes 1.
            int version = cmbVersion.SelectedIndex == 1 ? 0 : 1;

            // The timer is stopped while the new device loads, and the session number is raised.
            // Any poll or earlier connect still running then finds that its captured session no
            // longer matches.
            pollTimer.Stop();
            int mySession = ++session;
            btnConnect.Enabled = false;
            btnMonitor.Enabled = false;
            UseWaitCursor = true;
            SetStatus("Conectando em " + host + " e lendo informações...");

            // The client is created and the device loaded on a pool thread, so the UI stays
            // responsive during a slow load or timeout.
            ThreadPool.QueueUserWorkItem(delegate
            {
                SnmpClient c = null;
                try
                {
                    c = new SnmpClient(host, port, community, version);
                    DeviceInfo dev = Collector.LoadDevice(c);
                    BeginInvoke(new MethodInvoker(delegate
                    {
                        UseWaitCursor = false;
                        btnConnect.Enabled = true;
                        // A newer Connect has started since this one, so its client is disposed
                        // and its result discarded. The buttons are still re-enabled.
                        if (mySession != session) { c.Dispose(); return; }
                        // The previous client is disposed only now, after the new device loaded,
                        // so a failed attempt leaves the old connection untouched.
                        if (client != null) client.Dispose();
                        client = c;
                        ShowDevice(dev);
                    }));
                }
                catch (Exception ex)
                {
                    // On failure the half-built client is disposed on the worker thread, before
                    // the UI is told.
                    if (c != null) c.Dispose();
                    MethodInvoker failed = delegate
                    {
                        UseWaitCursor = false;
                        btnConnect.Enabled = true;
                        if (mySession != session) return;
                        // The device still shown keeps its monitor; the button text tells whether
                        // it was running or paused before the attempt.
                        btnMonitor.Enabled = client != null;
                        if (client != null && btnMonitor.Text == "Pausar") pollTimer.Start();
                        SetStatus("Falha ao conectar: " + ex.Message);
                        MessageBox.Show(this, ex.Message, "Falha ao conectar", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                    };
                    // BeginInvoke throws if the form was closed while the device loaded; that
                    // error is ignored, as in Poll.
                    try { BeginInvoke(failed); }
                    catch { }
                }
            });
        }

        /// <summary>
        /// Replaces the current device and refills every tab from it, then starts the poll timer.
        /// Interfaces, optics, radio, PON and IP views are rebuilt here, so a new connection never
        /// mixes with the old device's rows.
        /// </summary>
        private void ShowDevice(DeviceInfo dev)
        {
            device = dev;
            pollCount = 0;
            ifaces.Clear();
            // The map is rebuilt from the new device's interface list, so indexes of the old
            // device do not survive a reconnect.
            foreach (IfInfo i in dev.Interfaces)
                ifaces[i.Index] = i;
            // The counters read during LoadDevice become the first sample. Rates need a second
            // sample, so they appear only after the next poll.
            Collector.ApplySample(ifaces, dev.FirstSample, dev.FirstSampleTime, dev.UseHC);

            string name = dev.SysName.Length > 0 ? dev.SysName : client.Endpoint.Address.ToString();
            Text = name + " - " + AppTitle;
            SetHeader(true);

            // Sistema
            gridSystem.Rows.Clear();
            AddSys("Nome (sysName)", dev.SysName);
            AddSys("Modelo", dev.Model);
            AddSys("Versão", dev.Version);
            AddSys("Descrição (sysDescr)", dev.SysDescr.Replace("\r", " ").Replace("\n", " "));
            AddSys("Uptime", Fmt.Uptime(dev.UpTimeTicks));
            AddSys("Localização", dev.SysLocation);
            AddSys("Contato", dev.SysContact);
            AddSys("Fabricante", (dev.VendorName.Length > 0 ? dev.VendorName : "Não identificado") +
                (dev.Vendor == Vendor.Generic ? "   ·   coleta pelas MIBs padrão (HOST-RESOURCES, ENTITY-SENSOR)" : "   ·   perfil " + dev.Vendor));
            AddSys("sysObjectID", dev.SysObjectId);
            AddSys("Endereço SNMP", client.Endpoint + "  (" + (client.Version == 0 ? "v1" : "v2c") + ")");
            AddSys("Contadores", dev.UseHC ? "64 bits (ifHCInOctets/ifHCOutOctets)" : "32 bits (ifInOctets/ifOutOctets)");
            // Health, storage and sensor rows come after the fixed identity rows, and a failed
            // sensor is shown in bold red.
            FillHealthRows(dev);
            foreach (string[] bp in dev.BgpPeers)
                AddSys("Peer BGP " + bp[0], bp[1] + (bp[2].Length > 0 ? "   ·   AS " + bp[2] : ""));

            // The cards are filled before the Zabbix defaults are set. Both read only the device,
            // so the order between them is free, but both need device already assigned.
            UpdateCards();
            ConfigureZabbixDefaults(dev);

            // Interfaces
            gridIf.Rows.Clear();
            bool hasDescr = false;
            foreach (IfInfo i in dev.Interfaces)
                if (i.Description.Length > 0) { hasDescr = true; break; }
            // When no interface has a description, the descr column is hidden in both the
            // interface and IP grids and its width goes to the name column.
            ShowDescriptionColumn(gridIf, "name", hasDescr);
            ShowDescriptionColumn(gridIp, "if", hasDescr);

            // Each IfInfo keeps its own row, so UpdateRow can later write new counters straight
            // into that row without searching the grid.
            foreach (IfInfo i in dev.Interfaces)
            {
                int row = gridIf.Rows.Add();
                DataGridViewRow r = gridIf.Rows[row];
                r.Tag = i;
                i.Row = r;
                UpdateRow(i);
            }
            ApplyFilter();

            cmbChartIf.Items.Clear();
            // The chart opens on the up interface (Oper 1) with the most octets in and out. If
            // none is up, the first interface is used.
            IfInfo best = null;
            foreach (IfInfo i in dev.Interfaces)
            {
                cmbChartIf.Items.Add(i);
                if (i.Oper == 1 && (best == null || i.InOctets + i.OutOctets > best.InOctets + best.OutOctets))
                    best = i;
            }
            if (best != null) cmbChartIf.SelectedItem = best;
            else if (cmbChartIf.Items.Count > 0) cmbChartIf.SelectedIndex = 0;

            FillOptics();
            FillRadio();
            FillPon();

            // IPs
            gridIp.Rows.Clear();
            // Each IP entry is four strings in column order: address, mask, interface and
            // description.
            foreach (string[] ip in dev.IpAddresses)
                gridIp.Rows.Add(ip[0], ip[1], ip[2], ip[3]);

            SetStatus("Conectado a " + name + " - " + dev.Interfaces.Count + " interfaces. A taxa aparece após a próxima coleta.");
            lblLastPoll.Text = "Última coleta: " + DateTime.Now.ToString("HH:mm:ss");
            // The interval is read again here because the timer may have been stopped with another
            // value; the first tick comes one full interval after connecting.
            pollTimer.Interval = (int)numInterval.Value * 1000;
            pollTimer.Start();
            btnMonitor.Enabled = true;
            btnMonitor.Text = "Pausar";
        }

        private void AddSys(string k, string v) { AddSys(k, v, false); }

        /// <summary>
        /// Shows or hides the "descr" column and gives its width to, or takes it back from, the
        /// named column, so the grid keeps its overall width. For example, hiding a 260-pixel descr
        /// column next to a 200-pixel name column makes the name column 460. The early return keeps
        /// repeated calls from changing the width twice.
        /// </summary>
        private static void ShowDescriptionColumn(DataGridView g, string nameColumn, bool visible)
        {
            DataGridViewColumn descr = g.Columns["descr"];
            DataGridViewColumn name = g.Columns[nameColumn];
            if (descr.Visible == visible) return;
            descr.Visible = visible;
            name.Width += visible ? -descr.Width : descr.Width;
        }

        /// <summary>
        /// Null values become empty strings. Alert rows are painted in bold Down for the whole row.
        /// </summary>
        private void AddSys(string k, string v, bool alert)
        {
            int i = gridSystem.Rows.Add(k, v ?? "");
            if (alert)
            {
                gridSystem.Rows[i].DefaultCellStyle.ForeColor = Theme.Down;
                gridSystem.Rows[i].DefaultCellStyle.Font = Theme.Bold;
            }
        }

        /// <summary>
        /// Adds one grid row per health entry, storage entry and sensor. In a health entry, a
        /// negative CPU or memory value means no reading and is left out, and so is a temperature
        /// of zero or less.
        /// </summary>
        private void FillHealthRows(DeviceInfo dev)
        {
            foreach (HealthInfo h in dev.Health)
            {
                List<string> parts = new List<string>();
                // For more than one core, the text shows the average and the highest core, for
                // example "CPU 30% (média de 4 núcleos, maior 85%)".
                if (h.Cpu >= 0) parts.Add("CPU " + h.Cpu + "%" + (h.CpuCores > 1 ? " (média de " + h.CpuCores + " núcleos, maior " + h.CpuMax + "%)" : ""));
                if (h.Memory >= 0) parts.Add("Memória " + h.Memory + "%");
                if (h.Temperature > 0) parts.Add("Temperatura " + h.Temperature + " °C");
                AddSys(h.Name, string.Join("   ·   ", parts.ToArray()));
            }
            // Storage entries are labelled as memory or disk by IsRam and show percent used with
            // used and total sizes.
            foreach (StorageInfo s in dev.Storage)
                AddSys((s.IsRam ? "Memória: " : "Disco: ") + s.Name, s.Percent.ToString("0.0") + "% usado   ·   " + Fmt.Bytes(s.UsedBytes) + " de " + Fmt.Bytes(s.SizeBytes));
            foreach (SensorInfo s in dev.Sensors)
                AddSys("Sensor: " + s.Name, s.Text, s.IsFailure);
        }

        /// <summary>
        /// Recomputes the system cards from the current device; it is called on connect and after
        /// every poll.
        /// </summary>
        private void UpdateCards()
        {
            if (device == null) return;
            DeviceInfo d = device;
            cardModel.Set(d.SysName.Length > 0 ? d.SysName : "-", d.Model, Theme.Cyan400);

            // Uptime ticks are hundredths of a second. For example, 9,000,000 ticks is 90,000 s,
            // which shows as "1d 1h 00m".
            ulong secs = d.UpTimeTicks / 100;
            string verLabel = d.Vendor == Vendor.Huawei ? "VRP " : d.Vendor == Vendor.MikroTik ? "RouterOS " : d.Vendor == Vendor.Ubiquiti ? "airOS " : "";
            cardUptime.Set(string.Format("{0}d {1}h {2:00}m", secs / 86400, secs / 3600 % 24, secs / 60 % 60),
                d.Version.Length > 0 ? verLabel + d.Version : "", Theme.Cyan400);

            long cpu = -1, mem = -1, temp = -1, cpuMax = -1;
            int cores = 0;
            // Each card takes the highest value across all health entries, and -1 stays when
            // nothing was read. A device with two boards at 20% and 60% CPU shows 60%.
            foreach (HealthInfo h in d.Health)
            {
                if (h.Cpu > cpu) cpu = h.Cpu;
                if (h.Memory > mem) mem = h.Memory;
                if (h.Temperature > temp) temp = h.Temperature;
                if (h.CpuMax > cpuMax) cpuMax = h.CpuMax;
                if (h.CpuCores > cores) cores = h.CpuCores;
            }
            int fails = 0;
            foreach (SensorInfo s in d.Sensors)
                if (s.IsFailure) fails++;

            // With no CPU percentage but a "load" sensor, the CPU card shows the load average
            // instead, turning Warn at 2.00 or more.
            SensorInfo load = d.Sensors.Find(s => s.Kind == "load");
            if (cpu < 0 && load != null)
                cardCpu.Set(load.Value.ToString("0.00"), "carga média (1 min)", load.Value >= 2 ? Theme.Warn : Theme.Up);
            else
                cardCpu.Set(cpu >= 0 ? cpu + "%" : "-", cores > 1 ? cores + " núcleos, maior " + cpuMax + "%" : "",
                    Level(Math.Max(cpu, cpuMax), 70, 90));
            cardMem.Set(mem >= 0 ? mem + "%" : "-", "", Level(mem, 75, 90));
            cardTemp.Set(temp > 0 ? temp + " °C" : "-", fails > 0 ? fails + " fonte(s) com falha" : "",
                fails > 0 ? Theme.Down : Level(temp, 55, 70));

            // Interfaces that are administratively down (Admin 2) are left out of both numbers, so
            // "12 / 20" counts only enabled ports.
            int up = 0, total = 0;
            foreach (IfInfo i in d.Interfaces)
                if (i.Admin != 2) { total++; if (i.Oper == 1) up++; }
            cardIfs.Set(up + " / " + total, "ativas (sem shutdown)", Theme.Cyan400);
        }

        /// <summary>
        /// A negative value means no data and gets the neutral Line colour. Otherwise the value is
        /// compared with crit first, then warn.
        /// </summary>
        private static Color Level(long v, long warn, long crit)
        {
            if (v < 0) return Theme.Line;
            if (v >= crit) return Theme.Down;
            if (v >= warn) return Theme.Warn;
            return Theme.Up;
        }

        /// <summary>
        /// Does nothing without a client. Resuming polls at once instead of waiting a full
        /// interval.
        /// </summary>
        private void ToggleMonitor()
        {
            if (client == null) return;
            if (pollTimer.Enabled)
            {
                pollTimer.Stop();
                btnMonitor.Text = "Retomar";
                SetStatus("Monitor pausado.");
            }
            else
            {
                pollTimer.Start();
                btnMonitor.Text = "Pausar";
                SetStatus("Monitor retomado.");
                Poll();
            }
        }

        /// <summary>
        /// Starts one background poll of interface counters and, on some polls, wireless, health
        /// and PON data, then applies the results on the UI thread. It returns at once while a poll
        /// is running or no device is connected.
        /// </summary>
        private void Poll()
        {
            if (polling || client == null || device == null) return;
            polling = true;
            SnmpClient cl = client;
            DeviceInfo dv = device;
            bool hc = dv.UseHC;
            int mySession = session;
            // The keys are copied on the UI thread, so the worker never enumerates the dictionary
            // that the UI thread changes.
            var indexes = new List<int>(ifaces.Keys);
            // pollCount is incremented before the test, so the first health reread comes on poll
            // 6, then on polls 12, 18 and so on.
            bool withHealth = (++pollCount) % HealthEveryPolls == 0;

            ThreadPool.QueueUserWorkItem(delegate
            {
                try
                {
                    // Standard and extra counters are read into one sample list; the time stamp is
                    // taken after both reads finish.
                    List<CounterSample> samples = Collector.PollCounters(cl, hc, indexes);
                    samples.AddRange(Collector.PollExtraCounters(cl, dv));
                    DateTime t = DateTime.UtcNow;

                    HealthSnapshot health = null;
                    WirelessInfo wireless = null;
                    List<PonPort> pon = null;
                    List<OnuInfo> onus = null;
                    ulong uptime = 0;
                    // Wireless data is reread when pollCount is even. A failure keeps the previous
                    // wireless data instead of failing the whole poll.
                    if (dv.Wireless != null && pollCount % 2 == 0)
                    {
                        try { wireless = Collector.LoadWireless(cl, dv); }
                        catch { wireless = null; }
                    }
                    // An exception in this block drops the health snapshot but does not fail the
                    // poll, so the counters are still applied.
                    if (withHealth)
                    {
                        try
                        {
                            health = Collector.LoadHealth(cl, dv);
                            if (dv.Pon.Count > 0) pon = Collector.LoadPon(cl, dv, out onus);
                            List<VarBind> u = cl.Get(Mib.SysUpTime);
                            if (u.Count > 0 && !u[0].IsException) uptime = u[0].ToULong();
                        }
                        catch { health = null; }
                    }

                    BeginInvoke(new MethodInvoker(delegate
                    {
                        // Results from a previous session are dropped. Otherwise the rates are
                        // computed from the new sample and every interface row is refreshed.
                        if (mySession != session) return;
                        Collector.ApplySample(ifaces, samples, t, hc);
                        foreach (IfInfo i in ifaces.Values)
                            UpdateRow(i);
                        // The "only up" filter is rerun because interface status may have changed;
                        // the other filters depend on nothing a poll changes.
                        if (chkOnlyUp.Checked) ApplyFilter();
                        if (health != null)
                        {
                            dv.Health = health.Health;
                            dv.Sensors = health.Sensors;
                            dv.Storage = health.Storage;
                        }
                        // Uptime is replaced only when this poll read a non-zero value, which
                        // happens only on health polls.
                        if (uptime > 0) dv.UpTimeTicks = uptime;
                        if (wireless != null)
                        {
                            dv.Wireless = wireless;
                            FillRadio();
                        }
                        if (pon != null)
                        {
                            dv.Pon = pon;
                            dv.Onus = onus;
                        }
                        // PON rows are rebuilt on every poll while the device has ports, so the
                        // traffic column follows the new rates.
                        if (dv.Pon.Count > 0) FillPon();
                        UpdateCards();
                        chart.Invalidate();
                        UpdateChartInfo();
                        SetHeader(true);
                        lblLastPoll.Text = "Última coleta: " + DateTime.Now.ToString("HH:mm:ss");
                        // The status text is replaced only when it still shows the connect message
                        // or a poll failure. Other messages, such as a finished export, stay
                        // visible.
                        if (lblStatus.Text.StartsWith("Falha na coleta") || lblStatus.Text.StartsWith("Conectado a"))
                            SetStatus("Monitorando " + (dv.SysName.Length > 0 ? dv.SysName : cl.Endpoint.Address.ToString())
                                + " a cada " + numInterval.Value + " s.");
                    }));
                }
                catch (Exception ex)
                {
                    // A failed poll marks the header offline and shows the time and error, but
                    // leaves the timer running so the next tick tries again.
                    MethodInvoker failed = delegate
                    {
                        if (mySession != session) return;
                        SetHeader(false);
                        SetStatus("Falha na coleta (" + DateTime.Now.ToString("HH:mm:ss") + "): " + ex.Message);
                    };
                    try { BeginInvoke(failed); }
                    catch { }
                }
                finally
                {
                    // Cleared in finally, so a poll that threw still lets the next tick start a
                    // new one.
                    polling = false;
                }
            });
        }

        /// <summary>
        /// Writes an interface's values into its grid row as raw typed values for CellFormatting
        /// and SortRows. The values follow the 17 columns in BuildInterfacesPage, so adding or
        /// moving a column means changing this array to match.
        /// </summary>
        private void UpdateRow(IfInfo f)
        {
            var r = f.Row as DataGridViewRow;
            if (r == null) return;
            // Utilisation is the rate over the link speed. For example, 50,000,000 bps in on a
            // 100,000,000 bps link gives 50.0. It is -1 when the speed is unknown or there is no
            // rate yet, and shows "-".
            double inP = f.SpeedBps > 0 && f.HasRate ? f.InBps * 100.0 / f.SpeedBps : -1;
            double outP = f.SpeedBps > 0 && f.HasRate ? f.OutBps * 100.0 / f.SpeedBps : -1;
            object[] v = {
                f.Index, f.Name, f.Description, f.Oper,
                f.SpeedBps,
                f.HasRate ? f.InBps : -1, f.HasRate ? f.OutBps : -1,
                inP, outP,
                (double)f.InOctets, (double)f.OutOctets,
                (double)f.InErrors, (double)f.OutErrors, (double)f.InDiscards, (double)f.OutDiscards,
                f.Admin, f.Mac
            };
            // Only changed cells are written, so an unchanged cell is not formatted and painted
            // again on every poll.
            for (int i = 0; i < v.Length; i++)
                if (!Equals(r.Cells[i].Value, v[i]))
                    r.Cells[i].Value = v[i];
        }

        private void GridIfCellFormatting(object sender, DataGridViewCellFormattingEventArgs e)
        {
            // Null values and header cells are left to the grid's default formatting.
            if (e.Value == null || e.RowIndex < 0) return;
            string col = gridIf.Columns[e.ColumnIndex].Name;
            switch (col)
            {
                case "idx":
                    // Pseudo-indexes of ports outside ifTable are shown as "MIB" rather than as a
                    // number.
                    if ((int)e.Value >= Collector.PseudoIndexBase) { e.Value = "MIB"; e.CellStyle.ForeColor = Theme.Muted; e.FormattingApplied = true; }
                    break;
                // Oper gets a bullet and colour: 1 is Up, 2 and 7 are Down, and anything else is
                // Muted. Admin is Down only for 2.
                case "oper":
                case "admin":
                {
                    int v = (int)e.Value;
                    e.Value = (col == "oper" ? "●  " : "") + Fmt.Status(v);
                    if (col == "oper")
                    {
                        e.CellStyle.ForeColor = v == 1 ? Theme.Up : v == 2 || v == 7 ? Theme.Down : Theme.Muted;
                        e.CellStyle.Font = Theme.Bold;
                    }
                    else e.CellStyle.ForeColor = v == 2 ? Theme.Down : Theme.Muted;
                    e.FormattingApplied = true;
                    break;
                }
                // Speed is a double in bits per second and is formatted with Fmt.Speed.
                case "speed":
                    e.Value = Fmt.Speed((double)e.Value);
                    e.FormattingApplied = true;
                    break;
                // A negative rate means no rate yet and shows "..."; a zero rate is drawn Muted.
                case "inbps":
                case "outbps":
                {
                    double v = (double)e.Value;
                    e.Value = v < 0 ? "..." : Fmt.Bps(v);
                    e.CellStyle.ForeColor = v > 0 ? (col == "inbps" ? Theme.Blue600 : Theme.Navy800) : Theme.Muted;
                    e.CellStyle.Font = Theme.Bold;
                    e.FormattingApplied = true;
                    break;
                }
                // Utilisation of 75% or more is Warn and 90% or more is Down.
                case "inpct":
                case "outpct":
                {
                    double v = (double)e.Value;
                    e.Value = v < 0 ? "-" : v.ToString("0.0") + "%";
                    e.CellStyle.ForeColor = v >= 90 ? Theme.Down : v >= 75 ? Theme.Warn : Theme.Ink;
                    e.FormattingApplied = true;
                    break;
                }
                // Octet totals are stored as doubles and shown as byte sizes through Fmt.Bytes.
                case "intot":
                case "outtot":
                    e.Value = Fmt.Bytes((double)e.Value);
                    e.CellStyle.ForeColor = Theme.Muted;
                    e.FormattingApplied = true;
                    break;
                // Error and discard counts are shown with thousands separators, and any non-zero
                // count is Warn.
                case "inerr":
                case "outerr":
                case "indisc":
                case "outdisc":
                    double n = (double)e.Value;
                    e.Value = n.ToString("#,0");
                    if (n > 0) e.CellStyle.ForeColor = Theme.Warn;
                    e.FormattingApplied = true;
                    break;
            }
        }

        /// <summary>
        /// Shows or hides existing interface rows by status, description and search text. A query
        /// matches a case-insensitive substring of name or description, or the exact ifIndex, so
        /// "12" also finds ifIndex 12.
        /// </summary>
        private void ApplyFilter()
        {
            string q = txtFilter.Text.Trim();
            // The current cell is cleared first, because the grid throws when the row holding the
            // current cell is made invisible.
            gridIf.CurrentCell = null;
            foreach (DataGridViewRow row in gridIf.Rows)
            {
                var f = row.Tag as IfInfo;
                if (f == null) continue;
                bool show = (!chkOnlyUp.Checked || f.Oper == 1)
                    && (!chkOnlyDescr.Checked || f.Description.Length > 0)
                    && (q.Length == 0 || Contains(f.Name, q) || Contains(f.Description, q)
                        || f.Index.ToString() == q);
                if (row.Visible != show) row.Visible = show;
            }
        }

        /// <summary>
        /// A null field never matches, so callers need not check the fields of a device or
        /// interface for null.
        /// </summary>
        private static bool Contains(string s, string q)
        {
            return s != null && s.IndexOf(q, StringComparison.OrdinalIgnoreCase) >= 0;
        }

        /// <summary>
        /// Computes average and peak in and out over the chart history and shows them with speed
        /// and status under the chart.
        /// </summary>
        private void UpdateChartInfo()
        {
            IfInfo f = chart.Iface;
            if (f == null) { lblChartInfo.Text = ""; return; }
            // The history is empty until the second counter sample has produced a rate.
            if (f.HistIn.Count == 0) { lblChartInfo.Text = "Aguardando a segunda coleta para calcular a taxa..."; return; }
            double max = 0, maxOut = 0, sumIn = 0, sumOut = 0;
            for (int i = 0; i < f.HistIn.Count; i++)
            {
                max = Math.Max(max, f.HistIn[i]);
                maxOut = Math.Max(maxOut, f.HistOut[i]);
                sumIn += f.HistIn[i];
                sumOut += f.HistOut[i];
            }
            // The averages divide by the number of points; HistOut is read at the same indexes as
            // HistIn.
            int n = f.HistIn.Count;
            lblChartInfo.Text = string.Format(
                "Média   Ent {0}  /  Saí {1}          Pico   Ent {2}  /  Saí {3}          Velocidade {4}bps          Status {5}",
                Fmt.Bps(sumIn / n), Fmt.Bps(sumOut / n), Fmt.Bps(max), Fmt.Bps(maxOut), Fmt.Speed(f.SpeedBps), Fmt.Status(f.Oper));
        }

        /// <summary>
        /// Rebuilds the optics grid from device.Optics, with a single explanatory row when nothing
        /// is shown.
        /// </summary>
        private void FillOptics()
        {
            gridOpt.Rows.Clear();
            if (device == null) return;
            // The unit combo is enabled only for the one vendor profile compared here, and the
            // description column is shown only when some module has a description.
            cmbOptUnit.Enabled = device.Vendor == Vendor.Huawei;
            bool hasDescr = false;
            foreach (OpticalInfo o in device.Optics)
                if (o.Description.Length > 0) { hasDescr = true; break; }
            ShowDescriptionColumn(gridOpt, "ent", hasDescr);
            int shown = 0;
            foreach (OpticalInfo o in device.Optics)
            {
                bool ok = o.HasReading;
                // Modules without a reading are skipped unless chkOptAll is ticked.
                if (!ok && !chkOptAll.Checked) continue;
                // A module that reports its own unit (0 or more) uses it; the others use the
                // combo's index. The raw Rx and Tx go in the last two columns for comparison.
                int unit = o.PowerUnit >= 0 ? o.PowerUnit : cmbOptUnit.SelectedIndex;
                gridOpt.Rows.Add(o.Name, o.Description, Collector.OpticalPower(o.Rx, unit), Collector.OpticalPower(o.Tx, unit),
                    o.TemperatureText, o.BiasText, o.WaveLengthText, o.VoltageText, o.Module, o.Rx, o.Tx);
                shown++;
            }
            // The message depends on whether modules exist without readings, or none were
            // returned, with a separate hint for Generic devices.
            if (shown == 0)
            {
                string msg = device.Optics.Count > 0
                    ? "Nenhum módulo com leitura. Marque \"Mostrar entidades sem leitura\" para ver todos."
                    : (device.Vendor == Vendor.Generic
                        ? "Leitura de ópticos disponível para Huawei e MikroTik. Para outros fabricantes, use a aba SNMP Walk."
                        : "Nenhum módulo óptico retornado pelo equipamento.");
                gridOpt.Rows.Add(msg, "", "", "", "", "", "", "", "", "", "");
            }
        }

        /// <summary>
        /// Rereads the optical modules in the background without touching the poll timer. It does
        /// nothing without a connected device.
        /// </summary>
        private void RefreshOptics()
        {
            if (client == null || device == null) return;
            SnmpClient c = client;
            DeviceInfo dev = device;
            SetStatus("Lendo módulos ópticos...");
            ThreadPool.QueueUserWorkItem(delegate
            {
                try
                {
                    List<OpticalInfo> opt = Collector.LoadOptics(c, dev);
                    BeginInvoke(new MethodInvoker(delegate
                    {
                        // The result is dropped when another device has been shown since the read
                        // began. The check compares DeviceInfo objects by reference, not by
                        // session.
                        if (!ReferenceEquals(dev, device)) return;
                        dev.Optics = opt;
                        // Optics are linked to interfaces again so that other views matching them
                        // by index use the new readings.
                        dev.LinkOpticsToInterfaces();
                        FillOptics();
                        SetStatus("Módulos ópticos atualizados às " + DateTime.Now.ToString("HH:mm:ss") + ".");
                    }));
                }
                catch (Exception ex)
                {
                    try { BeginInvoke(new MethodInvoker(delegate { SetStatus("Falha ao ler ópticos: " + ex.Message); })); }
                    catch { }
                }
            });
        }

        // ---------------- SNMP Walk

        private void RunWalk()
        {
            // The walk needs a connected client, but not necessarily a loaded device.
            if (client == null) { MessageBox.Show(this, "Conecte-se a um equipamento primeiro.", AppTitle); return; }
            string raw = cmbWalkOid.Text.Trim();
            // Only the text before the first space or tab is parsed, so "1.3.6.1.2.1.1
            // (Sistema)" walks 1.3.6.1.2.1.1.
            int sp = raw.IndexOfAny(new[] { ' ', '\t' });
            if (sp > 0) raw = raw.Substring(0, sp);
            Oid root;
            if (!Oid.TryParse(raw, out root)) { MessageBox.Show(this, "OID inválido: " + raw, AppTitle); return; }

            SnmpClient c = client;
            btnWalk.Enabled = false;
            gridWalk.Rows.Clear();
            SetStatus("Executando walk em " + root + "...");

            ThreadPool.QueueUserWorkItem(delegate
            {
                List<VarBind> res;
                try
                {
                    bool truncated;
                    // The walk runs on a pool thread with the WalkLimit row cap; truncated reports
                    // whether the cap was reached.
                    res = ReportBuilder.Walk(c, root, WalkLimit, out truncated);
                    // An empty walk often means the OID is a single scalar instance, so a plain
                    // GET of that OID is tried. Its value replaces the empty result only when it
                    // is not an exception.
                    if (res.Count == 0)
                    {
                        List<VarBind> one = c.Get(root);
                        if (one.Count > 0 && !one[0].IsException) res = one;
                    }
                    BeginInvoke(new MethodInvoker(delegate
                    {
                        btnWalk.Enabled = true;
                        FillWalkGrid(res);
                        SetStatus("Walk em " + root + ": " + res.Count + " resultado(s)" + (truncated ? " - interrompido no limite de " + WalkLimit.ToString("#,0") + " OIDs." : "."));
                    }));
                }
                catch (Exception ex)
                {
                    try { BeginInvoke(new MethodInvoker(delegate { btnWalk.Enabled = true; SetStatus("Falha no walk: " + ex.Message); })); }
                    catch { }
                }
            });
        }

        /// <summary>
        /// Replaces the walk grid with one row per VarBind, all unmarked. Each row keeps its
        /// VarBind in Tag, which MarkedOids later reads.
        /// </summary>
        private void FillWalkGrid(List<VarBind> res)
        {
            gridWalk.Rows.Clear();
            var rows = new List<DataGridViewRow>(res.Count);
            foreach (VarBind r in res)
            {
                string inst;
                OidInfo o = OidCatalog.Lookup(r.Oid, out inst);
                // Catalogued OIDs show their object name with the instance suffix; unknown ones
                // leave the column empty.
                string obj = o != null ? o.Name + (string.IsNullOrEmpty(inst) ? "" : "." + inst) : "";
                string val = r.ToDisplay();
                // Values longer than 300 characters are cut to 300 plus "..."; the full value
                // stays in the VarBind.
                if (val.Length > 300) val = val.Substring(0, 300) + "...";
                DataGridViewRow row = new DataGridViewRow();
                row.CreateCells(gridWalk, false, r.Oid.ToString(), obj, SnmpType.Name(r.Type), val);
                row.Tag = r;
                rows.Add(row);
            }
            gridWalk.Rows.AddRange(rows.ToArray());
            // A refill clears every mark, so the count and the Zabbix preview are reset here.
            UpdateMarkedCount();
        }

        private void RunReport()
        {
            // A click while a report runs only sets the cancel flag. The report stops at its next
            // progress callback and still shows the partial result.
            if (reportRunning) { reportCancel = true; SetStatus("Cancelando o relatório..."); return; }
            if (client == null) { MessageBox.Show(this, "Conecte-se a um equipamento primeiro.", AppTitle); return; }
            bool complete = cmbReportScope.SelectedIndex == 1;
            // The complete scope asks for confirmation first; the essential scope starts at once.
            if (complete && MessageBox.Show(this,
                    "O relatório completo lê todas as MIBs do equipamento (até " + ReportBuilder.ReportLimit.ToString("#,0") +
                    " OIDs) e pode levar alguns minutos.\n\nTabelas de rotas, ARP, MAC e sessões são puladas automaticamente para não pesar na CPU do equipamento.\n\nContinuar?",
                    "Relatório completo", MessageBoxButtons.YesNo, MessageBoxIcon.Question) != DialogResult.Yes)
                return;

            SnmpClient c = client;
            DeviceInfo dev = device;
            reportRunning = true;
            reportCancel = false;
            btnReport.Text = "Cancelar relatório";
            btnWalk.Enabled = false;
            SetStatus("Gerando relatório de OIDs...");

            // lastUi is used only by the progress callback on the worker thread, to throttle
            // status updates.
            DateTime lastUi = DateTime.MinValue;
            ThreadPool.QueueUserWorkItem(delegate
            {
                OidReport r = null;
                Exception error = null;
                try
                {
                    // The callback gets the number of OIDs read so far. It posts a status update
                    // at most every 300 ms and returns false once cancellation is requested.
                    r = ReportBuilder.Build(c, complete, delegate(int n)
                    {
                        if ((DateTime.UtcNow - lastUi).TotalMilliseconds > 300)
                        {
                            lastUi = DateTime.UtcNow;
                            BeginInvoke(new MethodInvoker(delegate
                            {
                                SetStatus("Relatório: " + n.ToString("#,0") + " OIDs lidas... (clique em Cancelar relatório para parar)");
                            }));
                        }
                        return !reportCancel;
                    });
                }
                catch (Exception ex) { error = ex; }

                MethodInvoker done = delegate
                {
                    // Runs on the UI thread after the report ends, whether it finished, was
                    // cancelled or failed. The buttons are always restored.
                    reportRunning = false;
                    btnReport.Text = "Gerar relatório de OIDs";
                    btnWalk.Enabled = true;
                    if (error != null) { SetStatus("Falha no relatório: " + error.Message); return; }
                    // The report's OIDs fill the walk grid, so they can be marked for the Zabbix
                    // template like walk results.
                    FillWalkGrid(r.All);
                    SetStatus("Relatório: " + r.All.Count.ToString("#,0") + " OIDs em " + r.Elapsed.TotalSeconds.ToString("0.0") + " s" +
                        (r.Cancelled ? " (cancelado, parcial)" : "") + ". Marque na coluna \"Template\" o que quiser no Zabbix.");
                    // The report is offered as an HTML file right after it is shown; cancelling
                    // the save dialog keeps only the grid.
                    SaveReport(r, dev, c.Endpoint.Address.ToString());
                };
                // BeginInvoke throws if the form was closed while the report ran; that error is
                // ignored.
                try { BeginInvoke(done); }
                catch { }
            });
        }

        /// <summary>
        /// Asks where to save the HTML report, writes it as UTF-8 with a byte order mark, and opens
        /// it with the program the shell associates with .html.
        /// </summary>
        private void SaveReport(OidReport r, DeviceInfo dev, string target)
        {
            string baseName = dev != null && dev.SysName.Length > 0 ? dev.SysName + "-" : "";
            // Characters not allowed in file names are replaced with '_', so "core/1" becomes
            // "core_1-oids-....html".
            foreach (char ch in Path.GetInvalidFileNameChars()) baseName = baseName.Replace(ch, '_');
            using (var d = new SaveFileDialog
            {
                Filter = "Relatório HTML (*.html)|*.html",
                FileName = baseName + "oids-" + DateTime.Now.ToString("yyyyMMdd-HHmm") + ".html",
                InitialDirectory = Environment.GetFolderPath(Environment.SpecialFolder.Personal)
            })
            {
                if (d.ShowDialog(this) != DialogResult.OK) return;
                File.WriteAllText(d.FileName, ReportBuilder.ToHtml(r, dev, target, LogoPng(128)), new UTF8Encoding(true));
                SetStatus("Relatório salvo: " + d.FileName);
                // Opening the file through the shell is best effort; a missing association only
                // leaves the file unopened.
                try { System.Diagnostics.Process.Start(d.FileName); } catch { }
            }
        }

        /// <summary>
        /// Draws the theme logo into a size-by-size bitmap and returns it as PNG bytes for the HTML
        /// report, or null when there is no logo.
        /// </summary>
        private static byte[] LogoPng(int size)
        {
            if (Theme.Logo == null) return null;
            using (var bmp = new Bitmap(size, size))
            {
                using (Graphics g = Graphics.FromImage(bmp))
                {
                    g.InterpolationMode = InterpolationMode.HighQualityBicubic;
                    g.DrawImage(Theme.Logo, 0, 0, size, size);
                }
                using (var ms = new MemoryStream())
                {
                    bmp.Save(ms, System.Drawing.Imaging.ImageFormat.Png);
                    return ms.ToArray();
                }
            }
        }

        /// <summary>
        /// Proposes "&lt;sysName&gt;-&lt;name&gt;-&lt;timestamp&gt;.csv", with invalid file-name
        /// characters replaced, and returns null when the dialog is cancelled.
        /// </summary>
        private string AskCsvPath(string name)
        {
            string baseName = device != null && device.SysName.Length > 0 ? device.SysName + "-" : "";
            foreach (char ch in Path.GetInvalidFileNameChars()) baseName = baseName.Replace(ch, '_');
            using (var d = new SaveFileDialog { Filter = "CSV (*.csv)|*.csv", FileName = baseName + name + "-" + DateTime.Now.ToString("yyyyMMdd-HHmm") + ".csv" })
                return d.ShowDialog(this) == DialogResult.OK ? d.FileName : null;
        }

        /// <summary>
        /// A value is quoted only when it contains the ';' separator, a quote or a line break, and
        /// inner quotes are doubled, so a"b becomes "a""b". Commas are left unquoted.
        /// </summary>
        private static string Csv(object v)
        {
            string s = v == null ? "" : v.ToString();
            return s.IndexOfAny(new[] { ';', '"', '\n', '\r' }) >= 0 ? "\"" + s.Replace("\"", "\"\"") + "\"" : s;
        }

        /// <summary>
        /// Turns a grid into text: one header line, then one line per visible row. Checkbox columns
        /// are skipped, and cells use their formatted text, so the output matches the screen.
        /// </summary>
        private static string GridText(DataGridView g, string sep, bool csv)
        {
            var sb = new StringBuilder();
            var head = new List<string>();
            foreach (DataGridViewColumn c in g.Columns)
            {
                if (c is DataGridViewCheckBoxColumn) continue;
                head.Add(csv ? Csv(c.HeaderText) : c.HeaderText);
            }
            sb.AppendLine(string.Join(sep, head.ToArray()));
            foreach (DataGridViewRow row in g.Rows)
            {
                if (!row.Visible) continue;
                var vals = new List<string>();
                foreach (DataGridViewCell c in row.Cells)
                {
                    if (c is DataGridViewCheckBoxCell) continue;
                    // The status bullet added by CellFormatting is stripped, so "●  online" is
                    // written as "online".
                    string v = c.FormattedValue == null ? "" : c.FormattedValue.ToString().Replace("●  ", "");
                    vals.Add(csv ? Csv(v) : v);
                }
                sb.AppendLine(string.Join(sep, vals.ToArray()));
            }
            return sb.ToString();
        }

        /// <summary>
        /// Exports only visible rows, so the interface filters also apply to the CSV. The file is
        /// written as UTF-8 with a byte order mark.
        /// </summary>
        private void ExportGrid(DataGridView g, string name)
        {
            string path = AskCsvPath(name);
            if (path == null) return;
            File.WriteAllText(path, GridText(g, ";", true), new UTF8Encoding(true));
            SetStatus("Exportado: " + path);
        }

        private void CopyGrid(DataGridView g)
        {
            // The tab-separated text pastes into spreadsheet cells; nothing is quoted in this
            // form.
            string txt = GridText(g, "\t", false);
            if (txt.Length > 0) Clipboard.SetText(txt);
            SetStatus("Copiado para a área de transferência.");
        }

        // ---------------- Gráfico

        private sealed class ChartPanel : Panel
        {
            /// <summary>
            /// Set by the chart combo; OnPaint reads its history lists on every repaint, and Poll
            /// invalidates the panel after each sample.
            /// </summary>
            public IfInfo Iface;
            private static readonly Color InColor = Theme.Cyan400;
            private static readonly Color OutColor = Theme.Navy800;

            public ChartPanel()
            {
                DoubleBuffered = true;
                // ResizeRedraw repaints the whole panel on resize, because every coordinate
                // depends on the current size.
                ResizeRedraw = true;
                BackColor = Color.White;
            }

            /// <summary>
            /// Draws the chart of the selected interface: grid and axis labels, a filled inbound
            /// line with an outbound line, time labels, and the title with current rates.
            /// </summary>
            protected override void OnPaint(PaintEventArgs e)
            {
                Graphics g = e.Graphics;
                g.SmoothingMode = SmoothingMode.AntiAlias;
                g.Clear(BackColor);
                Font f = Theme.Small;
                Func<int, int> S = Theme.S;

                // Without an interface or any history point, only a centred hint is drawn, plus
                // the title once an interface is chosen.
                if (Iface == null || Iface.HistIn.Count < 1)
                {
                    string msg = Iface == null ? "Conecte-se e escolha uma interface." : "Aguardando amostras de tráfego...";
                    TextRenderer.DrawText(g, msg, Theme.Base, ClientRectangle, Theme.Muted,
                        TextFormatFlags.HorizontalCenter | TextFormatFlags.VerticalCenter);
                    if (Iface != null) DrawTitle(g);
                    return;
                }

                // The plot area leaves scaled margins for the axis labels on the left and the
                // title above, and keeps at least 10 pixels each way on a tiny panel.
                Rectangle plot = new Rectangle(S(90), S(78), Math.Max(10, Width - S(120)), Math.Max(10, Height - S(115)));

                // Escala
                List<double> a = Iface.HistIn, b = Iface.HistOut;
                int n = a.Count;
                double max = 0;
                // The scale covers the highest in or out value and is then rounded up by
                // NiceCeiling, so the grid labels are round numbers.
                for (int i = 0; i < n; i++) max = Math.Max(max, Math.Max(a[i], b[i]));
                max = NiceCeiling(max);

                // grade
                using (var dash = new Pen(Theme.Line) { DashStyle = DashStyle.Dash })
                {
                    for (int i = 0; i <= 4; i++)
                    {
                        // Five horizontal lines at 0, 1/4, 2/4, 3/4 and the full scale. The bottom
                        // one is solid and the rest dashed, each labelled with its rate.
                        float y = plot.Bottom - plot.Height * i / 4f;
                        if (i == 0) using (var p = new Pen(Theme.Line)) g.DrawLine(p, plot.Left, y, plot.Right, y);
                        else g.DrawLine(dash, plot.Left, y, plot.Right, y);
                        string label = Fmt.Bps(max * i / 4);
                        Size sz = TextRenderer.MeasureText(label, f);
                        TextRenderer.DrawText(g, label, f, new Point(plot.Left - sz.Width - S(8), (int)(y - sz.Height / 2)), Theme.Muted);
                    }
                }

                // The x axis has at least 60 slots. With 10 points the last one sits at 9/59 of
                // the width, so a short history fills only the left part.
                int slots = Math.Max(n, 60);
                Func<int, float> X = i => plot.Left + (float)plot.Width * i / (slots - 1);
                // Values above the scale are clamped to the top edge.
                Func<double, float> Y = v => plot.Bottom - (float)(plot.Height * Math.Min(v, max) / max);

                // With two or more points, the inbound series is drawn as a gradient-filled area
                // under its line and the outbound series as a line only.
                if (n >= 2)
                {
                    var inPts = new List<PointF>();
                    for (int i = 0; i < n; i++) inPts.Add(new PointF(X(i), Y(a[i])));
                    // The area polygon is the inbound line closed along the bottom edge, from the
                    // last point back to the first.
                    var area = new List<PointF>(inPts);
                    area.Add(new PointF(X(n - 1), plot.Bottom));
                    area.Add(new PointF(X(0), plot.Bottom));
                    using (var fill = new LinearGradientBrush(new RectangleF(plot.Left, plot.Top - 1, plot.Width, plot.Height + 2),
                        Color.FromArgb(110, InColor), Color.FromArgb(10, InColor), LinearGradientMode.Vertical))
                        g.FillPolygon(fill, area.ToArray());

                    using (var pen = new Pen(InColor, S(2)) { LineJoin = LineJoin.Round })
                        g.DrawLines(pen, inPts.ToArray());

                    var outPts = new List<PointF>();
                    for (int i = 0; i < n; i++) outPts.Add(new PointF(X(i), Y(b[i])));
                    using (var pen = new Pen(OutColor, S(2)) { LineJoin = LineJoin.Round })
                        g.DrawLines(pen, outPts.ToArray());
                }
                else
                {
                    // A single sample cannot make a line, so each series is drawn as a dot.
                    int r = S(8);
                    using (var br = new SolidBrush(InColor)) g.FillEllipse(br, X(0) - r / 2, Y(a[0]) - r / 2, r, r);
                    using (var br = new SolidBrush(OutColor)) g.FillEllipse(br, X(0) - r / 2, Y(b[0]) - r / 2, r, r);
                }

                // eixo X
                string start = Iface.HistTime[0].ToLocalTime().ToString("HH:mm:ss");
                // The end time is centred under the last point but never starts left of the plot.
                // The start time is drawn only when the two labels would not overlap.
                string end = Iface.HistTime[n - 1].ToLocalTime().ToString("HH:mm:ss");
                Size se = TextRenderer.MeasureText(end, f);
                int ex = (int)Math.Max(plot.Left, X(n - 1) - se.Width / 2);
                if (ex - plot.Left > se.Width + S(10))
                    TextRenderer.DrawText(g, start, f, new Point(plot.Left, plot.Bottom + S(8)), Theme.Muted);
                TextRenderer.DrawText(g, end, f, new Point(ex, plot.Bottom + S(8)), Theme.Muted);

                DrawTitle(g);
            }

            /// <summary>
            /// Draws the interface name, its description to the right of the name, a line with
            /// ifIndex, speed and status, and two legends for the current in and out rates.
            /// </summary>
            private void DrawTitle(Graphics g)
            {
                Func<int, int> S = Theme.S;
                TextRenderer.DrawText(g, Iface.Name, Theme.Title, new Point(S(20), S(14)), Theme.Navy800);
                if (Iface.Description.Length > 0)
                {
                    Size nsz = TextRenderer.MeasureText(Iface.Name, Theme.Title);
                    TextRenderer.DrawText(g, Iface.Description, Theme.Bold, new Point(S(20) + nsz.Width + S(6), S(22)), Theme.Navy700);
                }
                TextRenderer.DrawText(g, "ifIndex " + Iface.Index + "   ·   " + Fmt.Speed(Iface.SpeedBps) + "bps   ·   " + Fmt.Status(Iface.Oper),
                    Theme.Small, new Point(S(22), S(46)), Theme.Muted);
                // The legends are placed from the right edge, 420 scaled pixels in, and show "..."
                // until the interface has a rate.
                int right = Width - S(420);
                Legend(g, right, InColor, "Entrada", Iface.HasRate ? Fmt.Bps(Iface.InBps) : "...");
                Legend(g, right + S(210), OutColor, "Saída", Iface.HasRate ? Fmt.Bps(Iface.OutBps) : "...");
            }

            private static void Legend(Graphics g, int x, Color c, string name, string value)
            {
                Func<int, int> S = Theme.S;
                using (var br = new SolidBrush(c)) g.FillRectangle(br, x, S(20), S(4), S(40));
                TextRenderer.DrawText(g, name.ToUpperInvariant(), Theme.Small, new Point(x + S(12), S(18)), Theme.Muted);
                TextRenderer.DrawText(g, value, Theme.CardValue, new Point(x + S(10), S(32)), Theme.Navy800);
            }

            /// <summary>
            /// Rounds a value up to 1, 2, 2.5, 5 or 10 times its power of ten. For example,
            /// 3,700,000 becomes 5,000,000, an exact 2,000,000 stays as it is, and zero or less
            /// gives 1000 so the scale is never zero.
            /// </summary>
            private static double NiceCeiling(double v)
            {
                if (v <= 0) return 1000;
                double exp = Math.Pow(10, Math.Floor(Math.Log10(v)));
                foreach (double m in new[] { 1, 2, 2.5, 5, 10 })
                {
                    double c = m * exp;
                    if (c >= v) return c;
                }
                return 10 * exp;
            }
        }
    }
}
