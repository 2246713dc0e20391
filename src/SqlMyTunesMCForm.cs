/*
 * Lets the user pick an MC library, choose its fields, playlists and stored-procedure actions, and
 * start or stop a Synchronizer run, showing its progress. All choices live in per-library
 * dictionaries in Settings, keyed by library name. List rows and tree nodes carry those settings
 * objects in their Tag, so the check and menu handlers edit the settings in place. FillMCControls
 * reads libraries, fields and playlists from MC through COM and merges them with the saved
 * settings, while InitializeActions builds the actions tree from the saved action list. Progress
 * reports from the synchronizer are moved onto the UI thread, where they drive the bar, the label
 * and the end-of-run steps. The per-library methods do nothing until a library is selected in
 * libraryCombo, so the constructor fills the combo first.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Drawing;
using System.Windows.Forms;
using System.Diagnostics;
using System.IO;
using System.ComponentModel;
using MediaCenter;

namespace SqlMyTunesMC
{
	/// <summary>
	/// A GUI to run the Synchronizer
	/// </summary>
    public partial class SqlMyTunesMCForm : Form
    {
        /// <summary>
        /// True until the constructor has filled the controls. While it is set,
        /// libraryCombo_SelectedIndexChanged returns at once, so selecting the first library during
        /// construction does not load that library a second time.
        /// </summary>
        private bool _initialising = true;
        /// <summary>
        /// Set once the form really closes; from then on actionsTree_DrawNode stops painting.
        /// </summary>
        private bool _closing = false;
        /// <summary>
        /// SqlMyTunesMCForm_Shown clears this after using it, so a sync requested at launch starts
        /// on the first showing only.
        /// </summary>
        protected bool _startSyncOnStartup = false;
        protected readonly bool _exitAfterSync = false;
        protected readonly bool _executeAfterSync = false;
        /// <summary>
        /// Several handlers read and write its Running status. Idle allows a start and Running
        /// allows a stop request; the form writes StopRequest, CloseRequest or ShutdownRequest into
        /// it to ask a run to end.
        /// </summary>
        protected Synchronizer _synchronizer = null;
        /// <summary>
        /// Raised only through Invoke in _synchronizer_UpdateProgress, so
        /// SqlMyTunesMCForm_UpdateProgress always runs on the form's thread.
        /// </summary>
        protected event ProgressEventHandler UpdateProgress;
        /// <summary>
        /// Created in the constructor and reused across library changes. sqlConfigButton_Click
        /// makes a new one after the user has closed, and so disposed, the old one.
        /// </summary>
        protected SqlConfigurationForm _sqlForm = null;
        /// <summary>
        /// Maps each listed library name to its position in libraryCombo, in registry order. The
        /// positions are passed to Synchronizer.ChangeMCLibrary, and a full sync receives the whole
        /// dictionary. It is rebuilt only when FillMCControls fills the combo.
        /// </summary>
        protected Dictionary<string, int> _libraries = new Dictionary<string, int>();

        //--------
        // Dispose
        //--------
        #region Dispose
        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
        protected override void Dispose(bool disposing)
        {
            // components owns the image lists and context menus that InitializeComponent created
            // with the container, so disposing it frees them with the form.
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }
        #endregion

        //-------
        // Events
        //-------
        #region Events
        #region Nested Types
        protected delegate void ProgressEventHandler(ProgressEventArgs e);
        #endregion
        #endregion

        #region C'Tors and Init
        //-------
        // C'Tors
        //-------
        #region C'Tor(boolean,boolean,boolean)
        internal SqlMyTunesMCForm(bool startSync, bool exitAfterSync, bool executeAfterSync)
        {
            // Must run first, because every later step reads or sets the designer controls.
            InitializeComponent();

            _sqlForm = new SqlConfigurationForm();

            _startSyncOnStartup = startSync;
            _exitAfterSync = exitAfterSync;
            _executeAfterSync = executeAfterSync;

            // The title combines assembly information with the licence state kept in Settings.
            this.Text = String.Format("{0} {1} ({2})", AboutBox.AssemblyTitle, AboutBox.AssemblyConfiguration, Settings.Registered ? String.Format("Registered to {0}", Settings.LicenseHolder) : "Unregistered");

            // A saved size is applied only when both sides exceed 200 pixels. A saved height of
            // 150, for example, keeps the designer size for both height and width.
            if (Settings.MainWindowHeight > 200 && Settings.MainWindowWidth > 200)
            {
                this.Height = Settings.MainWindowHeight;
                this.Width = Settings.MainWindowWidth;
            }

            // Progress takes two steps: the synchronizer calls _synchronizer_UpdateProgress, which
            // forwards each report through the form's own UpdateProgress event on the UI thread.
            _synchronizer = new Synchronizer();
            _synchronizer.UpdateProgress += new Synchronizer.ProgressEventHandler(_synchronizer_UpdateProgress);
            this.UpdateProgress += new ProgressEventHandler(SqlMyTunesMCForm_UpdateProgress);

            // Each control's Tag holds the text that App.SetToolTip shows for that control.
            this.checkAllFieldsButton.Tag = "Check All";
            this.uncheckAllFieldsButton.Tag = "Uncheck All";
            this.refreshFieldsButton.Tag = "Refresh the fields list with any field changes you have made in MC since starting SqlMyTunes for MC";
            App.SetToolTip(this.checkAllFieldsButton, false);
            App.SetToolTip(this.uncheckAllFieldsButton, false);
            App.SetToolTip(this.refreshFieldsButton, false);

            this.checkAllTreeButton.Tag = "Check All";
            this.uncheckAllTreeButton.Tag = "Uncheck All";
            this.refreshTreeButton.Tag = "Refresh the tree with any playlist changes you have made in MC since starting SqlMyTunes for MC";
            App.SetToolTip(this.checkAllTreeButton, false);
            App.SetToolTip(this.uncheckAllTreeButton, false);
            App.SetToolTip(this.refreshTreeButton, false);

            this.syncLibraryCheck.Tag = "Export the entire library as well as any selected playlists";
            App.SetToolTip(this.syncLibraryCheck, true);
            this.exportCheck.Tag = "Export this library to SQL";
            App.SetToolTip(this.exportCheck, true);

            //	actions tooltips
            this.addButton.Tag = "Add a new stored procedure to the list of actions";
            this.deleteButton.Tag = "Delete the selected stored procedure from the list of actions";
            this.runSpButton.Tag = "Execute the selected stored procedure immediately without performing an export";
            this.refreshDefaultsButton.Tag = "Remove all the actions from the list and refresh the list with the default actions";
            this.upButton.Tag = "Move the selected action up the list\nActions are executed in the displayed order";
            this.downButton.Tag = "Move the selected action down the list\nActions are executed in the displayed order";
            App.SetToolTip(this.addButton, true);
            App.SetToolTip(this.deleteButton, true);
            App.SetToolTip(this.runSpButton, true);
            App.SetToolTip(this.refreshDefaultsButton, true);
            App.SetToolTip(this.upButton, true);
            App.SetToolTip(this.downButton, true);

            this.libraryCombo.Tag = "Contains a list of all available MC libraries";
            App.SetToolTip(this.libraryCombo, true);

            this.openButton.Tag = "Open the XML log";
            App.SetToolTip(this.openButton, true);

            this.sqlConfigButton.Tag = "Set SQL configuration for this library.";
            App.SetToolTip(this.sqlConfigButton, true);

            // When Settings reports a newer version, the link label turns red and its click
            // handler opens a different page.
            if (Settings.CurrentVersion < Settings.LatestVersion)
            {
                this.evterixLabel.Text = "UPDATE AVAILABLE!";
                this.evterixLabel.LinkColor = System.Drawing.Color.Red;
            }

            // The order matters. FillMCControls fills and selects libraryCombo, and both
            // SetConfigurationState and InitializeActions return early while no library is
            // selected. The combo change raised during filling is ignored because _initialising is
            // still true.
            this.SetControlDefaults();
            this.FillMCControls(true, true, true);
            this.SetConfigurationState();
            this.InitializeActions(true);
            _initialising = false;
        }
        #endregion
        #endregion

        /// <summary>
        /// Overload that does not switch libraries; MC stays on whichever library it has loaded.
        /// </summary>
        private void FillMCControls(bool fillCombo, bool fillFields, bool fillTree)
        {
            this.FillMCControls(fillCombo, fillFields, fillTree, null);
        }

        /// <summary>
        /// Gets the MC automation object, switches MC to libraryName when one is given, then
        /// rebuilds the requested controls from MC data merged with the per-library settings. Every
        /// exception, whether from MC, the registry or a missing dictionary key, lands in the
        /// single catch below. That catch empties the lists and disables the form. The COM object
        /// is released in finally on every path.
        /// </summary>
        private void FillMCControls(bool fillCombo, bool fillFields, bool fillTree, string libraryName)
        {
            MCAutomation mc = null;
            try
            {
                mc = Synchronizer.GetJRMediaCenter();
                // Change library to just-loaded library
                if (libraryName != null)
                {
                    // libraryName must be a key of _libraries, so the combo must already be filled
                    // before any call that passes a name.
                    int index = _libraries[libraryName];
                    Synchronizer.ChangeMCLibrary(mc, index, libraryName);
                }

                if (fillCombo)
                {
                    // The map and the combo are rebuilt together so that each combo position
                    // equals the index stored for that name.
                    _libraries.Clear();
                    libraryCombo.Items.Clear();

                    IMJVersionAutomation mcVersion = mc.GetVersion();

                    Microsoft.Win32.RegistryKey hkcu = Microsoft.Win32.Registry.CurrentUser;
                    // The registry key is read for MC's major version. Each value name under it is
                    // a library name, and each value is a string that is tested below.
                    using (Microsoft.Win32.RegistryKey key = hkcu.OpenSubKey(String.Format(@"Software\J. River\Media Center {0}\Properties\Libraries", mcVersion.Major), false))
                    {
                        // Fill libraryCombo with the list of available libraries.
                        string libraryAuthority = string.Empty;
                        string libraryShare = string.Empty;
                        // libraryAuthority receives the name of the library MC has loaded. The
                        // entry that matches it becomes the selection; when none matches, position
                        // 0 is used.
                        mc.GetLibrary(ref libraryAuthority, ref libraryShare);
                        int ndx = 0;
                        int selected = 0;
                        string v;
                        foreach (string k in key.GetValueNames())
                        {
                            v = (string)key.GetValue(k);
                            // ignore potential libraries
                            if (!v.Contains("localservers_autofind"))
                            {
                                // Listed entries are added to the combo in registry order,
                                // skipping the values filtered out above.
                                libraryCombo.Items.Add(k);
                                if (k == libraryAuthority)
                                {
                                    selected = ndx;
                                }
                                // ndx advances only for listed entries, so skipped values leave no
                                // gaps. For values A, B (skipped) and C, the map is A→0 and C→1.
                                _libraries[k] = ndx++;

                                //	Initialise settings.
                                //	LibraryOptions
                                if (!Settings.LibraryOptions.ContainsKey(k))
                                {
                                    // Every listed library gets an entry in each of the five
                                    // settings dictionaries, so later lookups by the selected name
                                    // find one. Entries that already exist keep their saved
                                    // values.
                                    Settings.LibraryOptions.Add(k, 0);
                                }
                                //	SqlConfigurations
                                if (!Settings.SqlConfigurations.ContainsKey(k))
                                {
                                    Settings.SqlConfigurations.Add(k, new SqlConfiguration());
                                }
                                //	Fields
                                if (!Settings.Fields.ContainsKey(k))
                                {
                                    Settings.Fields.Add(k, Settings.GetDefaultFields());
                                }
                                //	Playlists
                                if (!Settings.Playlists.ContainsKey(k))
                                {
                                    Settings.Playlists.Add(k, new Dictionary<string, PlaylistItem>());
                                }
                                //	Actions
                                if (!Settings.Actions.ContainsKey(k))
                                {
                                    Settings.Actions.Add(k, Settings.GetDefaultActions());
                                }
                            }
                        }
                        // Setting SelectedIndex raises libraryCombo_SelectedIndexChanged, which
                        // returns at once during construction.
                        libraryCombo.SelectedIndex = selected;
                    }
                }

                // Refresh fields and tree according to library selection.
                {
                    // The lists are filled for the library shown in the combo, from that library's
                    // settings. The FieldItem and PlaylistItem objects in those dictionaries are
                    // later edited in place by the check handlers.
                    string currentLibrary = (string)libraryCombo.SelectedItem;
                    
                    // Repainting is held off while both lists are rebuilt, and resumes even when
                    // filling them fails.
                    fieldsView.BeginUpdate();
                    playlistTree.BeginUpdate();
                    try
                    {
                        if (fillFields)
                        {
                            FillFieldsView(mc, Settings.Fields[currentLibrary]);
                        }

                        if (fillTree)
                        {
                            RefreshTree(mc, Settings.Playlists[currentLibrary]);
                        }
                    }
                    finally
                    {
                        fieldsView.EndUpdate();
                        playlistTree.EndUpdate();
                    }

                    // ensure selected nodes are checked
                    foreach (TreeNode tn in GetAllNodes(playlistTree))
                    {
                        // This pass runs even when only the fields were refreshed. Each assignment
                        // raises playlistTree_AfterCheck, which also checks the node's own
                        // children and marks their items selected. GetAllNodes builds its list
                        // before the loop starts, so those changes do not disturb the loop.
                        if (tn.Parent != null && tn.Parent.Checked && !tn.Checked)
                        {
                            tn.Checked = true;
                        }
                    }
                }
            }
            catch (Exception)
            {
                // Start and Settings are disabled as well, since the lists are now empty; the
                // message asks the user to open MC first.
                progressLabel.Text = "An error occurred communicating with MC. Try loading MC manually first.";
                playlistTree.Nodes.Clear();
                fieldsView.Items.Clear();
                actionsTree.Nodes.Clear();
                EnableControls(false);
                goButton.Enabled = false;
                aboutToolStripMenuItem.Enabled = false;
            }
            finally
            {
                if (mc != null)
                {
                    // Releases the COM reference at once instead of waiting for garbage
                    // collection; mc is set to null so it cannot be used again.
                    if (System.Runtime.InteropServices.Marshal.IsComObject(mc))
                        System.Runtime.InteropServices.Marshal.ReleaseComObject(mc);
                    mc = null;
                }
            }
        }

        //--------
        // Methods
        //--------
        #region Methods
        #region Private Methods
        #region _synchronizer_UpdateProgress(ProgressEventArgs)
        private void _synchronizer_UpdateProgress(ProgressEventArgs e)
        {
            // Control.Invoke runs the handler on the thread that owns the form and blocks the
            // caller until it returns. The thread that raised the report therefore waits while
            // each update is applied.
            this.Invoke(this.UpdateProgress, e);
        }
        #endregion

        #region SqlMyTunesMCForm_UpdateProgress(ProgressEventArgs)
        /// <summary>
        /// Handles three kinds of report: a finished run, a library switch during a run, and plain
        /// progress.
        /// </summary>
        private void SqlMyTunesMCForm_UpdateProgress(ProgressEventArgs e)
        {
            if (e.Finished)
            {
                // After a run only the playlist tree is reloaded from MC. SetControlDefaults then
                // restores the Start button and the controls.
                this.FillMCControls(false, false, true);
                this.SetControlDefaults();
                if (e.ResultingXML != null)
                {
                    try
                    {
                        // Clipboard failures are ignored, so a busy clipboard cannot stop the
                        // end-of-run handling.
                        Clipboard.SetText(e.ResultingXML);
                    }
                    catch { }
                }

                switch (e.FinalStatus)
                {
                    // These two statuses come from OnFormClosing, which cancelled a close by the
                    // user or by the system while the sync ran. The close is repeated now that the
                    // run has finished.
                    case StatusEnum.CloseRequest:
                        {
                            this.Close();
                            break;
                        }
                    case StatusEnum.ShutdownRequest:
                        {
                            this.Close();
                            break;
                        }
                    case StatusEnum.FinishingSuccessful:
                        {
                            // Runs only when the command line asked for it and Settings names a
                            // program. Arguments are passed only when they are not empty. Any
                            // failure to start the program is ignored, so the exit below still
                            // happens.
                            if (_executeAfterSync && Settings.ExecuteAfterSync != String.Empty)
                            {
                                try
                                {
                                    if (Settings.ExecuteArguments == String.Empty)
                                    {
                                        Process.Start(Settings.ExecuteAfterSync);
                                    }
                                    else
                                    {
                                        Process.Start(Settings.ExecuteAfterSync, Settings.ExecuteArguments);
                                    }
                                }
                                catch
                                {
                                }
                            }
                            if (_exitAfterSync)
                            {
                                this.Close();
                            }
                            break;
                        }
                    default:
                        break;
                }
            }
            else
            {
                if (e.LibraryChanged)
                {
                    // When the index actually changes, this raises
                    // libraryCombo_SelectedIndexChanged. Because the synchronizer is not Idle,
                    // that handler loads the new library's settings, actions, fields and tree
                    // without changing which controls are enabled.
                    libraryCombo.SelectedIndex = e.LibraryIndex;
                }
                else
                {
                    if (e.ProgressText != String.Empty)
                    {
                        // A Label treats a single ampersand as a mnemonic marker, so each one is
                        // doubled to show it literally: "Rock & Roll" becomes "Rock && Roll".
                        this.progressLabel.Text = e.ProgressText.Replace("&", "&&");
                    }
                    // A negative value in any progress field means "leave this unchanged", so a
                    // report can update only the text, only the range or only the value.
                    if (e.ProgressMin >= 0)
                    {
                        this.progressBar.Minimum = e.ProgressMin;
                    }
                    if (e.ProgressMax >= 0)
                    {
                        this.progressBar.Maximum = e.ProgressMax;
                    }
                    if (e.ProgressValue >= 0)
                    {
                        // The value is clamped to the current range before it is assigned, because
                        // ProgressBar throws for values outside Minimum to Maximum. With a range
                        // of 0 to 100, a value of 120 is shown as 100.
                        if (e.ProgressValue < this.progressBar.Minimum)
                        {
                            this.progressBar.Value = this.progressBar.Minimum;
                        }
                        else if (e.ProgressValue > this.progressBar.Maximum)
                        {
                            this.progressBar.Value = this.progressBar.Maximum;
                        }
                        else
                        {
                            this.progressBar.Value = e.ProgressValue;
                        }
                    }
                }
            }
        }
        #endregion

        //--------------
        // Control Stuff
        //--------------
        #region SetControlDefaults
        private void SetControlDefaults()
        {
            // Restores the idle look: an empty bar, the Start label with image 0 of syncImageList,
            // an enabled button and enabled controls.
            this.progressBar.Value = this.progressBar.Minimum;
            this.goButton.Text = "Start";
            this.goButton.ImageIndex = 0;
            this.goButton.Enabled = true;
            EnableControls(true);
        }
        #endregion

        #region EnableControls
        private void EnableControls(bool enable)
        {
            // The log button is enabled only when enabling and when the log file exists, so it
            // stays off until a run has written the log.
            openButton.Enabled = enable && System.IO.File.Exists(App.LOGFILENAME);

            fieldsGroup.Enabled = enable;
            playlistGroup.Enabled = enable;
            actionsGroup.Enabled = enable;
            actionsTree.Enabled = enable;
            libraryGroup.Enabled = enable;
            // Forces an immediate repaint of the combo after its group's enabled state changes.
            libraryCombo.Refresh();

            // Which action buttons are enabled also depends on the selected action node, so it is
            // worked out again here.
            EnableActionsTreeControls();

            if (_sqlForm != null && !_sqlForm.IsDisposed)
            {
                // Keeps editing in the SQL form in step with the main form while a sync runs.
                _sqlForm.EnableControls(enable);
            }
        }
        #endregion
        #endregion
        #endregion

        #region Event Handlers
        #region OnFormClosing(FormClosingEventArgs)
        /// <summary>
        /// While a sync is not Idle, the close becomes a request to the synchronizer and is
        /// cancelled; the finished report then closes the form again. A Windows shutdown is passed
        /// on as ShutdownRequest, and every other reason as CloseRequest.
        /// </summary>
        protected override void OnFormClosing(FormClosingEventArgs e)
        {
            if (_synchronizer.Running != StatusEnum.Idle)
            {
                switch (e.CloseReason)
                {
                    case CloseReason.WindowsShutDown:
                        {
                            _synchronizer.Running = StatusEnum.ShutdownRequest;
                            break;
                        }
                    default:
                        {
                            _synchronizer.Running = StatusEnum.CloseRequest;
                            break;
                        }
                }
                e.Cancel = true;
            }

            // The window size is saved on every close attempt, including one cancelled above.
            Settings.Save(this.Height, this.Width);

            // The base call raises FormClosing, so SqlMyTunesMCForm_FormClosing sees the Cancel
            // value set above.
            base.OnFormClosing(e);
        }
        #endregion

        private void goButton_Click(object sender, EventArgs e)
        {
                // Disabled first to block a second click. StartOrStopSync enables it again only
                // when it starts a run; after a stop request it stays off until the finished
                // report calls SetControlDefaults.
                this.goButton.Enabled = false;
				StartOrStopSync(false);
        }

        /// <summary>
        /// Starts a sync when the synchronizer is Idle, or asks a running one to stop. In any other
        /// status, such as a stop already requested, it does nothing. With selectedSpOnly, the run
        /// covers only the selected library, and at most the selected action when that action's
        /// type may run on its own.
        /// </summary>
        private void StartOrStopSync(bool selectedSpOnly)
        {
            StatusEnum status;
            if ((status = _synchronizer.Running) == StatusEnum.Idle)
            {
                EnableControls(false);
                Dictionary<string, int> libs;
                List<ActionItem> onlyTheseActions = null;
                if (selectedSpOnly)
                {
                    // The one-entry dictionary keeps the library's real index: "Main" at position
                    // 2 maps to 2, not to 0.
                    libs = new Dictionary<string, int>();
                    string lib = (string)libraryCombo.SelectedItem;
                    int selection = _libraries[lib];
                    libs.Add(lib, selection);

                    List<ActionItem> actions = Settings.Actions[(string)libraryCombo.SelectedItem];
                    // In this branch the list is never null; it stays empty unless an action of
                    // one of the two runnable types is selected. A full sync passes null instead.
                    onlyTheseActions = new List<ActionItem>();
                    if (actionsTree.SelectedNode != null && actionsTree.SelectedNode.Tag != null)
                    {
                        ActionItem selectedAction = (ActionItem)actionsTree.SelectedNode.Tag;
                        if (selectedAction.Type == ActionTypeEnum.UpdatesToLibrary || selectedAction.Type == ActionTypeEnum.PlaylistManagement)
                        {
                            onlyTheseActions.Add(selectedAction);
                        }
                    }
                }
                else
                {
                    // The form's own dictionary object is passed, not a copy.
                    libs = _libraries;
                }
                _synchronizer.Start(App.LOGFILENAME, libs, onlyTheseActions);
                goButton.Text = "Stop";
                goButton.ImageIndex = 1;
                this.goButton.Enabled = true;
            }
            else if (status == StatusEnum.Running)
            {
                // Only a flag is set here; the run stops on its own schedule and reports through
                // the finished event.
                _synchronizer.Running = StatusEnum.StopRequest;
            }
        }
        private void aboutToolStripMenuItem_Click(object sender, EventArgs e)
        {
            // The About box is told whether a sync is currently running.
            AboutBox about = new AboutBox(_synchronizer.Running == StatusEnum.Running);
            about.ShowDialog(this);
        }

        #region openButton_Click(Object,EventArgs)
        private void openButton_Click(object sender, System.EventArgs e)
        {
            try
            {
                // Starting the log file's path opens it in the program associated with its file
                // type.
                Process.Start(App.LOGFILENAME);
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message, AboutBox.AssemblyTitle);
            }
        }
        #endregion

        #region FillFieldsView(MCAutomation)
        /// <summary>
        /// Adds one row per field that MC reports. A known name reuses the saved FieldItem, and an
        /// unknown name gets a new default FieldItem that is added to the settings. Saved items for
        /// fields MC no longer reports stay in the dictionary but get no row. Each row's Tag is the
        /// settings object itself, so fieldsView_ItemChecked and the field menu edit the settings
        /// directly.
        /// </summary>
        private void FillFieldsView(MCAutomation mc, Dictionary<string, FieldItem> fields)
        {
            fieldsView.Items.Clear();
            IMJFieldsAutomation mcFields = mc.GetFields();
            for (int i = 0, c = mcFields.GetNumberFields(); i < c; i++)
            {
                IMJFieldAutomation mcField = mcFields.GetField(i);
                FieldItem fieldItem;
                string fieldName = mcField.GetName(false);
                if (!fields.TryGetValue(fieldName, out fieldItem))
                {
                    fieldItem = new FieldItem();
                    fieldItem.Name = fieldName;
                    fields.Add(fieldName, fieldItem);
                }

                ListViewItem view = new ListViewItem();
                view.Text = fieldItem.Name;
                view.Tag = fieldItem;
                view.Checked = fieldItem.Selected;
                // The ListView sorts in ascending order, so rows appear by field name rather than
                // in the order MC returns them.
                fieldsView.Items.Add(view);
            }
        }
        #endregion

        #region RefreshTree(MCAutomation)
        private void RefreshTree(MCAutomation mc, Dictionary<string, PlaylistItem> playlists)
        {
            // Fills the tree, then checks every unchecked child of a checked node.
            FillTree(mc, playlists);
            // ensure selected nodes are checked
            foreach (TreeNode tn in GetAllNodes(playlistTree))
            {
                if (tn.Parent != null && tn.Parent.Checked && !tn.Checked)
                {
                    tn.Checked = true;
                }
            }
        }
        #endregion

        /// <summary>
        /// Rebuilds the playlist tree from MC's playlists and the saved PlaylistItem for each path,
        /// adding items for new paths to the settings. Paths are sorted, so a group such as "Rock"
        /// comes before "Rock\Live". Items are split into groups, nested playlists, special
        /// playlists and top-level playlists, and are added in that order. Group nodes therefore
        /// already exist, with their own image and item, before the playlists placed under them.
        /// </summary>
        private void FillTree(MCAutomation mc, Dictionary<string, PlaylistItem> playlists)
        {
            Dictionary<string, IMJPlaylistAutomation> mcPlaylists = Synchronizer.GetMCPlaylists(mc, true);

            List<string> mcKeys = new List<string>(mcPlaylists.Keys);
            mcKeys.Sort();

            List<PlaylistItem> folders = new List<PlaylistItem>();
            List<PlaylistItem> subPlaylists = new List<PlaylistItem>();
            List<PlaylistItem> specialPlaylists = new List<PlaylistItem>();
            List<PlaylistItem> rootPlaylists = new List<PlaylistItem>();

            PlaylistItem p = null;

            foreach (string path in mcKeys)
            {
                IMJPlaylistAutomation mcPlaylist = mcPlaylists[path];
                p = null;
                try
                {
                    // A missing key throws; the catch then creates a new item for that path and
                    // stores it.
                    p = playlists[path];
                }
                catch
                {
                    p = new PlaylistItem();
                    p.Path = path;
                    playlists.Add(p.Path, p);
                }

                // The type stays UNDEFINED when "Type" is missing or not numeric. Such an item falls
                // through to the inner default case, is put in no list, and is not shown.
                MC.PLAYLIST_TYPES type = MC.PLAYLIST_TYPES.UNDEFINED;
                try { type = (MC.PLAYLIST_TYPES)Int32.Parse(mcPlaylist.Get("Type")); }
                catch { }

                // The four fixed negative IDs are treated as special, whatever their type.
                switch (mcPlaylist.GetID())
                {
                    case -1004:
                    case -1003:
                    case -1002:
                    case -1001:
                        {
                            specialPlaylists.Add(p);
                            break;
                        }
                    default:
                        {
                            switch (type)
                            {
                                case MC.PLAYLIST_TYPES.PLAYLIST_GROUP:
                                    {
                                        p.Folder = true;
                                        folders.Add(p);
                                        break;
                                    }
                                case MC.PLAYLIST_TYPES.SMARTLIST:
                                case MC.PLAYLIST_TYPES.PLAYLIST:
                                    {
                                        if (type == MC.PLAYLIST_TYPES.SMARTLIST)
                                        {
                                            p.Smart = true;
                                        }
                                        // A backslash in the path marks a playlist that sits
                                        // inside a group.
                                        if (path.IndexOf('\\') >= 0)
                                        {
                                            subPlaylists.Add(p);
                                        }
                                        else
                                        {
                                            rootPlaylists.Add(p);
                                        }
                                        break;
                                    }
                                default:
                                    {
                                        break;
                                    }
                            }
                            break;
                        }
                }
            }

            // This order decides which item a shared path level receives, because
            // AddPlaylistToTree creates a missing level from the first playlist that needs it.
            List<PlaylistItem> mcLists = new List<PlaylistItem>();
            mcLists.AddRange(folders);
            mcLists.AddRange(subPlaylists);
            mcLists.AddRange(specialPlaylists);
            mcLists.AddRange(rootPlaylists);

            // Only the nodes are discarded; the PlaylistItem objects stay in the settings and are
            // reattached below.
            playlistTree.Nodes.Clear();

            // The root uses image 0 and the key "\*", which is also the parent path of every
            // top-level item.
            TreeNode root = new TreeNode("All", 0, 0);
            root.Name = "\\*";
            p = null;
            try
            {
                p = playlists[root.Name];
            }
            catch
            {
                p = new PlaylistItem();
                p.Path = root.Name;
                playlists.Add(p.Path, p);
            }
            // The Root flag lets the tree's context menu open on this node.
            p.Root = true;
            root.Checked = p.Selected;
            root.Tag = p;
            playlistTree.Nodes.Add(root);

            string parentPath;
            PlaylistItem parent;
            foreach (PlaylistItem mcl in mcLists)
            {
                // The parent path is everything before the last backslash. "Rock\Live" gives
                // "Rock", and a path with no backslash gives the root key.
                int ndxParent = mcl.Path.LastIndexOf('\\');
                if (ndxParent >= 0)
                {
                    parentPath = mcl.Path.Remove(ndxParent);
                }
                else
                {
                    parentPath = root.Name;
                }
                // The parent path must be a key of playlists; the loop above stored every MC path,
                // and the root was added separately. A selected parent makes its child selected,
                // and because sorted groups come first, selection passes down each level. With
                // "Rock" selected, "Rock\Live" and then "Rock\Live\2001" become selected.
                parent = playlists[parentPath];
                if (parent.Selected)
                {
                    mcl.Selected = true;
                }
                AddPlaylistToTree(mcl, mcPlaylists, root);
            }

            // The whole tree is expanded and scrolled back to the top.
            playlistTree.ExpandAll();
            playlistTree.TopNode = root;
        }

        /// <summary>
        /// Picks the image from the playlist's ID or type, then walks its path one level at a time
        /// from the root. A child whose text matches a level is reused, and any missing level is
        /// created. Every node created here takes this playlist's image, path, check state and
        /// item, including levels above the last one. For "Rock\Live", an existing "Rock" node is
        /// reused and only "Live" is created.
        /// </summary>
        private void AddPlaylistToTree(PlaylistItem pl, Dictionary<string, IMJPlaylistAutomation> mcPlaylists, TreeNode root)
        {
            IMJPlaylistAutomation mcPlaylist = mcPlaylists[pl.Path];
            MC.PLAYLIST_TYPES type = MC.PLAYLIST_TYPES.UNDEFINED;
            try { type = (MC.PLAYLIST_TYPES)Int32.Parse(mcPlaylist.Get("Type")); }
            catch { }

            int image;
            // Image indexes follow treeImageList; any type other than the three known ones gets
            // image 0.
            switch (mcPlaylist.GetID())
            {
                case -1004:
                case -1003:
                    {
                        image = 4;
                        break;
                    }
                case -1002:
                    {
                        image = 5;
                        break;
                    }
                case -1001:
                    {
                        image = 2;
                        break;
                    }
                default:
                    {
                        switch (type)
                        {
                            case MC.PLAYLIST_TYPES.PLAYLIST_GROUP:
                                {
                                    image = 1;
                                    break;
                                }
                            case MC.PLAYLIST_TYPES.PLAYLIST:
                                {
                                    image = 2;
                                    break;
                                }
                            case MC.PLAYLIST_TYPES.SMARTLIST:
                                {
                                    image = 3;
                                    break;
                                }
                            default:
                                {
                                    image = 0;
                                    break;
                                }
                        }
                        break;
                    }
            }

            string[] levels = pl.Path.Split('\\');

            TreeNode parent = root;
            if (levels != null)
            {
                // An empty path splits into one empty string and adds nothing.
                if (levels.Length > 1 || levels[0] != String.Empty)
                {
                    foreach (string level in levels)
                    {
                        bool found = false;
                        foreach (TreeNode node in parent.Nodes)
                        {
                            // Matching is by node text, so the first child with the same name is
                            // reused.
                            if (node.Text == level)
                            {
                                found = true;
                                parent = node;
                                break;
                            }
                        }

                        if (!found)
                        {
                            TreeNode levelNode = new TreeNode(level, image, image);
                            levelNode.Name = pl.Path;
                            levelNode.Checked = pl.Selected;
                            levelNode.Tag = pl;
                            parent.Nodes.Add(levelNode);
                            parent = levelNode;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Returns every node of the tree in depth-first pre-order, with each parent before its
        /// children. The list is a snapshot, so callers may change check states while looping over
        /// it.
        /// </summary>
        private static List<TreeNode> GetAllNodes(TreeView tv)
        {
            List<TreeNode> allNodes = new List<TreeNode>();

            foreach (TreeNode tn in tv.Nodes)
            {
                allNodes.Add(tn);
                allNodes.AddRange(GetAllChildNodes(tn));
            }

            return allNodes;
        }

        /// <summary>
        /// The same pre-order walk over the descendants of one node, without the node itself.
        /// </summary>
        private static List<TreeNode> GetAllChildNodes(TreeNode tn)
        {
            List<TreeNode> childNodes = new List<TreeNode>();

            foreach (TreeNode tn1 in tn.Nodes)
            {
                childNodes.Add(tn1);
                childNodes.AddRange(GetAllChildNodes(tn1));
            }

            return childNodes;
        }

        #region refreshTreeButton_Click(Object, EventArgs)
        private void refreshTreeButton_Click(object sender, EventArgs e)
        {
            // Rebuilds only the tree for the selected library; MC stays on the library it has
            // loaded.
            this.FillMCControls(false, false, true);
        }
        #endregion

        #region playlistTree_AfterCheck(Object, TreeViewEventArgs)
        /// <summary>
        /// Keeps the PlaylistItem in step with the check box and applies two rules. Checking a node
        /// checks its direct children, and their own AfterCheck events carry this down the whole
        /// branch. Unchecking a node unchecks its parent, which in turn unchecks its own parent, up
        /// to the root; siblings keep their state. With "All" and "Rock\Live" checked, unchecking
        /// "Live" also unchecks "Rock" and "All".
        /// </summary>
        private void playlistTree_AfterCheck(object sender, TreeViewEventArgs e)
        {
            PlaylistItem pl = (PlaylistItem)e.Node.Tag;

            pl.Selected = e.Node.Checked;

            if (e.Node.Checked)
            {
                foreach (TreeNode tn1 in e.Node.Nodes)
                {
                    tn1.Checked = e.Node.Checked;
                    pl = (PlaylistItem)tn1.Tag;
                    pl.Selected = true;
                }
            }
            else
            {
                if (e.Node.Parent != null && !e.Node.Checked && e.Node.Parent.Checked)
                {
                    e.Node.Parent.Checked = false;
                    pl = (PlaylistItem)e.Node.Parent.Tag;
                    pl.Selected = false;
                }
            }
        }
        #endregion

        #region checkAllTreeButton_Click(Object, EventArgs)
        private void checkAllTreeButton_Click(object sender, EventArgs e)
        {
            foreach (TreeNode tn in GetAllNodes(playlistTree))
            {
                // Each assignment raises playlistTree_AfterCheck, so every PlaylistItem is marked
                // selected as well.
                tn.Checked = true;
            }
        }
        #endregion

        #region uncheckAllTreeButton_Click(Object, EventArgs)
        private void uncheckAllTreeButton_Click(object sender, EventArgs e)
        {
            foreach (TreeNode tn in GetAllNodes(playlistTree))
            {
                // Through playlistTree_AfterCheck, each item's selection is cleared too.
                tn.Checked = false;
            }
        }
        #endregion

        private void playlistTree_NodeMouseClick(object sender, TreeNodeMouseClickEventArgs e)
        {
            if (e.Button == MouseButtons.Right)
            {
                // A right-click selects the node under the mouse, so the context menu acts on that
                // node.
                playlistTree.SelectedNode = e.Node;
            }
        }

        /// <summary>
        /// The menu opens only for the root or a group node. It is cancelled when nothing is
        /// selected or the node is a plain playlist.
        /// </summary>
        private void treeContextMenu_Opening(object sender, CancelEventArgs e)
        {
            TreeNode tn = playlistTree.SelectedNode;
            if (playlistTree.SelectedNode == null)
            {
                e.Cancel = true;
                return;
            }

            PlaylistItem pl = (PlaylistItem)tn.Tag;

            if (pl.Root || pl.Folder)
            {
                this.deselectAllMenuItem.Enabled = true;
                this.deselectAllMenuItem.Visible = true;
            }
            else
            {
                e.Cancel = true;
            }
        }

        /// <summary>
        /// Unchecks the selected node and every node below it, and clears each item's selection.
        /// Unchecking the first node also unchecks its ancestors through playlistTree_AfterCheck.
        /// </summary>
        private void deselectAllMenuItem_Click(object sender, EventArgs e)
        {
            TreeNode tn = playlistTree.SelectedNode;
            if (playlistTree.SelectedNode == null)
            {
                return;
            }

            tn.Checked = false;

            PlaylistItem pl = (PlaylistItem)tn.Tag;
            pl.Selected = false;

            foreach (TreeNode childNode in GetAllChildNodes(tn))
            {
                childNode.Checked = false;
                pl = (PlaylistItem)childNode.Tag;
                pl.Selected = false;
            }
        }

        #region checkAllFieldsButton_Click(Object,EventArgs)
        private void checkAllFieldsButton_Click(object sender, EventArgs e)
        {
            foreach (ListViewItem lv in fieldsView.Items)
            {
                // Each assignment raises fieldsView_ItemChecked, which copies the state into the
                // FieldItem.
                lv.Checked = true;
            }
        }
        #endregion

        #region uncheckAllFieldsButton_Click(Object,EventArgs)
        private void uncheckAllFieldsButton_Click(object sender, EventArgs e)
        {
            foreach (ListViewItem lv in fieldsView.Items)
            {
                lv.Checked = false;
            }
        }
        #endregion

        #region refreshFieldsButton_Click(Object,EventArgs)
        private void refreshFieldsButton_Click(object sender, EventArgs e)
        {
            // Rebuilds only the field list, keeping saved choices by field name and adding fields
            // that are new in MC.
            this.FillMCControls(false, true, false);
        }
        #endregion

        /// <summary>
        /// Reloads everything for the newly selected library: the check boxes and SQL form, the
        /// actions, then the fields and tree, with MC switched to that library. During a sync the
        /// synchronizer made the switch itself, so control states are left alone. When idle, the
        /// controls are disabled and a loading message is shown during the reload, and both are
        /// restored afterwards.
        /// </summary>
        private void libraryCombo_SelectedIndexChanged(object sender, EventArgs e)
        {
            if (_initialising)
            {
                return;
            }

            if (_synchronizer.Running != StatusEnum.Idle)
            {
                this.SetConfigurationState();
                this.InitializeActions(true);
                this.FillMCControls(false, true, true, (string)libraryCombo.SelectedItem);
            }
            else
            {
                string displayedProgText = this.progressLabel.Text;
                this.progressLabel.Text = "Loading library...";
                this.goButton.Enabled = false;
                EnableControls(false);

                this.SetConfigurationState();
                this.InitializeActions(true);
                this.FillMCControls(false, true, true, (string)libraryCombo.SelectedItem);

                EnableControls(true);
                this.goButton.Enabled = true;
                this.progressLabel.Text = displayedProgText;
            }
        }

        /// <summary>
        /// Shows the selected library's saved options. Bit 1 of LibraryOptions drives the export
        /// box and bit 2 the whole-library box, so a value of 3 checks both boxes and 2 checks only
        /// the second. Setting the boxes raises their handlers, which write the same bits back.
        /// </summary>
        private void SetConfigurationState()
        {
            if (libraryCombo.SelectedIndex < 0)
            {
                return;
            }
            
            string lib = (string)libraryCombo.SelectedItem;
            ulong options = Settings.LibraryOptions[lib];
            this.exportCheck.Checked = (options & 1ul) != 0;
            this.syncLibraryCheck.Checked = (options & 2ul) != 0;

            if (this._sqlForm != null && !this._sqlForm.IsDisposed)
            {
                SqlConfiguration configurationFromSettings = Settings.SqlConfigurations[lib];
                this._sqlForm.SetControls(lib,
                                          configurationFromSettings.Type,
                                          configurationFromSettings.Server,
                                          configurationFromSettings.Database,
                                          configurationFromSettings.UserID,
                                          configurationFromSettings.Password,
                                          configurationFromSettings.UseWindowsAuthentication);
            }
        }

        private void fieldsView_ItemChecked(object sender, ItemCheckedEventArgs e)
        {
            FieldItem fi = (FieldItem)e.Item.Tag;
            // The row's Tag is the FieldItem from the settings, so the choice is saved directly.
            fi.Selected = e.Item.Checked;
        }

        /// <summary>
        /// The menu opens only when exactly one field row is selected. The combo positions below
        /// must follow the designer order VarChar, Int, Float, Bit, DateTime.
        /// </summary>
        private void fieldMenuStrip_Opening(object sender, CancelEventArgs e)
        {
            if (this.fieldsView.SelectedItems.Count != 1)
            {
                e.Cancel = true;
                return;
            }
            ListViewItem lvi = fieldsView.SelectedItems[0];
            FieldItem fi = (FieldItem)lvi.Tag;
            allowNullsMenuItem.Checked = fi.AllowNULL;
            switch (fi.Type)
            {
                case FieldTypeEnum.VarChar:
                    {
                        fieldTypeComboBox.SelectedIndex = 0;
                        break;
                    }
                case FieldTypeEnum.Int:
                    {
                        this.fieldTypeComboBox.SelectedIndex = 1;
                        break;
                    }
                case FieldTypeEnum.Float:
                    {
                        this.fieldTypeComboBox.SelectedIndex = 2;
                        break;
                    }
                case FieldTypeEnum.Bit:
                    {
                        this.fieldTypeComboBox.SelectedIndex = 3;
                        break;
                    }
                case FieldTypeEnum.DateTime:
                    {
                        this.fieldTypeComboBox.SelectedIndex = 4;
                        break;
                    }
                default:
                    break;
            }
        }

        private void closeMenuItem_Click(object sender, EventArgs e)
        {
            fieldMenuStrip.Close();
        }

        /// <summary>
        /// Writes the chosen type into the selected field's settings item, using the same position
        /// order as fieldMenuStrip_Opening.
        /// </summary>
        private void fieldTypeComboBox_SelectedIndexChanged(object sender, EventArgs e)
        {
            if (this.fieldsView.SelectedItems.Count != 1)
            {
                return;
            }
            ListViewItem lvi = fieldsView.SelectedItems[0];
            FieldItem fi = (FieldItem)lvi.Tag;
            switch (fieldTypeComboBox.SelectedIndex)
            {
                case 0:
                    {
                        fi.Type = FieldTypeEnum.VarChar;
                        break;
                    }
                case 1:
                    {
                        fi.Type = FieldTypeEnum.Int;
                        break;
                    }
                case 2:
                    {
                        fi.Type = FieldTypeEnum.Float;
                        break;
                    }
                case 3:
                    {
                        fi.Type = FieldTypeEnum.Bit;
                        break;
                    }
                case 4:
                    {
                        fi.Type = FieldTypeEnum.DateTime;
                        break;
                    }
                default:
                    break;
            }
            fieldMenuStrip.Close();
        }

        private void allowNullsMenuItem_Click(object sender, EventArgs e)
        {
            if (this.fieldsView.SelectedItems.Count != 1)
            {
                return;
            }
            ListViewItem lvi = fieldsView.SelectedItems[0];
            FieldItem fi = (FieldItem)lvi.Tag;
            // CheckOnClick has already flipped the item when Click fires, so its new state is what
            // gets stored.
            fi.AllowNULL = allowNullsMenuItem.Checked;
        }

        #region syncLibraryCheck_CheckedChanged(Object, EventArgs)
        private void syncLibraryCheck_CheckedChanged(object sender, EventArgs e)
        {
            if (this.syncLibraryCheck.Checked)
            {
                // Bit 2 is the whole-library flag in LibraryOptions for the selected library.
                Settings.LibraryOptions[(string)libraryCombo.SelectedItem] |= 2ul;
            }
            else
            {
                // Setting the bit and then toggling it clears it whatever its earlier state: 3
                // becomes 3 and then 1, and 1 becomes 3 and then 1.
                Settings.LibraryOptions[(string)libraryCombo.SelectedItem] |= 2ul;
                Settings.LibraryOptions[(string)libraryCombo.SelectedItem] ^= 2ul;
            }
        }
        #endregion

        #region exportCheck_CheckedChanged(Object, EventArgs)
        private void exportCheck_CheckedChanged(object sender, EventArgs e)
        {
            if (this.exportCheck.Checked)
            {
                // Bit 1 is the export flag.
                Settings.LibraryOptions[(string)libraryCombo.SelectedItem] |= 1ul;
            }
            else
            {
                // The same set-then-toggle clears bit 1: 3 becomes 2, and 2 becomes 3 and then 2.
                Settings.LibraryOptions[(string)libraryCombo.SelectedItem] |= 1ul;
                Settings.LibraryOptions[(string)libraryCombo.SelectedItem] ^= 1ul;
            }
        }
        #endregion

		/// <summary>
		/// Adds a new, empty, enabled action to the selected category, or to the category of the
		/// selected action, and opens its name for editing. The action goes to the end of the
		/// settings list and its node to the end of its category, so the order within each category
		/// matches the list.
		/// </summary>
		private void addButton_Click(object sender, EventArgs e)
		{
            if (libraryCombo.SelectedIndex < 0)
            {
                return;
            }
            if (actionsTree.SelectedNode == null)
            {
                return;
            }

            string currentLibrary = (string)libraryCombo.SelectedItem;

			List<ActionItem> actions = Settings.Actions[currentLibrary];

            ActionItem ai = new ActionItem();
			// Set as enabled by default
			ai.Selected = true;
            ai.StoredProcedureName = "";
			
			TreeNode parentTn = actionsTree.SelectedNode;
			// Category nodes have no Tag, so a selected action node is replaced by its category.
			if (parentTn.Tag != null)
			{
				parentTn = parentTn.Parent;
			}
			if (parentTn == null)
			{
				return;
			}
			
			// A category node's Name is the enum name set in InitializeActions, so it parses back
			// to the action type.
			ai.Type = (ActionTypeEnum)Enum.Parse(typeof(ActionTypeEnum), parentTn.Name);
			actions.Add(ai);

			TreeNode tn = new TreeNode();
			tn.NodeFont = new Font(this.actionsTree.Font, FontStyle.Regular);
			tn.Text = ai.StoredProcedureName;
			tn.ImageIndex = 5;
			tn.SelectedImageIndex = 5;
			tn.Tag = ai;
			tn.Checked = true;
			parentTn.Nodes.Add(tn);
			parentTn.Expand();
			// If the name is left empty, actionsTree_AfterLabelEdit removes the action again.
			tn.BeginEdit();
		}

		/// <summary>
		/// Removes the selected action from both the settings list and the tree; category nodes
		/// cannot be deleted.
		/// </summary>
		private void deleteButton_Click(object sender, EventArgs e)
		{
            if (libraryCombo.SelectedIndex < 0)
            {
                return;
            }
            if (actionsTree.SelectedNode == null || actionsTree.SelectedNode.Tag == null)
            {
                return;
            }

            string currentLibrary = (string)libraryCombo.SelectedItem;

			List<ActionItem> actions = Settings.Actions[currentLibrary];

			TreeNode tn = actionsTree.SelectedNode;
			// If it's the last node, uncheck the parent of the node.
			if (tn.Parent != null && tn.Parent.Nodes.Count == 1)
			{
				// Unchecking raises actionsTree_AfterCheck, which clears the action's Selected
				// flag and unchecks the category before the node goes.
				tn.Checked = false;
			}
			ActionItem ai = (ActionItem)tn.Tag;
			actions.Remove(ai);
			tn.Remove();
		}

		/// <summary>
		/// Moves the selected action one place up among its siblings, and moves it in the settings
		/// list to just before the sibling it passed. With the list [A, X, B], where X belongs to
		/// another category, moving B up gives the tree order B, A and the list [B, A, X].
		/// </summary>
		private void upButton_Click(object sender, EventArgs e)
		{
            if (libraryCombo.SelectedIndex < 0)
            {
                return;
            }
            if (actionsTree.SelectedNode == null || actionsTree.SelectedNode.Tag == null)
            {
                return;
            }

            string currentLibrary = (string)libraryCombo.SelectedItem;

			List<ActionItem> actions = Settings.Actions[currentLibrary];

			TreeNode removeTn = actionsTree.SelectedNode;
			if (removeTn == null)
			{
				return;
			}
			TreeNode parentTn = removeTn.Parent;
			if (parentTn == null)
			{
				return;
			}
			ActionItem ai = (ActionItem)removeTn.Tag;
			
			// i counts positions within parentTn only. The actions list holds the items of every
			// category in one sequence, so j below is the position of the sibling that is passed.
			int i = removeTn.Index - 1;
			// The first action in a category cannot move up.
			if (i < 0)
			{
				return;
			}
			
			removeTn.Remove();
			parentTn.Nodes.Insert(i, removeTn);
			
			int j = actions.IndexOf((ActionItem)removeTn.NextNode.Tag);
			if (j < 0)
			{
				return;
			}
			actions.Remove(ai);
			actions.Insert(j, ai);

			// Reselecting keeps the moved node highlighted and refreshes the buttons through
			// AfterSelect.
			actionsTree.SelectedNode = removeTn;
		}

		/// <summary>
		/// Moves the selected action one place down. With the list [A, X, B] and A moved below B, j
		/// is 2; removing A gives [X, B], and inserting at 2 gives [X, B, A].
		/// </summary>
		private void downButton_Click(object sender, EventArgs e)
		{
            if (libraryCombo.SelectedIndex < 0)
            {
                return;
            }
            if (actionsTree.SelectedNode == null || actionsTree.SelectedNode.Tag == null)
            {
                return;
            }

            string currentLibrary = (string)libraryCombo.SelectedItem;

			List<ActionItem> actions = Settings.Actions[currentLibrary];
			
			TreeNode removeTn = actionsTree.SelectedNode;
			if (removeTn == null)
			{
				return;
			}
			TreeNode parentTn = removeTn.Parent;
			if (parentTn == null)
			{
				return;
			}
			ActionItem ai = (ActionItem)removeTn.Tag;

			int i = removeTn.Index + 1;
			// The last action in a category cannot move down.
			if (i >= parentTn.Nodes.Count)
			{
				return;
			}

			removeTn.Remove();
			parentTn.Nodes.Insert(i, removeTn);

			// The same remove-then-insert shift applies to the settings list: the item lands just
			// after the sibling that it passes, whatever other categories lie between them.
			int j = actions.IndexOf((ActionItem)removeTn.PrevNode.Tag);
			if (j < 0)
			{
				return;
			}
			actions.Remove(ai);
			actions.Insert(j, ai);

			actionsTree.SelectedNode = removeTn;
        }

		/// <summary>
		/// When populate is true, rebuilds the actions tree for the selected library; with false,
		/// or with no library selected, it does nothing. Seven bold category nodes are created,
		/// each named after its ActionTypeEnum value. Every saved action is placed under its
		/// category in list order; an action of any other type gets no node.
		/// </summary>
		public void InitializeActions(bool populate)
		{
            if (libraryCombo.SelectedIndex < 0)
            {
                return;
            }

            string currentLibrary = (string)libraryCombo.SelectedItem;

            if (populate)
            {
                this.actionsTree.Nodes.Clear();
                TreeNode tnSetup = new TreeNode();
                tnSetup.NodeFont = new Font(this.Font, FontStyle.Bold);
                tnSetup.Checked = false;
                tnSetup.Text = "Setup";
                tnSetup.Name = ActionTypeEnum.Setup.ToString();
                tnSetup.ImageIndex = 0;
                tnSetup.SelectedImageIndex = 0;
                tnSetup.Tag = null;
                this.actionsTree.Nodes.Add(tnSetup);
                TreeNode tnInsertFile = new TreeNode();
                tnInsertFile.NodeFont = new Font(this.Font, FontStyle.Bold);
                tnInsertFile.Checked = false;
                tnInsertFile.Text = "Insert file";
                tnInsertFile.Name = ActionTypeEnum.InsertFile.ToString();
                tnInsertFile.ImageIndex = 2;
                tnInsertFile.SelectedImageIndex = 2;
                tnInsertFile.Tag = null;
                this.actionsTree.Nodes.Add(tnInsertFile);
                TreeNode tnInsertPlaylist = new TreeNode();
                tnInsertPlaylist.NodeFont = new Font(this.Font, FontStyle.Bold);
                tnInsertPlaylist.Checked = false;
                tnInsertPlaylist.Text = "Insert playlist";
                tnInsertPlaylist.Name = ActionTypeEnum.InsertPlaylist.ToString();
                tnInsertPlaylist.ImageIndex = 2;
                tnInsertPlaylist.SelectedImageIndex = 2;
                tnInsertPlaylist.Tag = null;
                this.actionsTree.Nodes.Add(tnInsertPlaylist);
                TreeNode tnInsertPlaylistFile = new TreeNode();
                tnInsertPlaylistFile.NodeFont = new Font(this.Font, FontStyle.Bold);
                tnInsertPlaylistFile.Checked = false;
                tnInsertPlaylistFile.Text = "Insert playlist file";
                tnInsertPlaylistFile.Name = ActionTypeEnum.InsertPlaylistFile.ToString();
                tnInsertPlaylistFile.ImageIndex = 2;
                tnInsertPlaylistFile.SelectedImageIndex = 2;
                tnInsertPlaylistFile.Tag = null;
                this.actionsTree.Nodes.Add(tnInsertPlaylistFile);
                TreeNode tnFinalize = new TreeNode();
                tnFinalize.NodeFont = new Font(this.Font, FontStyle.Bold);
                tnFinalize.Checked = false;
                tnFinalize.Text = "Finalize";
                tnFinalize.Name = ActionTypeEnum.Finalize.ToString();
                tnFinalize.ImageIndex = 1;
                tnFinalize.SelectedImageIndex = 1;
                tnFinalize.Tag = null;
                this.actionsTree.Nodes.Add(tnFinalize);
                TreeNode tnRetrieveUpdates = new TreeNode();
                tnRetrieveUpdates.NodeFont = new Font(this.Font, FontStyle.Bold);
                tnRetrieveUpdates.Checked = false;
                tnRetrieveUpdates.Text = "Updates";
                tnRetrieveUpdates.Name = ActionTypeEnum.UpdatesToLibrary.ToString();
                tnRetrieveUpdates.ImageIndex = 4;
                tnRetrieveUpdates.SelectedImageIndex = 4;
                tnRetrieveUpdates.Tag = null;
                this.actionsTree.Nodes.Add(tnRetrieveUpdates);
                TreeNode tnPlaylistManagement = new TreeNode();
                tnPlaylistManagement.NodeFont = new Font(this.Font, FontStyle.Bold);
                tnPlaylistManagement.Checked = false;
                tnPlaylistManagement.Text = "Playlists";
                tnPlaylistManagement.Name = ActionTypeEnum.PlaylistManagement.ToString();
                tnPlaylistManagement.ImageIndex = 3;
                tnPlaylistManagement.SelectedImageIndex = 3;
                tnPlaylistManagement.Tag = null;
                this.actionsTree.Nodes.Add(tnPlaylistManagement);

                // fill with actions from list
                List<ActionItem> actions = Settings.Actions[currentLibrary];
                foreach (ActionItem ai in actions)
                {
                    TreeNode tn = new TreeNode();
                    tn.NodeFont = new Font(this.actionsTree.Font, FontStyle.Regular);
                    tn.Text = ai.StoredProcedureName;
                    tn.ImageIndex = 5;
                    tn.SelectedImageIndex = 5;
                    tn.Tag = ai;

                    switch (ai.Type)
                    {
                        case ActionTypeEnum.Setup: { tnSetup.Nodes.Add(tn); break; }
                        case ActionTypeEnum.InsertFile: { tnInsertFile.Nodes.Add(tn); break; }
                        case ActionTypeEnum.InsertPlaylist: { tnInsertPlaylist.Nodes.Add(tn); break; }
                        case ActionTypeEnum.InsertPlaylistFile: { tnInsertPlaylistFile.Nodes.Add(tn); break; }
                        case ActionTypeEnum.Finalize: { tnFinalize.Nodes.Add(tn); break; }
                        case ActionTypeEnum.UpdatesToLibrary: { tnRetrieveUpdates.Nodes.Add(tn); break; }
                        case ActionTypeEnum.PlaylistManagement: { tnPlaylistManagement.Nodes.Add(tn); break; }
                    }
                }

                // Action nodes take their saved Selected flag. Any AfterCheck raised here can only
                // uncheck a category, and no category is checked yet at this point.
                foreach (TreeNode tn in GetAllNodes(this.actionsTree))
                {
                    if (tn.Tag != null)
                    {
                        ActionItem ai = (ActionItem)tn.Tag;
                        tn.Checked = ai.Selected;
                    }
                }
                // Ensure selected nodes' parents are checked
                // also ensure all subnodes have been selected to merit
                // checking a node and having his parent node checked
                bool allSubNodesSelected;
                // A category is checked only when it has children and all of them are checked, so
                // an empty category stays unchecked. Checking it raises AfterCheck, whose downward
                // pass finds every child already checked.
                foreach (TreeNode tn in GetAllNodes(this.actionsTree))
                {
                    allSubNodesSelected = tn.Nodes.Count > 0;
                    foreach (TreeNode tn1 in tn.Nodes)
                    {
                        if (!tn1.Checked)
                        {
                            allSubNodesSelected = false;
                            break;
                        }
                    }
                    if (allSubNodesSelected && !tn.Checked)
                    {
                        tn.Checked = true;
                    }
                }
            }
        }

        /// <summary>
        /// Replaces the selected library's actions with the defaults from Settings and rebuilds the
        /// tree.
        /// </summary>
        private void refreshDefaultsButton_Click(object sender, EventArgs e)
        {
            string lib = (string)libraryCombo.SelectedItem;
            Settings.Actions[lib] = Settings.GetDefaultActions();
            this.InitializeActions(true);
        }

		private void runSpButton_Click(object sender, EventArgs e)
		{
            // Runs only the selected action for the selected library; StartOrStopSync enables the
            // button again once the run has started.
            this.goButton.Enabled = false;
			StartOrStopSync(true);
		}

		/// <summary>
		/// Starts the run requested at launch, once, after the form is on screen.
		/// </summary>
		private void SqlMyTunesMCForm_Shown(object sender, EventArgs e)
		{
			if (_startSyncOnStartup)
			{
				_startSyncOnStartup = false;
				StartOrStopSync(false);
			}
		}

        /// <summary>
        /// Which page opens depends on whether Settings reports a newer version; any failure is
        /// shown in a message box.
        /// </summary>
        private void evterixLabel_LinkClicked(object sender, LinkLabelLinkClickedEventArgs e)
        {
            try
            {
                if (Settings.CurrentVersion < Settings.LatestVersion)
                {
                    Process.Start("http://www.author-site.example/sqlmytunes.html");
                }
                else
                {
                    Process.Start("http://www.author-site.example");
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message, AboutBox.AssemblyTitle);
            }
        }

		/// <summary>
		/// Copies the check state into the action and applies the tree rules: checking a node
		/// checks all its descendants, and unchecking a node unchecks its parent. Assignments
		/// happen only when the state differs, which limits the events they raise in turn.
		/// </summary>
		private void actionsTree_AfterCheck(object sender, TreeViewEventArgs e)
		{
			if (e.Node.Tag != null)
			{
				ActionItem ai = (ActionItem)e.Node.Tag;
				if (ai.Selected != e.Node.Checked)
				{
					ai.Selected = e.Node.Checked;
				}
			}
			if (e.Node.Checked)
			{
				foreach (TreeNode tn in GetAllChildNodes(e.Node))
				{
					if (tn.Checked != e.Node.Checked)
					{
						tn.Checked = e.Node.Checked;
					}
				}
			}
			else
			{
				if (e.Node.Parent != null && e.Node.Parent.Checked && !e.Node.Checked)
				{
					e.Node.Parent.Checked = false;
				}
			}
		}

		private void actionsTree_AfterSelect(object sender, TreeViewEventArgs e)
		{
			EnableActionsTreeControls();
		}

		/// <summary>
		/// Sets the action buttons from the selection. Add needs any node; delete, up, down and run
		/// need an action node. Up and down also need a sibling on that side, and run needs a type
		/// that StartOrStopSync can run on its own.
		/// </summary>
		private void EnableActionsTreeControls()
		{
			TreeNode tn = actionsTree.SelectedNode;
			if (tn != null)
			{
				this.addButton.Enabled = true;
				if (tn.Tag != null)
				{
					ActionItem ai = (ActionItem) tn.Tag;
					this.deleteButton.Enabled = true;
					if (tn.PrevNode == null)
					{
						this.upButton.Enabled = false;
					}
					else
					{
						this.upButton.Enabled = true;
					}
					if (tn.NextNode == null)
					{
						this.downButton.Enabled = false;
					}
					else
					{
						this.downButton.Enabled = true;
					}
					if (ai.Type == ActionTypeEnum.UpdatesToLibrary || ai.Type == ActionTypeEnum.PlaylistManagement)
					{
						this.runSpButton.Enabled = true;
					}
					else
					{
						this.runSpButton.Enabled = false;
					}
				}
				else
				{
					this.upButton.Enabled = false;
					this.downButton.Enabled = false;
					this.deleteButton.Enabled = false;
					this.runSpButton.Enabled = false;
				}
			}
			else
			{
				this.addButton.Enabled = false;
				this.upButton.Enabled = false;
				this.downButton.Enabled = false;
				this.deleteButton.Enabled = false;
				this.runSpButton.Enabled = false;
			}
		}

		/// <summary>
		/// Owner-draws the text of each action node in its own colours, while the tree itself draws
		/// the check boxes and images. Every node created in this form has NodeFont set, which the
		/// MeasureString call below relies on.
		/// </summary>
		private void actionsTree_DrawNode(object sender, DrawTreeNodeEventArgs e)
		{
			if (_closing)
			{
				return;
			}
			// A node whose bounds are all zero is not painted.
			if (e.Node.Bounds.Top == 0 && e.Node.Bounds.Left == 0 && e.Node.Bounds.Width == 0 && e.Node.Bounds.Height == 0)
			{
				return;
			}

			Brush normalTextBrush;
			Brush backgroundBrush;
			if (e.Node.IsEditing)
			{
				// While editing, text and background both use the window colour, so only the edit
				// box is visible.
				normalTextBrush = SystemBrushes.Window;
				backgroundBrush = SystemBrushes.Window;
			}
			else if (!actionsTree.Enabled)
			{
				// The disabled look uses fixed grey colours, with brushes made for this paint and
				// disposed below.
				Color backColor = Color.FromArgb(240, 240, 240);
				Color foreColor = Color.FromArgb(128, 128, 128);
				normalTextBrush = new SolidBrush(foreColor);
				backgroundBrush = new SolidBrush(backColor);
			}
			else
			{
				// A selected node without focus is drawn on the button-face colour instead of the
				// highlight.
				if (((e.State & TreeNodeStates.Focused) == 0) && ((e.Node.IsSelected) || ((e.State & TreeNodeStates.Selected) != 0)))
				{
					normalTextBrush = SystemBrushes.WindowText;
					backgroundBrush = SystemBrushes.ButtonFace;
				}
				else if (!e.Node.IsEditing && (e.Node.IsSelected || ((e.State & TreeNodeStates.Selected) != 0)))
				{
					normalTextBrush = SystemBrushes.HighlightText;
					backgroundBrush = SystemBrushes.Highlight;
				}
				else
				{
					normalTextBrush = SystemBrushes.WindowText;
					backgroundBrush = SystemBrushes.Window;
				}
			}
			
			// Calculate bounding rectangle
			Rectangle r = e.Node.Bounds;
	
	        // Highlight box size same as string width
    	    e.Graphics.FillRectangle(SystemBrushes.Window, r);
    	    
    	    // The whole node area is first cleared to the window colour; the coloured background
    	    // then covers only the measured width of the text.
    	    Size s = e.Graphics.MeasureString(e.Node.Text, e.Node.NodeFont).ToSize();
		    r.Size = new Size(s.Width, r.Height);
            
    	    e.Graphics.FillRectangle(backgroundBrush, r);
    	    
    	    Font nodeFont = e.Node.NodeFont;
    	    if (nodeFont == null) nodeFont = ((Control)sender).Font;
			// The text is drawn 2 pixels below the top of the node.
			e.Graphics.DrawString(e.Node.Text, nodeFont, normalTextBrush, r.Left, r.Top + 2);
			// Only the disabled colours are brushes of this paint; the system brushes stay.
			if (!e.Node.IsEditing && !actionsTree.Enabled)
			{
				normalTextBrush.Dispose();
				backgroundBrush.Dispose();
			}
			// draw focus box
			if (((e.State & TreeNodeStates.Focused) != 0) && (!e.Node.IsEditing))
			{
				Pen pen = new Pen(Color.Black);
				try
				{
					pen.DashStyle = System.Drawing.Drawing2D.DashStyle.Dot;
					Rectangle r1 = r;
					// One pixel shorter, so the dotted bottom edge falls inside the node's bounds.
					r1.Size = new Size(r1.Width, r1.Height-1);
					e.Graphics.DrawRectangle(pen, r1);
				}
				finally
				{
					if (pen != null) { pen.Dispose(); pen = null; }
				}
			}
		}

		/// <summary>
		/// Rules for a finished edit. Category nodes are never renamed. A cancelled edit, where
		/// Label is null, keeps a node that already has a name. A blank result, or a cancelled edit
		/// of a name that is still empty, deletes the action, so a freshly added action dropped
		/// with Escape disappears. Any other label becomes the stored procedure name, and the tree
		/// shows it because the edit is not cancelled.
		/// </summary>
		private void actionsTree_AfterLabelEdit(object sender, NodeLabelEditEventArgs e)
		{
			if (e.Node.Tag == null || ((e.Label == null && e.Node.Text.Trim() != string.Empty)))
			{
				e.CancelEdit = true;
				return;
			}
			if (e.Label == null || e.Label.Trim() == string.Empty) // delete this action if space or nothing is entered
			{
                if (libraryCombo.SelectedIndex < 0)
                {
                    return;
                }

                string currentLibrary = (string)libraryCombo.SelectedItem;

				List<ActionItem> actions = Settings.Actions[currentLibrary];
				ActionItem ai = (ActionItem)e.Node.Tag;
				actions.Remove(ai);
				e.Node.Remove();
			}
			else
			{
				ActionItem ai = (ActionItem)e.Node.Tag;

				// Now just change the name in the node.
				ai.StoredProcedureName = e.Label;
			}
		}

		private void actionsTree_BeforeLabelEdit(object sender, NodeLabelEditEventArgs e)
		{
			// Category nodes cannot be edited.
			if (e.Node.Tag == null)
			{
				e.CancelEdit = true;
			}
		}

		private void actionsTree_KeyUp(object sender, KeyEventArgs e)
		{
			// F2 with no modifier keys starts editing the selected action's name.
			if (e.KeyCode == Keys.F2)
			{
				if (!e.Shift && !e.Control && !e.Alt)
				{
					if (actionsTree.SelectedNode != null)
					{
						if (actionsTree.SelectedNode.Tag != null)
						{
							actionsTree.SelectedNode.BeginEdit();
						}
					}
				}
			}
		}

		private void actionsTree_DoubleClick(object sender, EventArgs e)
		{
			// A double-click also starts editing, for action nodes only.
			if (actionsTree.SelectedNode != null)
			{
				if (actionsTree.SelectedNode.Tag != null)
				{
					actionsTree.SelectedNode.BeginEdit();
				}
			}
		}

        private void SqlMyTunesMCForm_FormClosing(object sender, FormClosingEventArgs e)
        {
            // A close cancelled while a sync runs leaves the form and its SQL form as they are.
            if (e.Cancel)
            {
                return;
            }
            // Stops actionsTree_DrawNode from painting while the form is torn down.
            _closing = true;
            if (_sqlForm != null && !_sqlForm.IsDisposed)
            {
                // The SQL form is closed and disposed together with the main form.
                _sqlForm.Close();
                _sqlForm.Dispose();
            }
        }

        /// <summary>
        /// Shows the SQL form without blocking the main form. A form the user has closed is
        /// disposed, so a new one is made and filled with the selected library's SQL settings. An
        /// existing form already holds those settings from SetConfigurationState.
        /// </summary>
        private void sqlConfigButton_Click(object sender, EventArgs e)
        {
            if (_sqlForm == null || _sqlForm.IsDisposed)
            {
                _sqlForm = new SqlConfigurationForm();
                string lib = (string)libraryCombo.SelectedItem;
                SqlConfiguration configurationFromSettings = Settings.SqlConfigurations[lib];
                _sqlForm.SetControls(lib,
                                          configurationFromSettings.Type,
                                          configurationFromSettings.Server,
                                          configurationFromSettings.Database,
                                          configurationFromSettings.UserID,
                                          configurationFromSettings.Password,
                                          configurationFromSettings.UseWindowsAuthentication);
            }
            _sqlForm.Visible = true;
            _sqlForm.BringToFront();
        }
        #endregion

    }
}
