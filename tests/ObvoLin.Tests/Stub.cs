using System;
using System.Reflection;
using System.Windows.Forms;
using ObvoLin;
using Xunit;

// The forms and the stand-in agents are shared: tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace ObvoLin.Tests
{
    /// <summary>The stand-in agents that stubs/start.sh serves on this machine.</summary>
    static class Stub
    {
        public const string Host = "127.0.0.1";
        public const int SimPort = 1161, LinuxPort = 1162;

        public static SnmpClient Client(string community, int version = 1)
        {
            return new SnmpClient(Host, community == "public" ? LinuxPort : SimPort, community, version);
        }

        public static DeviceInfo Load(string community, int version = 1)
        {
            using (SnmpClient c = Client(community, version)) return Collector.LoadDevice(c);
        }

        public static T Field<T>(object o, string name)
        {
            return (T)o.GetType().GetField(name, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(o);
        }

        public static object Call(object o, string name, params object[] args)
        {
            Type t = o as Type ?? o.GetType();
            return t.GetMethod(name, BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.Static).Invoke(o is Type ? null : o, args);
        }

        /// <summary>Runs one poll of the form and lets its result reach the grids.</summary>
        public static void Poll(MainForm form)
        {
            Call(form, "Poll");
            Assert.True(Pump(() => !Field<bool>(form, "polling")));
            Pump(() => false, 1);
        }

        /// <summary>A left click on the header of the grid's column.</summary>
        public static void HeaderClick(DataGridView g, string col)
        {
            Call(g, "OnColumnHeaderMouseClick", new DataGridViewCellMouseEventArgs(
                g.Columns[col].Index, -1, 5, 5, new MouseEventArgs(MouseButtons.Left, 1, 5, 5, 0)));
        }

        /// <summary>Runs the form's message loop until done holds or the time is up.</summary>
        public static bool Pump(Func<bool> done, int seconds = 30)
        {
            DateTime end = DateTime.UtcNow.AddSeconds(seconds);
            while (!done())
            {
                if (DateTime.UtcNow > end) return false;
                Application.DoEvents();
                System.Threading.Thread.Sleep(20);
            }
            return true;
        }
    }
}
