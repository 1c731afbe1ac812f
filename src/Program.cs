using System.Net.Sockets;
using System.Windows.Forms;

namespace ObvoLin
{
    /// <summary>
    /// Generic is the default (zero) value, used for unrecognised devices.
    /// </summary>
    public enum Vendor
    {
        Generic,
        Huawei,
        MikroTik,
        Ubiquiti,
        Mimosa,
        Datacom,
        UFiber
    }
}
