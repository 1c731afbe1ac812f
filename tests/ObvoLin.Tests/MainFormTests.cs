/*
 * Drives the real main window through its private fields and methods, reached by name with
 * Stub.Field and Stub.Call, and checks what the user would see. ConnectedForm is an xUnit class
 * fixture, so every test in MainFormTests shares one window. That window is opened with the same
 * command-line arguments the program takes, and the fixture waits until the interface grid fills.
 * Tests that change filters, sorting, checkboxes or the host therefore put them back. Polls are
 * forced with Stub.Poll, and Stub.Pump waits until a given condition holds.
 */
using System;
using System.Linq;
using System.Windows.Forms;
using ObvoLin;
using Xunit;

namespace ObvoLin.Tests
{
    /// <summary>The main window started as the program starts it, connected to the Huawei stand-in.</summary>
    public sealed class ConnectedForm : IDisposable
    {
        public readonly MainForm Form;

        public ConnectedForm()
        {
            // The arguments are an address with port 1161, the name that selects the Huawei data,
            // and --tab 1, which the first test expects as the selected tab.
            Form = new MainForm(new[] { "127.0.0.1:1161", "huawei", "--tab", "1" });
            Form.Show();
            // Connecting does not finish inside Show, so the fixture waits until the interface
            // grid has rows before any test runs.
            Stub.Pump(() => Grid("gridIf").Rows.Count > 0);
        }

        public DataGridView Grid(string name) { return Stub.Field<DataGridView>(Form, name); }
        public T Get<T>(string name) { return Stub.Field<T>(Form, name); }

        public void Dispose() { Form.Close(); Form.Dispose(); }
    }

    public class MainFormTests : IClassFixture<ConnectedForm>
    {
        readonly ConnectedForm f;
        public MainFormTests(ConnectedForm f) { this.f = f; }

        /// <summary>
        /// FormattedValue gives the text the grid shows, not the stored cell value.
        /// </summary>
        static string Cell(DataGridView g, int row, string col) { return Convert.ToString(g.Rows[row].Cells[col].FormattedValue); }

        [Fact]
        public void StartsConnectedWithTheArguments()
        {
            Assert.Equal(9, f.Get<TabControl>("tabs").TabCount);
            Assert.Equal(1, f.Get<TabControl>("tabs").SelectedIndex);
            DataGridView sys = f.Grid("gridSystem");
            Assert.Equal("BORDA-NE40-01", Cell(sys, 0, "valor"));
            Assert.Contains(sys.Rows.Cast<DataGridViewRow>(), r => Convert.ToString(r.Cells[0].Value) == "Peer BGP 200.160.10.1");
            Assert.Equal(1161, f.Get<SnmpClient>("client").Endpoint.Port);
            Assert.Equal("127.0.0.1", f.Get<TextBox>("txtHost").Text.Split(':')[0]);
            // Eight interfaces and three IP rows come from the Huawei data.
            Assert.Equal(8, f.Grid("gridIf").Rows.Count);
            Assert.Equal(3, f.Grid("gridIp").Rows.Count);
            Assert.Equal("-11.87 dBm", Cell(f.Grid("gridOpt"), 1, "rx"));
        }

        [Fact]
        public void InterfaceFiltersHideRows()
        {
            DataGridView g = f.Grid("gridIf");
            Func<int> visible = () => g.Rows.Cast<DataGridViewRow>().Count(r => r.Visible);
            f.Get<CheckBox>("chkOnlyUp").Checked = true;
            // Filters hide rows instead of removing them, so visible rows are counted: 6 of 8 when
            // only up interfaces are shown.
            Assert.Equal(6, visible());
            f.Get<CheckBox>("chkOnlyUp").Checked = false;
            f.Get<TextBox>("txtFilter").Text = "cliente";
            Assert.Equal(1, visible());
            f.Get<TextBox>("txtFilter").Text = "";
            Assert.Equal(8, visible());
        }

