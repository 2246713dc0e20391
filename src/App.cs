using System;
using System.Configuration;
using System.IO;
using System.Windows.Forms;

namespace SqlMyTunesMC
{
    /// <summary>
    /// Program-wide names and helpers.
    /// </summary>
    internal static class App
    {
        /// <summary>The settings file, in the program's folder.</summary>
        public static readonly string SETTINGSFILENAME = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "SqlMyTunesMC.xml");

        /// <summary>The XML log of the last run, in the program's folder.</summary>
        public static readonly string LOGFILENAME = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "SqlMyTunesMCLog.xml");

        /// <summary>The update list, from the "UpdatesUrl" setting of the program's .config file.</summary>
        public static readonly string UPDATESURL = ConfigurationManager.AppSettings["UpdatesUrl"];

        /// <summary>Day 0 of a VB date, which MC uses for its other dates, counted in days.</summary>
        public static readonly DateTime NULLDATE = new DateTime(1899, 12, 30);

        private static readonly ToolTip _toolTip = new ToolTip();
        private static readonly ToolTip _balloonToolTip = new ToolTip { IsBalloon = true };

        /// <summary>
        /// Shows the control's Tag as its tooltip, as a balloon when balloon is set.
        /// </summary>
        public static void SetToolTip(Control control, bool balloon)
        {
            (balloon ? _balloonToolTip : _toolTip).SetToolTip(control, (string)control.Tag);
        }
    }
}
