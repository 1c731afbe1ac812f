/*
 * Declares the vendor list and starts the Windows Forms app, passing the raw command-line
 * arguments unparsed to the main window.
 */
using System;
using System.Windows.Forms;

namespace ObvoLin
{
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

    static class Program
    {
        /// <summary>ObvoLin [IP[:porta]] [Community] [v1|v2c] [--tab N]</summary>
        [STAThread]
        static void Main(string[] args)
        {
            Application.EnableVisualStyles();
            // Both settings must be applied before any form is created.
            Application.SetCompatibleTextRenderingDefault(false);
            Application.Run(new MainForm(args));
        }
    }
}