        [Fact]
        public void PollsShowRatesAndTheChart()
        {
            DataGridView g = f.Grid("gridIf");
            // Two forced polls about a second apart give the row-2 interface a rate in Mbps and
            // let the chart select Eth-Trunk1.
            for (int i = 0; i < 2; i++)
            {
                System.Threading.Thread.Sleep(1100);
                Stub.Poll(f.Form);
            }
            Assert.EndsWith("Mbps", Cell(g, 2, "inbps"));
            Assert.Equal("Eth-Trunk1", ((IfInfo)f.Get<ComboBox>("cmbChartIf").SelectedItem).Name);
            Assert.StartsWith("Média", f.Get<Label>("lblChartInfo").Text);
        }

        [Fact]
        public void ZabbixTemplateFollowsTheDevice()
        {
            var o = (ZabbixOptions)Stub.Call(f.Form, "BuildZabbixOptions");
            Assert.Equal(Vendor.Huawei, o.Vendor);
            Assert.True(o.Health && o.Optics && o.Bgp);
            string y = ZabbixTemplate.Build(o);
            Assert.Contains("template: 'ObvoLin - Huawei NE40E-X8A'", y);
            Assert.Contains("hw.optic.rx[", y);
            // The preview holds the built template with Windows line endings.
            Assert.Equal(y.Replace("\n", "\r\n"), f.Get<TextBox>("txtZbxPreview").Text);
            f.Get<CheckBox>("chkZBgp").Checked = false;
            Assert.DoesNotContain("bgp.peer.discovery", f.Get<TextBox>("txtZbxPreview").Text);
            f.Get<CheckBox>("chkZBgp").Checked = true;
            // The optics unit changes the preview at once, as it changes the saved file.
            f.Get<ComboBox>("cmbOptUnit").SelectedIndex = 1;
            Assert.Contains("Math.LN10", f.Get<TextBox>("txtZbxPreview").Text);
            f.Get<ComboBox>("cmbOptUnit").SelectedIndex = 0;
            Assert.DoesNotContain("Math.LN10", f.Get<TextBox>("txtZbxPreview").Text);
        }

        [Fact]
        public void HeaderClickSortsByValueAndPollsKeepTheirRows()
        {
            DataGridView g = f.Grid("gridIf");
            Action<string> click = col => Stub.HeaderClick(g, col);
            Func<string, object[]> values = col => g.Rows.Cast<DataGridViewRow>().Select(r => r.Cells[col].Value).ToArray();
            // The first click sorts ascending by numeric value and the second descending; clicking
            // another column clears the first column's glyph.
            click("intot");
            Assert.Equal(values("intot").OrderBy(v => (double)v), values("intot"));
            click("intot");
            Assert.Equal(values("intot").OrderByDescending(v => (double)v), values("intot"));
            Assert.Equal(SortOrder.Descending, g.Columns["intot"].HeaderCell.SortGlyphDirection);
            click("name");
            Assert.Equal(values("name").OrderBy(v => (string)v, StringComparer.CurrentCulture), values("name"));
            Assert.Equal(SortOrder.None, g.Columns["intot"].HeaderCell.SortGlyphDirection);

            // A poll writes each interface to its own row of the sorted grid.
            Stub.Poll(f.Form);
            // Each row's Tag is its IfInfo, and after a poll the total cell matches that
            // interface's InOctets, which shows that values did not land in rows by position.
            Assert.All(g.Rows.Cast<DataGridViewRow>(), r => Assert.Equal((double)((IfInfo)r.Tag).InOctets, r.Cells["intot"].Value));
            click("idx");       // back to the device's order for the other tests
        }

        [Fact]
        public void PollsKeepTheOrderOfARefilledGrid()
        {
            // A separate window, with the UFiber data and tab 5, is used for the ONU grid.
            using (var form = new MainForm(new[] { "127.0.0.1:1161", "ufiber", "--tab", "5" }))
            {
                form.Show();
                DataGridView g = Stub.Field<DataGridView>(form, "gridOnus");
                Assert.True(Stub.Pump(() => g.Rows.Count == 5));
                Stub.HeaderClick(g, "sinal");
                Stub.Poll(form);
                // Rows are sorted ascending by dBm value, with the row that has no reading, shown
                // as "-", last.
                Assert.Equal(new[] { "-28.74 dBm", "-21.50 dBm", "-19.10 dBm", "-17.20 dBm", "-" },
                    g.Rows.Cast<DataGridViewRow>().Select(r => Convert.ToString(r.Cells["sinal"].FormattedValue)));
                form.Close();
            }
        }

