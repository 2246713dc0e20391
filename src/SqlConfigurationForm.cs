/*
 * Edits one library's SQL connection settings. SetControls loads the values and stores the library
 * name. Every control handler then writes its change straight into Settings.SqlConfigurations
 * under that name, so SetControls must run before the user edits anything. A user close only hides
 * the form, so the same instance can be shown again. The Test button builds a
 * MicrosoftSqlServerWorker from the current field values and shows either success or the exception
 * message.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace SqlMyTunesMC
{
    public class SqlConfigurationForm : Form
    {
        /// <summary>
        /// Key into Settings.SqlConfigurations used by every change handler; set only by
        /// SetControls.
        /// </summary>
        private string _libraryName;

		#region [ -- <Constructors> -- ]

        public SqlConfigurationForm()
        {
            InitializeComponent();

            // Each Tag holds the help text for the control that is then passed to App.SetToolTip.
            winAuthCheck.Tag = "Use windows authentication to create an authorized SQL connection";
            App.SetToolTip(winAuthCheck, true);
            sqlTypeCombo.Tag = "A list of supported SQL profiles";
            App.SetToolTip(sqlTypeCombo, true);
        }
		#endregion

        /// <summary>
        /// User ID and password stay disabled while Windows authentication is checked, even when
        /// enable is true.
        /// </summary>
        public void EnableControls(bool enable)
        {
            connGroup.Enabled = enable;
            sqlTypeCombo.Enabled = enable;
            serverBox.Enabled = enable;
            dbBox.Enabled = enable;
            uidBox.Enabled = (winAuthCheck.Checked) ? false : enable;
            pwdBox.Enabled = (winAuthCheck.Checked) ? false : enable;
            winAuthCheck.Enabled = enable;
            testButton.Enabled = enable;
            connText.Enabled = enable;
            sqlTypeCombo.Refresh();
        }

        /// <summary>
        /// _libraryName is set first because assigning the combo, boxes and checkbox below fires
        /// their change handlers, which write back into Settings under that name. A sqlType other
        /// than the two listed leaves the combo selection unchanged.
        /// </summary>
        public void SetControls(string libraryName, SqlTypeEnum sqlType, string server, string db, string uid, string pwd, bool winAuth)
        {
            _libraryName = libraryName;
            this.Text =string.Format("SQL Configuration for \"{0}\"", libraryName);

            switch (sqlType)
            {
                case SqlTypeEnum.MicrosoftSqlServer:
                    sqlTypeCombo.SelectedIndex = 0;
                    break;

                case SqlTypeEnum.MicrosoftSqlExpress:
                    sqlTypeCombo.SelectedIndex = 1;
                    break;
            }
            sqlTypeCombo.Refresh();
            
            serverBox.Text = server;
            dbBox.Text = db;
            uidBox.Text = uid;
            pwdBox.Text = pwd;
            winAuthCheck.Checked = winAuth;

            // Set here directly because CheckedChanged does not fire when the checkbox already
            // holds the same value.
            uidBox.Enabled = !winAuth;
            pwdBox.Enabled = !winAuth;
        }

        /// <summary>
        /// A close by the user becomes a hide, so the form survives for the next SetControls.
        /// Closes for any other reason go ahead.
        /// </summary>
        private void SqlConfigurationForm_FormClosing(object sender, FormClosingEventArgs e)
        {
            if (e.CloseReason == CloseReason.UserClosing)
            {
                this.Visible = false;
                e.Cancel = true;
            }
        }

        private void sqlTypeCombo_SelectedIndexChanged(object sender, EventArgs e)
        {
            // Index 1 maps to SQL Express, and index 0 or any other index, including -1, maps to
            // SQL Server. This follows the item order added in InitializeComponent.
            switch (sqlTypeCombo.SelectedIndex)
            {
                case 0:
                default:
                    Settings.SqlConfigurations[_libraryName].Type = SqlTypeEnum.MicrosoftSqlServer;
                    break;

                case 1:
                    Settings.SqlConfigurations[_libraryName].Type = SqlTypeEnum.MicrosoftSqlExpress;
                    break;
            }
        }

        private void winAuthCheck_CheckedChanged(object sender, EventArgs e)
        {
            Settings.SqlConfigurations[_libraryName].UseWindowsAuthentication = winAuthCheck.Checked;
            uidBox.Enabled = !winAuthCheck.Checked;
            pwdBox.Enabled = !winAuthCheck.Checked;
        }

        private void serverBox_TextChanged(object sender, EventArgs e)
        {
            Settings.SqlConfigurations[_libraryName].Server = serverBox.Text;
        }

        private void dbBox_TextChanged(object sender, EventArgs e)
        {
            Settings.SqlConfigurations[_libraryName].Database = dbBox.Text;
        }

        private void uidBox_TextChanged(object sender, EventArgs e)
        {
            Settings.SqlConfigurations[_libraryName].UserID = uidBox.Text;
        }

        private void pwdBox_TextChanged(object sender, EventArgs e)
        {
            Settings.SqlConfigurations[_libraryName].Password = pwdBox.Text;
        }

        /// <summary>
        /// The button is disabled and the status box repainted first because the test runs on the
        /// UI thread. Otherwise the wait message would never show before the test ends. With no
        /// profile selected, neither case matches and the wait message stays. Any exception from
        /// creating, testing or disposing the worker is shown after "Unsuccessful.", and the button
        /// is re-enabled in every case.
        /// </summary>
        private void testButton_Click(object sender, EventArgs e)
        {
            testButton.Enabled = false;
            connText.Text = "Testing, please wait...";
            connText.Refresh();
            try
            {
                switch (sqlTypeCombo.SelectedIndex)
                {
                    case 0:
                    case 1:
                        using (MicrosoftSqlServerWorker x = 
                            new MicrosoftSqlServerWorker(_libraryName, serverBox.Text, dbBox.Text, 
                            uidBox.Text, pwdBox.Text, winAuthCheck.Checked))
                        {
                            x.TestConnection();
                            connText.Text = "Successful.";
                        }
                        break;
                }
            }
            catch (Exception ex)
            {
                connText.Text = "Unsuccessful. " + ex.Message;
            }
            testButton.Enabled = true;
        }

        /// <summary>
        /// Entering the read-only status box moves focus on to the Test button.
        /// </summary>
        private void connText_Enter(object sender, EventArgs e)
        {
            testButton.Focus();
        }

		#region [ -- <Designer generated Methods> -- ]

        /// <summary>
        /// Releases designer components only on an explicit Dispose, not during finalization.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(SqlConfigurationForm));
            this.serverLabel = new System.Windows.Forms.Label();
            this.pwdLabel = new System.Windows.Forms.Label();
            this.uidLabel = new System.Windows.Forms.Label();
            this.serverBox = new System.Windows.Forms.TextBox();
            this.winAuthCheck = new System.Windows.Forms.CheckBox();
            this.dbLabel = new System.Windows.Forms.Label();
            this.pwdBox = new System.Windows.Forms.TextBox();
            this.uidBox = new System.Windows.Forms.TextBox();
            this.dbBox = new System.Windows.Forms.TextBox();
            this.sqlTypeCombo = new System.Windows.Forms.ComboBox();
            this.sqlTypeLabel = new System.Windows.Forms.Label();
            this.testButton = new System.Windows.Forms.Button();
            this.connText = new System.Windows.Forms.TextBox();
            this.connGroup = new System.Windows.Forms.GroupBox();
            this.connGroup.SuspendLayout();
            this.SuspendLayout();
            // 
            // serverLabel
            // 
            this.serverLabel.AutoSize = true;
            this.serverLabel.Location = new System.Drawing.Point(36, 58);
            this.serverLabel.Name = "serverLabel";
            this.serverLabel.Size = new System.Drawing.Size(38, 13);
            this.serverLabel.TabIndex = 2;
            this.serverLabel.Text = "Server";
            // 
            // pwdLabel
            // 
            this.pwdLabel.AutoSize = true;
            this.pwdLabel.Location = new System.Drawing.Point(217, 86);
            this.pwdLabel.Name = "pwdLabel";
            this.pwdLabel.Size = new System.Drawing.Size(53, 13);
            this.pwdLabel.TabIndex = 9;
            this.pwdLabel.Text = "Password";
            // 
            // uidLabel
            // 
            this.uidLabel.AutoSize = true;
            this.uidLabel.Location = new System.Drawing.Point(227, 58);
            this.uidLabel.Name = "uidLabel";
            this.uidLabel.Size = new System.Drawing.Size(43, 13);
            this.uidLabel.TabIndex = 7;
            this.uidLabel.Text = "User ID";
            // 
            // serverBox
            // 
            this.serverBox.Location = new System.Drawing.Point(80, 54);
            this.serverBox.Name = "serverBox";
            this.serverBox.Size = new System.Drawing.Size(117, 20);
            this.serverBox.TabIndex = 3;
            this.serverBox.TextChanged += new System.EventHandler(this.serverBox_TextChanged);
            // 
            // winAuthCheck
            // 
            this.winAuthCheck.AutoSize = true;
            this.winAuthCheck.Location = new System.Drawing.Point(241, 25);
            this.winAuthCheck.Name = "winAuthCheck";
            this.winAuthCheck.Size = new System.Drawing.Size(159, 17);
            this.winAuthCheck.TabIndex = 6;
            this.winAuthCheck.Text = "Use windows authentication";
            this.winAuthCheck.UseVisualStyleBackColor = true;
            this.winAuthCheck.CheckedChanged += new System.EventHandler(this.winAuthCheck_CheckedChanged);
            // 
            // dbLabel
            // 
            this.dbLabel.AutoSize = true;
            this.dbLabel.Location = new System.Drawing.Point(21, 86);
            this.dbLabel.Name = "dbLabel";
            this.dbLabel.Size = new System.Drawing.Size(53, 13);
            this.dbLabel.TabIndex = 4;
            this.dbLabel.Text = "Database";
            // 
            // pwdBox
            // 
            this.pwdBox.Location = new System.Drawing.Point(276, 82);
            this.pwdBox.Name = "pwdBox";
            this.pwdBox.PasswordChar = '*';
            this.pwdBox.Size = new System.Drawing.Size(117, 20);
            this.pwdBox.TabIndex = 10;
            this.pwdBox.TextChanged += new System.EventHandler(this.pwdBox_TextChanged);
            // 
            // uidBox
            // 
            this.uidBox.Location = new System.Drawing.Point(276, 54);
            this.uidBox.Name = "uidBox";
            this.uidBox.Size = new System.Drawing.Size(117, 20);
            this.uidBox.TabIndex = 8;
            this.uidBox.TextChanged += new System.EventHandler(this.uidBox_TextChanged);
            // 
            // dbBox
            // 
            this.dbBox.Location = new System.Drawing.Point(80, 82);
            this.dbBox.Name = "dbBox";
            this.dbBox.Size = new System.Drawing.Size(117, 20);
            this.dbBox.TabIndex = 5;
            this.dbBox.TextChanged += new System.EventHandler(this.dbBox_TextChanged);
            // 
            // sqlTypeCombo
            // 
            this.sqlTypeCombo.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.sqlTypeCombo.FormattingEnabled = true;
            this.sqlTypeCombo.Items.AddRange(new object[] {
            "Microsoft SQL Server",
            "Microsoft SQL Express"});
            this.sqlTypeCombo.Location = new System.Drawing.Point(79, 22);
            this.sqlTypeCombo.Name = "sqlTypeCombo";
            this.sqlTypeCombo.Size = new System.Drawing.Size(134, 21);
            this.sqlTypeCombo.TabIndex = 1;
            this.sqlTypeCombo.SelectedIndexChanged += new System.EventHandler(this.sqlTypeCombo_SelectedIndexChanged);
            // 
            // sqlTypeLabel
            // 
            this.sqlTypeLabel.AutoSize = true;
            this.sqlTypeLabel.Location = new System.Drawing.Point(14, 27);
            this.sqlTypeLabel.Name = "sqlTypeLabel";
            this.sqlTypeLabel.Size = new System.Drawing.Size(60, 13);
            this.sqlTypeLabel.TabIndex = 0;
            this.sqlTypeLabel.Text = "SQL Profile";
            // 
            // testButton
            // 
            this.testButton.Image = global::SqlMyTunesMC.Properties.Resources.Database;
            this.testButton.ImageAlign = System.Drawing.ContentAlignment.MiddleRight;
            this.testButton.Location = new System.Drawing.Point(12, 135);
            this.testButton.Name = "testButton";
            this.testButton.Size = new System.Drawing.Size(75, 34);
            this.testButton.TabIndex = 1;
            this.testButton.Text = "Test";
            this.testButton.UseVisualStyleBackColor = true;
            this.testButton.Click += new System.EventHandler(this.testButton_Click);
            // 
            // connText
            // 
            this.connText.Location = new System.Drawing.Point(93, 135);
            this.connText.Multiline = true;
            this.connText.Name = "connText";
            this.connText.ReadOnly = true;
            this.connText.Size = new System.Drawing.Size(343, 34);
            this.connText.TabIndex = 2;
            this.connText.Enter += new System.EventHandler(this.connText_Enter);
            // 
            // connGroup
            // 
            this.connGroup.Controls.Add(this.sqlTypeLabel);
            this.connGroup.Controls.Add(this.dbBox);
            this.connGroup.Controls.Add(this.sqlTypeCombo);
            this.connGroup.Controls.Add(this.pwdLabel);
            this.connGroup.Controls.Add(this.dbLabel);
            this.connGroup.Controls.Add(this.serverLabel);
            this.connGroup.Controls.Add(this.serverBox);
            this.connGroup.Controls.Add(this.winAuthCheck);
            this.connGroup.Controls.Add(this.uidBox);
            this.connGroup.Controls.Add(this.pwdBox);
            this.connGroup.Controls.Add(this.uidLabel);
            this.connGroup.Location = new System.Drawing.Point(12, 3);
            this.connGroup.Name = "connGroup";
            this.connGroup.Size = new System.Drawing.Size(424, 123);
            this.connGroup.TabIndex = 0;
            this.connGroup.TabStop = false;
            // 
            // SqlConfigurationForm
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(448, 182);
            this.Controls.Add(this.connGroup);
            this.Controls.Add(this.connText);
            this.Controls.Add(this.testButton);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedToolWindow;
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "SqlConfigurationForm";
            this.Text = "SQL Configuration";
            this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.SqlConfigurationForm_FormClosing);
            this.connGroup.ResumeLayout(false);
            this.connGroup.PerformLayout();
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        /// <summary>
        /// Never assigned in InitializeComponent, so the null check in Dispose skips it.
        /// </summary>
        private IContainer components;
        private Label serverLabel;
        private Label pwdLabel;
        private Label uidLabel;
        private TextBox serverBox;
        private CheckBox winAuthCheck;
        private Label dbLabel;
        private TextBox pwdBox;
        private TextBox uidBox;
        private TextBox dbBox;
        private ComboBox sqlTypeCombo;
        private Label sqlTypeLabel;
        private Button testButton;
        private TextBox connText;
        private GroupBox connGroup;
		#endregion
    }
}
