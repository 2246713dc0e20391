/*
 * Prepares each test's state and drives the program's own classes from outside them. Fresh deletes
 * the settings file and the log, finds the sample library by walking up from the test binary's
 * folder, and copies it to a uniquely named temp file. It then points MC_LIBRARY_FILE at that copy
 * and reruns Settings' static constructor, so later reads of Settings start from that state. Open,
 * Prepared and WaitForSync drive the window by pumping its message loop on the calling thread, and
 * Get reaches its private controls by reflection. Library, Value and Playlist reread the temp
 * library file from disk on each call, while Sql queries the database directly.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using System.Xml;

namespace SqlMyTunesMC.Tests
{
    /// <summary>
    /// Runs the program's own parts against the MC stand-in (a fresh copy of its sample library)
    /// and the SQL Server stand-in that tests/run.sh starts.
    /// </summary>
    internal static class Harness
    {
        /// <summary>
        /// Falls back to a loopback address when SQL_SERVER is unset; the part after the comma is
        /// the port, in SqlClient's host,port form.
        /// </summary>
        public static readonly string Server = Environment.GetEnvironmentVariable("SQL_SERVER") ?? "127.0.0.1,14331";
        public const string Database = "SqlMyTunes";
        public const string Password = "Secret1";
        /// <summary>
        /// Set by Fresh to the path of the temp copy of the sample library, and null until Fresh
        /// first runs.
        /// </summary>
        public static string LibraryFile;

        /// <summary>No settings file and no log, a fresh MC library, and Settings read anew.</summary>
        public static void Fresh()
        {
            File.Delete(App.SETTINGSFILENAME);
            File.Delete(App.LOGFILENAME);
            string root = AppDomain.CurrentDomain.BaseDirectory;
            while (!File.Exists(Path.Combine(root, "stubs/MediaCenter/Library.xml"))) root = Path.GetDirectoryName(root.TrimEnd('/'));
            // A new GUID on each call keeps one test's edits to the library out of the next test's
            // copy.
            LibraryFile = Path.Combine(Path.GetTempPath(), "MCLibrary-" + Guid.NewGuid().ToString("N") + ".xml");
            File.Copy(Path.Combine(root, "stubs/MediaCenter/Library.xml"), LibraryFile);
            // Publishes the copy's path through MC_LIBRARY_FILE, and sets it before Settings is
            // reloaded.
            Environment.SetEnvironmentVariable("MC_LIBRARY_FILE", LibraryFile);
            ReloadSettings();
        }

        /// <summary>Runs Settings' static constructor again, as a new start of the program does.</summary>
        public static void ReloadSettings()
        {
            // Invoking the TypeInitializer by reflection reruns the static constructor on a type
            // that is already initialised. Settings' static state is then rebuilt from the files
            // as they are now; the null target and null arguments fit a static method with no
            // parameters.
            typeof(Settings).TypeInitializer.Invoke(null, null);
        }

        /// <summary>
        /// Reads an instance field by name, private or public. A misspelt name makes GetField
        /// return null and this call throw, and a wrong T fails at the cast.
        /// </summary>
        public static T Get<T>(object owner, string name)
        {
            return (T)owner.GetType().GetField(name, BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public).GetValue(owner);
        }

        /// <summary>
        /// The three switches go straight to the window's constructor. Pumping after Show lets the
        /// start-up handlers run before the caller inspects the window.
        /// </summary>
        public static SqlMyTunesMCForm Open(bool sync = false, bool exit = false, bool execute = false)
        {
            SqlMyTunesMCForm form = new SqlMyTunesMCForm(sync, exit, execute);
            form.Show();
            Pump();
            return form;
        }

        /// <summary>
        /// Ten rounds of DoEvents, 5 ms apart, give the window about 50 ms to handle messages
        /// posted by the previous step.
        /// </summary>
        public static void Pump()
        {
            for (int i = 0; i < 10; i++)
            {
                Application.DoEvents();
                Thread.Sleep(5);
            }
        }

        /// <summary>A fresh start with "Music" set to export all fields and playlists to the stand-in.</summary>
        public static SqlMyTunesMCForm Prepared(params ActionItem[] actions)
        {
            Fresh();
            SqlMyTunesMCForm form = Open();
            // Each step goes through a control so that the window's own handlers update Settings.
            // Node 0 is the first top-level playlist node.
            Get<CheckBox>(form, "exportCheck").Checked = true;
            Get<Button>(form, "checkAllFieldsButton").PerformClick();
            Get<TreeView>(form, "playlistTree").Nodes[0].Checked = true;
            ConnectMusic();
            Settings.Actions["Music"].AddRange(actions);
            // Called after the actions are appended, so the window takes up the added actions.
            form.InitializeActions(true);
            return form;
        }

        /// <summary>Points the "Music" library's SQL configuration at the stand-in.</summary>
        public static void ConnectMusic()
        {
            SqlConfiguration config = Settings.SqlConfigurations["Music"];
            config.Server = Server;
            config.Database = Database;
            config.UserID = "sa";
            config.Password = Password;
            config.UseWindowsAuthentication = false;
        }

        /// <summary>An update procedure that sets the Comment of file 2 alone.</summary>
        public static ActionItem CommentSecond()
        {
            // CREATE OR ALTER lets each test define the procedure again. Its single row carries
            // FileKey 2 and a Comment column, which the update action writes back to that file.
            Sql("CREATE OR ALTER PROCEDURE [CommentSecond] AS SELECT 2 AS [FileKey], 'Run alone' AS [Comment]");
            return Action(ActionTypeEnum.UpdatesToLibrary, "CommentSecond");
        }

        public static ActionItem Action(ActionTypeEnum type, string procedure)
        {
            ActionItem ai = new ActionItem();
            ai.Type = type;
            ai.StoredProcedureName = procedure;
            return ai;
        }

        /// <summary>Pumps the window until its sync has finished.</summary>
        public static void WaitForSync(SqlMyTunesMCForm form)
        {
            Synchronizer synchronizer = Get<Synchronizer>(form, "_synchronizer");
            DateTime end = DateTime.Now.AddSeconds(60);
            // Stops once the synchronizer is Idle and the button reads Start again, once the
            // window is disposed (as after the exit switch), or after 60 seconds. A timeout does
            // not fail here; that is left to the caller's assertions.
            while ((synchronizer.Running != StatusEnum.Idle || Get<Button>(form, "goButton").Text != "Start") && !form.IsDisposed && DateTime.Now < end)
            {
                Application.DoEvents();
                Thread.Sleep(10);
            }
            Pump();
        }

        /// <summary>Runs the given actions on "Music" as "Run selected" does; returns the progress texts.</summary>
        public static List<string> Run(params ActionItem[] actions)
        {
            // UpdateProgress may be raised on another thread, hence the lock. The list can be
            // short if the 60-second wait runs out.
            List<string> texts = new List<string>();
            ManualResetEvent finished = new ManualResetEvent(false);
            Synchronizer synchronizer = new Synchronizer();
            synchronizer.UpdateProgress += delegate(ProgressEventArgs e)
            {
                lock (texts) texts.Add(e.ProgressText);
                if (e.Finished) finished.Set();
            };
            // Drives a new Synchronizer directly, without the window, with only "Music" (mapped to
            // 0) and the given actions.
            synchronizer.Start(App.LOGFILENAME, new Dictionary<string, int> { { "Music", 0 } }, actions.ToList());
            // Waits for an event with Finished set or for 60 seconds, whichever comes first. The
            // result of WaitOne is not checked.
            finished.WaitOne(60000);
            return texts;
        }

        public static XmlElement Library(string name = "Music")
        {
            XmlDocument doc = new XmlDocument();
            doc.Load(LibraryFile);
            // Loads the file again on every call, so it sees every write made since the last call.
            // First throws if no child element has that Name.
            return doc.DocumentElement.ChildNodes.OfType<XmlElement>().First(l => l.GetAttribute("Name") == name);
        }

        public static string Value(int key, string field)
        {
            XmlNode node = Library().SelectSingleNode(string.Format("File[@Key='{0}']/Value[@Field='{1}']", key, field));
            // Null covers both a missing file and a missing value for that field.
            return node == null ? null : node.InnerText;
        }

        public static XmlElement Playlist(string path, string name)
        {
            // Returns null when no playlist matches both Path and Name, which lets tests assert
            // that a playlist was not made.
            return Library().ChildNodes.OfType<XmlElement>().FirstOrDefault(p => p.Name == "Playlist" && p.GetAttribute("Path") == path && p.GetAttribute("Name") == name);
        }

        /// <summary>Runs one batch on the stand-in, values as @p0, @p1...; returns its first result.</summary>
        public static DataTable Sql(string sql, params object[] values)
        {
            // Each call opens its own connection with the sa login. SqlDataAdapter.Fill opens and
            // closes it itself.
            using (SqlConnection conn = new SqlConnection(string.Format("Data Source={0};Initial Catalog={1};User ID=sa;Password={2}", Server, Database, Password)))
            using (SqlCommand cmd = new SqlCommand(sql, conn))
            {
                // Values are numbered in the order given, so the first one is written as @p0 in
                // the SQL.
                for (int i = 0; i < values.Length; i++) cmd.Parameters.AddWithValue("@p" + i, values[i]);
                DataSet ds = new DataSet();
                new SqlDataAdapter(cmd).Fill(ds);
                // Null when the batch returns no result set, as with CREATE statements.
                return ds.Tables.Count > 0 ? ds.Tables[0] : null;
            }
        }

        /// <summary>Serves the update list naming the version given, once for each request.</summary>
        public static HttpListener ServeUpdates(string version)
        {
            HttpListener listener = new HttpListener();
            // A fixed loopback port, so Start throws while another listener holds it; the tests
            // dispose the returned listener to free the port.
            listener.Prefixes.Add("http://127.0.0.1:8766/");
            listener.Start();
            byte[] list = Encoding.UTF8.GetBytes("<Evterix><Applications><Application Name=\"SqlMyTunesMC\" CurrentVersion=\"" + version
                + "\"><Changes><Change Version=\"" + version + "\" Type=\"Fixed\">A fix.</Change></Changes></Application></Applications></Evterix>");
            // A background thread, so it never keeps the test process alive.
            new Thread(() =>
            {
                try
                {
                    while (true)
                    {
                        // GetContext blocks until the next request arrives, and it throws once the
                        // listener is stopped or disposed. The empty catch then ends both the loop
                        // and the thread.
                        HttpListenerContext context = listener.GetContext();
                        context.Response.OutputStream.Write(list, 0, list.Length);
                        context.Response.Close();
                    }
                }
                catch (Exception) { }
            }) { IsBackground = true }.Start();
            return listener;
        }

        /// <summary>
        /// Saves the given options, then replaces the digits of the saved last-update element with
        /// a fixed value. It reloads Settings so the next window opened starts from that file.
        /// </summary>
        public static void OldCheck(ulong options)
        {
            Fresh();
            Settings.Options = options;
            // Every test passes 500 and 700; SettingsAreSavedAndLoaded reads 500 back as
            // MainWindowHeight.
            Settings.Save(500, 700);
            File.WriteAllText(App.SETTINGSFILENAME, System.Text.RegularExpressions.Regex.Replace(File.ReadAllText(App.SETTINGSFILENAME),
                "<LastEvterixUpdate>\\d+", "<LastEvterixUpdate>20200101000000"));
            ReloadSettings();
        }
    }
}