        [Fact]
        public void FailedConnectKeepsMonitoringTheDeviceShown()
        {
            TextBox host = f.Get<TextBox>("txtHost");
            Label lastPoll = f.Get<Label>("lblLastPoll");
            var timer = f.Get<Timer>("pollTimer");
            // Closes the "Falha ao conectar" message box.
            var closer = new Timer { Interval = 200 };
            // Closes every open form except the main one, which dismisses the message box so the
            // test does not block on it.
            closer.Tick += (s, e) => { foreach (Form x in Application.OpenForms.Cast<Form>().ToArray()) if (x != f.Form) x.Close(); };
            closer.Start();
            // Port 1199 is expected to fail; the connect button becoming enabled again marks the
            // end of the attempt, and the monitor button must stay usable for the device already
            // shown.
            Action failedConnect = () =>
            {
                host.Text = "127.0.0.1:1199";
                Stub.Call(f.Form, "Connect");
                Assert.True(Stub.Pump(() => f.Get<Button>("btnConnect").Enabled));
                Assert.StartsWith("Falha ao conectar", f.Get<Label>("lblStatus").Text);
                Assert.True(f.Get<Button>("btnMonitor").Enabled);
            };
            try
            {
                Stub.Call(f.Form, "ToggleMonitor");
                failedConnect();
                // With monitoring paused, a failed connect leaves it paused.
                Assert.False(timer.Enabled);
                Assert.Equal("Retomar", f.Get<Button>("btnMonitor").Text);
                Stub.Call(f.Form, "ToggleMonitor");
                failedConnect();
                // With monitoring running, a failed connect keeps the timer on, polls keep
                // updating the last-poll label, and the client stays on port 1161.
                Assert.True(timer.Enabled);
                string before = lastPoll.Text;
                Assert.True(Stub.Pump(() => lastPoll.Text != before));
                Assert.Equal(1161, f.Get<SnmpClient>("client").Endpoint.Port);
            }
            finally { closer.Dispose(); host.Text = "127.0.0.1:1161"; f.Get<NumericUpDown>("numPort").Value = 1161; }
        }

        [Fact]
        public void WalkFillsTheGridAndTicksFeedZabbix()
        {
            f.Get<ComboBox>("cmbWalkOid").Text = "1.3.6.1.2.1.1.5.0";
            Stub.Call(f.Form, "RunWalk");
            DataGridView g = f.Grid("gridWalk");
            Assert.True(Stub.Pump(() => g.Rows.Count == 1));
            Assert.Equal(new[] { "1.3.6.1.2.1.1.5.0", "sysName.0", "OCTET STRING", "BORDA-NE40-01" },
                new[] { "oid", "obj", "tipo", "valor" }.Select(c => Cell(g, 0, c)));
            // Ticking the first cell marks the OID for the template, and the preview gains its
            // item at once.
            g.Rows[0].Cells[0].Value = true;
            Assert.Contains("nt.oid[1.3.6.1.2.1.1.5.0]", f.Get<TextBox>("txtZbxPreview").Text);

            // A copy is tab-separated, header first.
            string text = (string)Stub.Call(typeof(MainForm), "GridText", g, "\t", false);
            // GridText is static and called through the type; with "\t" and false it yields a
            // header line and then the rows, and the CR of each line end is trimmed here.
            Assert.Equal("OID\tObjeto\tTipo\tValor", text.Split('\n')[0].TrimEnd('\r'));
            Assert.StartsWith("1.3.6.1.2.1.1.5.0\tsysName.0\t", text.Split('\n')[1]);
        }
    }
}
