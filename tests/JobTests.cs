/*
 * Exercises each feature of the program end to end. Most tests start from Harness.Fresh or
 * Prepared, act through the window's controls found by field name, and then check Settings, the
 * reread library file, the log, the settings file or the database. Settings is static and is reset
 * only by Fresh or ReloadSettings, so each test builds its own state before acting. Sync tests
 * pump the message loop through WaitForSync, so their assertions run after the sync has ended or
 * timed out.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using Xunit;
using static SqlMyTunesMC.Tests.Harness;

namespace SqlMyTunesMC.Tests
{
    /// <summary>One test for each job of the program, through its window where the job goes through it.</summary>
    public class JobTests
    {
        /// <summary>
        /// Flattens a tree depth-first, each node before its children, so that searches and checks
        /// reach nested playlists and actions.
        /// </summary>
        private static IEnumerable<TreeNode> All(TreeNodeCollection nodes)
        {
            return nodes.Cast<TreeNode>().SelectMany(n => new[] { n }.Concat(All(n.Nodes)));
        }

        [Fact]
        public void StartFillsTheWindowFromMC()
        {
            Fresh();
            using (SqlMyTunesMCForm form = Open())
            {
                // Checks the title the window shows when no license is registered.
                Assert.EndsWith("(Unregistered)", form.Text);
                ComboBox combo = Get<ComboBox>(form, "libraryCombo");
                // Sorted so that the check holds whatever order the combo lists the libraries in.
                Assert.Equal(new[] { "Audiobooks", "Music" }, combo.Items.Cast<string>().OrderBy(n => n));
                Assert.Equal("Music", combo.SelectedItem);
                Assert.Equal(10, Get<ListView>(form, "fieldsView").Items.Count);
                // The first set is the superset. All six names must be node texts, and the tree
                // may hold more nodes than these.
                Assert.Subset(new HashSet<string>(All(Get<TreeView>(form, "playlistTree").Nodes).Select(n => n.Text)),
                    new HashSet<string> { "Rock", "Live", "Encores", "Best", "Jazz", "Top Rated" });
                // One top-level node for each ActionTypeEnum member, named after it, in the order
                // Enum.GetNames returns them.
                Assert.Equal(Enum.GetNames(typeof(ActionTypeEnum)), Get<TreeView>(form, "actionsTree").Nodes.Cast<TreeNode>().Select(n => n.Name));
            }
        }

        [Fact]
        public void CommandLineSyncsExecutesAndExits()
        {
            string marker = Path.GetTempFileName();
            // GetTempFileName creates the file, so it is deleted; its reappearance then shows that
            // the command ran.
            File.Delete(marker);
            Fresh();
            SqlMyTunesMCForm form = new SqlMyTunesMCForm(true, true, true);
            // Settings are changed after the constructor runs but before Show, and the test relies
            // on the sync reading them only after that point.
            ConnectMusic();
            // 1 is the value that checking the export box alone gives for Music, as
            // SettingsAreSavedAndLoaded reads back after Prepared.
            Settings.LibraryOptions["Music"] = 1;
            // touch receives the marker path as its argument and creates that file.
            Settings.ExecuteAfterSync = "touch";
            Settings.ExecuteArguments = marker;
            form.Show();
            WaitForSync(form);
            Assert.True(form.IsDisposed);
            // The command can still be running after the window closes, so the test polls for up
            // to about five seconds (100 × 50 ms).
            for (int i = 0; i < 100 && !File.Exists(marker); i++) Thread.Sleep(50);
            Assert.True(File.Exists(marker));
            Assert.Contains("Successful", File.ReadAllText(App.LOGFILENAME));
        }

        [Fact]
        public void ChangingTheLibraryLoadsItInMC()
        {
            Fresh();
            using (SqlMyTunesMCForm form = Open())
            {
                Get<ComboBox>(form, "libraryCombo").SelectedItem = "Audiobooks";
                Pump();
                // Choosing a library in the combo makes the program mark it as Current in the
                // library file, which is reread here from disk.
                Assert.Equal("Audiobooks", Library().OwnerDocument.DocumentElement.GetAttribute("Current"));
                Assert.Equal(new[] { "Artist", "Chapter", "Name" }, Get<ListView>(form, "fieldsView").Items.Cast<ListViewItem>().Select(i => i.Text));
                Get<CheckBox>(form, "exportCheck").Checked = true;
                Get<CheckBox>(form, "syncLibraryCheck").Checked = true;
                // Checking both boxes gives 3 for Audiobooks while Music keeps 0, so the options
                // are stored per library.
                Assert.Equal(3ul, Settings.LibraryOptions["Audiobooks"]);
                Assert.Equal(0ul, Settings.LibraryOptions["Music"]);

                // A tree that fails to fill still repaints once another library is chosen.
                File.WriteAllText(LibraryFile, File.ReadAllText(LibraryFile).Replace("Name=\"Long\" Type=\"0\" Files=\"1\" />",
                    "Name=\"Long\" Type=\"0\" Files=\"1\" /><Playlist ID=\"3\" Path=\"Gone\" Name=\"Orphan\" Type=\"0\" />"));
                // Refresh rereads the edited file, whose added playlist has a Path that no folder
                // in the file matches.
                Get<Button>(form, "refreshTreeButton").PerformClick();
                Get<ComboBox>(form, "libraryCombo").SelectedItem = "Music";
                Pump();
                // IsVisible is true only for a node shown on screen in expanded parents, so a tree
                // that stopped painting would fail here.
                Assert.True(All(Get<TreeView>(form, "playlistTree").Nodes).First(n => n.Text == "Rock").IsVisible);
            }
        }

        [Fact]
        public void FieldsAreCheckedAndTyped()
        {
            Fresh();
            using (SqlMyTunesMCForm form = Open())
            {
                ListView view = Get<ListView>(form, "fieldsView");
                Get<Button>(form, "checkAllFieldsButton").PerformClick();
                // Each item's Tag holds its FieldItem, and both buttons set Selected on every
                // item.
                Assert.All(view.Items.Cast<ListViewItem>(), i => Assert.True(((FieldItem)i.Tag).Selected));
                Get<Button>(form, "uncheckAllFieldsButton").PerformClick();
                Assert.All(view.Items.Cast<ListViewItem>(), i => Assert.False(((FieldItem)i.Tag).Selected));
                view.Items.Cast<ListViewItem>().First(i => i.Text == "Rating").Selected = true;
                // The type box acts on the selected item, Rating, and index 2 gives Float.
                Get<ToolStripComboBox>(form, "fieldTypeComboBox").SelectedIndex = 2;
                Assert.Equal(FieldTypeEnum.Float, Settings.Fields["Music"]["Rating"].Type);
                // The menu is shown first so that its item acts on the selected Rating field, as a
                // right-click would.
                Get<ContextMenuStrip>(form, "fieldMenuStrip").Show(view, Point.Empty);
                Get<ToolStripMenuItem>(form, "allowNullsMenuItem").PerformClick();
                Assert.False(Settings.Fields["Music"]["Rating"].AllowNULL);
            }
        }

        [Fact]
        public void CheckingAGroupChecksItsPlaylists()
        {
            Fresh();
            using (SqlMyTunesMCForm form = Open())
            {
                TreeView tree = Get<TreeView>(form, "playlistTree");
                // Checking a group checks everything below it, so four nodes end up checked. Only
                // two of them are playlists rather than folders, which the Settings count
                // confirms.
                All(tree.Nodes).First(n => n.Text == "Rock").Checked = true;
                Assert.Equal(new[] { "Best", "Encores", "Live", "Rock" }, All(tree.Nodes).Where(n => n.Checked).Select(n => n.Text).OrderBy(n => n));
                Assert.Equal(2, Settings.Playlists["Music"].Values.Count(p => p.Selected && !p.Folder));
                // Unchecking all clears nodes at every depth, which All confirms.
                Get<Button>(form, "uncheckAllTreeButton").PerformClick();
                Assert.DoesNotContain(All(tree.Nodes), n => n.Checked);
            }
        }

        [Fact]
        public void ActionsAreAddedAndDeleted()
        {
            Fresh();
            using (SqlMyTunesMCForm form = Open())
            {
                TreeView tree = Get<TreeView>(form, "actionsTree");
                List<ActionItem> actions = Settings.Actions["Music"];
                // Music starts with default actions, so counts are taken relative to them.
                int defaults = actions.Count;
                // Type nodes are keyed by the enum name, so the indexer finds the UpdatesToLibrary
                // node.
                TreeNode updates = tree.Nodes[ActionTypeEnum.UpdatesToLibrary.ToString()];
                tree.SelectedNode = updates;
                // With a type node selected, Add appends a new action of that type to Settings'
                // list and shows it as a child node.
                Get<Button>(form, "addButton").PerformClick();
                Assert.Equal(defaults + 1, actions.Count);
                Assert.Equal(ActionTypeEnum.UpdatesToLibrary, actions.Last().Type);
                tree.SelectedNode = updates.Nodes[0];
                Get<Button>(form, "deleteButton").PerformClick();
                Assert.Equal(defaults, actions.Count);
                // The node is empty once the added action is deleted, so the defaults hold no
                // UpdatesToLibrary action.
                Assert.Empty(updates.Nodes);
            }
        }

        [Fact]
        public void UpAndDownSetTheOrderActionsRunIn()
        {
            // Update and playlist actions are interleaved so that each move can be checked against
            // the whole list order.
            ActionItem a = Action(ActionTypeEnum.UpdatesToLibrary, "A"), b = Action(ActionTypeEnum.UpdatesToLibrary, "B"), c = Action(ActionTypeEnum.UpdatesToLibrary, "C");
            ActionItem p = Action(ActionTypeEnum.PlaylistManagement, "P"), q = Action(ActionTypeEnum.PlaylistManagement, "Q");
            using (SqlMyTunesMCForm form = Prepared(a, p, b, q, c))
            {
                TreeView tree = Get<TreeView>(form, "actionsTree");
                List<ActionItem> actions = Settings.Actions["Music"];
                tree.SelectedNode = All(tree.Nodes).First(n => n.Tag == c);
                // Up moves C ahead of B, the previous action of its type, and B and Q each shift
                // one place later: a,p,b,q,c becomes a,p,c,b,q.
                Get<Button>(form, "upButton").PerformClick();
                // Only the last five are compared, because Prepared appends these after the
                // default actions.
                Assert.Equal(new[] { a, p, c, b, q }, actions.Skip(actions.Count - 5));
                tree.SelectedNode = All(tree.Nodes).First(n => n.Tag == a);
                // Down moves A just after C, the next action of its type, and the actions between
                // close up: a,p,c,b,q becomes p,c,a,b,q.
                Get<Button>(form, "downButton").PerformClick();
                Assert.Equal(new[] { p, c, a, b, q }, actions.Skip(actions.Count - 5));
            }
        }

        [Fact]
        public void SqlDialogTestsTheConnection()
        {
            Fresh();
            using (SqlMyTunesMCForm main = Open())
            using (SqlConfigurationForm form = new SqlConfigurationForm())
            {
                // A wrong password first, so the first test shows the server's login-failure
                // message.
                form.SetControls("Music", SqlTypeEnum.MicrosoftSqlServer, Server, Database, "sa", "wrong", false);
                form.Show();
                Get<Button>(form, "testButton").PerformClick();
                Assert.StartsWith("Unsuccessful. Login failed", Get<TextBox>(form, "connText").Text);
                Get<TextBox>(form, "pwdBox").Text = Password;
                Get<Button>(form, "testButton").PerformClick();
                Assert.Equal("Successful.", Get<TextBox>(form, "connText").Text);
                // After the successful test, the dialog's values are already in Settings for
                // Music, with no other button pressed.
                Assert.Equal(Password, Settings.SqlConfigurations["Music"].Password);
                Assert.Equal(Server, Settings.SqlConfigurations["Music"].Server);
            }
        }

        [Fact]
        public void SyncExportsAndWritesBack()
        {
            using (SqlMyTunesMCForm form = Prepared(Action(ActionTypeEnum.UpdatesToLibrary, "UpdateComments"), Action(ActionTypeEnum.PlaylistManagement, "ManagePlaylists")))
            {
                // Prepared checked every field and the first playlist node, so Go exports them and
                // then runs both actions.
                Get<Button>(form, "goButton").PerformClick();
                WaitForSync(form);
                // Four entries are the files with keys 1 to 4 that the playlist assertion below
                // also lists.
                Assert.Equal("Successfully exported 4 entries.", Get<Label>(form, "progressLabel").Text);
                Assert.Equal(4, Sql("SELECT * FROM [Files]").Rows.Count);
                // Playlist paths are joined with backslashes: Encores sits under Rock, then Live.
                Assert.Equal("Rock\\Live", Sql("SELECT [PlaylistPath] FROM [Playlists] WHERE [PlaylistName] = @p0", "Encores").Rows[0][0]);
                Assert.Equal(2, Sql("SELECT * FROM [PlaylistFiles] WHERE [PlaylistID] = 2").Rows.Count);
                // Values read from the library file after the sync, written there from the two
                // procedures' results.
                Assert.Equal("Exported to SQL", Value(3, "Comment"));
                Assert.Equal("1 2 3 4", Playlist("SQL", "Exported").GetAttribute("Files"));
                Assert.Equal("[Rating]=>3", Playlist("SQL", "Rated").GetAttribute("Search"));
                Assert.Equal("1", Playlist("SQL", "Rated").GetAttribute("Type"));
            }
        }

        [Fact]
        public void StopEndsTheSync()
        {
            using (SqlMyTunesMCForm form = Prepared())
            {
                Get<Button>(form, "goButton").PerformClick();
                // The second click comes before any pumping, so it stops the sync that the first
                // click just started.
                Get<Button>(form, "goButton").PerformClick();
                WaitForSync(form);
                Assert.Equal("Synchronize unsuccessful. User aborted.", Get<Label>(form, "progressLabel").Text);
            }
        }

        [Fact]
        public void RunSelectedRunsOnlyThatProcedure()
        {
            ActionItem update = CommentSecond();
            using (SqlMyTunesMCForm form = Prepared(update, Action(ActionTypeEnum.PlaylistManagement, "ManagePlaylists")))
            {
                TreeView tree = Get<TreeView>(form, "actionsTree");
                // Tags hold the ActionItem itself, so this action's node is found by reference.
                tree.SelectedNode = All(tree.Nodes).First(n => n.Tag == update);
                Get<Button>(form, "runSpButton").PerformClick();
                WaitForSync(form);
                Assert.Equal("Run alone", Value(2, "Comment"));
                Assert.Null(Value(1, "Comment"));
                // Without the Exported playlist that ManagePlaylists makes in a full sync, the
                // playlist action is shown not to have run.
                Assert.Null(Playlist("SQL", "Exported"));
            }
        }

        [Fact]
        public void LogHoldsTheRun()
        {
            ActionItem update = CommentSecond();
            // The window itself is not used. Prepared supplies the settings, and Run drives a
            // Synchronizer of its own.
            using (Prepared())
            {
                // Set after Prepared, so that track-change logging is on for this run.
                Settings.Options = (ulong)EOptions.LogTrackChanges;
                Run(update);
                string log = File.ReadAllText(App.LOGFILENAME);
                // The log records the library as an element and each file update with its file
                // name, field and value.
                Assert.Contains("<MC Version=\"12.0.100\" Library=\"Music\" />", log);
                Assert.Contains("<UpdateFile Filename=\"/music/Rock/Second.mp3\" Field=\"Comment\" Value=\"Run alone\" />", log);
                Assert.Contains("Successful</Result>", log);
            }
        }

        [Fact]
        public void AboutDialogKeepsItsOptions()
        {
            Fresh();
            using (AboutBox about = new AboutBox(false))
            {
                about.Show();
                // Each change goes through the dialog's controls, and the test relies on Close to
                // store them in Settings.
                Get<CheckBox>(about, "logPlaylistCreateCheck").Checked = true;
                Get<RadioButton>(about, "logToClipboardButton").Checked = true;
                Get<CheckBox>(about, "updatesCheck").Checked = true;
                Get<TextBox>(about, "stockSmartlistFolderText").Text = "Listes";
                about.Close();
            }
            // The three choices are combined as bit flags in the single ulong Options.
            Assert.Equal((ulong)(EOptions.LogPlaylistCreate | EOptions.LogToClipboard | EOptions.CheckForUpdates), Settings.Options);
            Assert.Equal("Listes", Settings.SmartlistFolder);
        }

        [Fact]
        public void SettingsAreSavedAndLoaded()
        {
            // Prepared leaves Settings filled in and its window is disposed at once; Save then
            // writes the values set after it.
            Prepared().Dispose();
            Settings.Options = (ulong)EOptions.LogTrackChanges;
            Settings.LibraryOptions["Audiobooks"] = 2;
            Settings.Save(500, 700);
            string file = File.ReadAllText(App.SETTINGSFILENAME);
            // PWD is written, but the password does not appear as a quoted value, so it is stored
            // in some other form.
            Assert.Contains("PWD=\"", file);
            Assert.DoesNotContain("\"" + Password + "\"", file);
            // A type name no longer defined, early in the first library, costs that value alone.
            // So does a malformed retry count before the libraries.
            File.WriteAllText(App.SETTINGSFILENAME, new System.Text.RegularExpressions.Regex("Type=\"Int\"").Replace(file, "Type=\"BigInt\"", 1)
                .Replace("<LibraryLoadRetries>30<", "<LibraryLoadRetries>thirty<"));
            // The malformed retry count loads as 30, and Bit Depth, the first field typed Int,
            // loads as VarChar; the other values still load as saved.
            ReloadSettings();
            Assert.Equal(30, Settings.LibraryLoadRetries);
            Assert.Equal(FieldTypeEnum.VarChar, Settings.Fields["Music"]["Bit Depth"].Type);
            Assert.Equal(2ul, Settings.LibraryOptions["Audiobooks"]);
            Assert.Equal(Password, Settings.SqlConfigurations["Music"].Password);
            Assert.Equal(Server, Settings.SqlConfigurations["Music"].Server);
            Assert.Equal((ulong)EOptions.LogTrackChanges, Settings.Options);
            // 500, the first number passed to Save, comes back as the main window's height.
            Assert.Equal(500, Settings.MainWindowHeight);
            Assert.True(Settings.Fields["Music"]["Album"].Selected);
            // 1 is the Music value left by Prepared checking the export box.
            Assert.Equal(1ul, Settings.LibraryOptions["Music"]);
            // A '?' before the options value makes it unreadable, so it loads as 0 while the other
            // values still load.
            File.WriteAllText(App.SETTINGSFILENAME, File.ReadAllText(App.SETTINGSFILENAME).Replace("<Options>", "<Options>?"));
            ReloadSettings();
            Assert.Equal(0ul, Settings.Options);
            Assert.Equal(1ul, Settings.LibraryOptions["Music"]);

            // A save that fails leaves the file as it was, and says so.
            file = File.ReadAllText(App.SETTINGSFILENAME);
            // An options entry for a library the library file lacks is what this test uses to make
            // Save fail.
            Settings.LibraryOptions["Gone"] = 0;
            string shown = null;
            // Save shows a message box that blocks this thread. This WinForms timer ticks inside
            // the box's own message loop, records each open form's title and closes it.
            System.Windows.Forms.Timer dismiss = new System.Windows.Forms.Timer { Interval = 100 };
            dismiss.Tick += delegate
            {
                foreach (Form box in Application.OpenForms.Cast<Form>().ToList()) { shown = box.Text; box.Close(); }
            };
            dismiss.Start();
            Settings.Save(500, 700);
            dismiss.Dispose();
            // Removed so that Settings holds the same entries as before the failed save.
            Settings.LibraryOptions.Remove("Gone");
            Assert.Equal(AboutBox.AssemblyTitle, shown);
            Assert.Equal(file, File.ReadAllText(App.SETTINGSFILENAME));
        }

        [Fact]
        public void UpdateCheckShowsANewerVersion()
        {
            using (ServeUpdates("1.3.1"))
            {
                // OldCheck makes the last check look old, so the window checks the served list
                // again when it opens.
                OldCheck((ulong)EOptions.CheckForUpdates);
                using (SqlMyTunesMCForm form = Open())
                {
                    LinkLabel link = Get<LinkLabel>(form, "evterixLabel");
                    Assert.Equal("UPDATE AVAILABLE!", link.Text);
                    // 1.3.1 counts as newer here, so the link turns red and asks for the update.
                    Assert.Equal(Color.Red, link.LinkColor);
                }
                Settings.Save(500, 700);
                // The save after the check records the current day, in yyyyMMdd form, as the last
                // check.
                Assert.Contains("<LastEvterixUpdate>" + DateTime.Now.ToString("yyyyMMdd"), File.ReadAllText(App.SETTINGSFILENAME));
            }
        }

        [Fact]
        public void EveryLicenceIsRefused()
        {
            // Both the empty pair and a key in dashed groups are refused.
            Assert.False(Settings.TestLicense(string.Empty, string.Empty));
            Assert.False(Settings.TestLicense("A Holder", "ABCD-EFGH-1234-5678"));
            Fresh();
            Settings.Save(500, 700);
            // The owner and key are added as attributes of the root element, and after the reload
            // Settings still reports unregistered.
            File.WriteAllText(App.SETTINGSFILENAME, File.ReadAllText(App.SETTINGSFILENAME).Replace("<SqlMyTunesMC ", "<SqlMyTunesMC Owner=\"A Holder\" License=\"ABCD\" "));
            ReloadSettings();
            Assert.False(Settings.Registered);
            using (SqlMyTunesMCForm form = Open())
            {
                Assert.EndsWith("(Unregistered)", form.Text);
            }
        }
    }
}
