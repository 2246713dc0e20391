namespace SqlMyTunesMC {
	partial class AboutBox {
		private System.ComponentModel.IContainer components = null;
		private System.Windows.Forms.Button okButton;
		private System.Windows.Forms.GroupBox settingsGroup;
		private System.Windows.Forms.GroupBox loggingGrp;
		private System.Windows.Forms.CheckBox logPlaylistCreateCheck;
		private System.Windows.Forms.CheckBox logPlaylistDeleteCheck;
		private System.Windows.Forms.RadioButton logToClipboardButton;
		private System.Windows.Forms.RadioButton logToFileButton;
		private System.Windows.Forms.TextBox stockSmartlistNameText;
		private System.Windows.Forms.TextBox stockSmartlistFolderText;
		private System.Windows.Forms.CheckBox logTrackChangesCheck;
		private System.Windows.Forms.Label stockSmartlistNameLabel;
		private System.Windows.Forms.Label stockSmartlistFolderLabel;
		private System.Windows.Forms.CheckBox updatesCheck;
		private System.Windows.Forms.GroupBox generalGrp;

		protected override void Dispose ( bool disposing ) {
			if ( disposing && ( this.components != null ) ) {
				this.components.Dispose();
			}
			base.Dispose( disposing );
		}

		#region Windows Form Designer generated code

		private void InitializeComponent () {
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager( typeof( AboutBox ) );
			this.okButton = new System.Windows.Forms.Button();
			this.settingsGroup = new System.Windows.Forms.GroupBox();
			this.stockSmartlistNameLabel = new System.Windows.Forms.Label();
			this.stockSmartlistFolderLabel = new System.Windows.Forms.Label();
			this.stockSmartlistNameText = new System.Windows.Forms.TextBox();
			this.stockSmartlistFolderText = new System.Windows.Forms.TextBox();
			this.loggingGrp = new System.Windows.Forms.GroupBox();
			this.logToClipboardButton = new System.Windows.Forms.RadioButton();
			this.logToFileButton = new System.Windows.Forms.RadioButton();
			this.logPlaylistCreateCheck = new System.Windows.Forms.CheckBox();
			this.logTrackChangesCheck = new System.Windows.Forms.CheckBox();
			this.logPlaylistDeleteCheck = new System.Windows.Forms.CheckBox();
			this.updatesCheck = new System.Windows.Forms.CheckBox();
			this.generalGrp = new System.Windows.Forms.GroupBox();
			this.settingsGroup.SuspendLayout();
			this.loggingGrp.SuspendLayout();
			this.generalGrp.SuspendLayout();
			this.SuspendLayout();
			// 
			// okButton
			// 
			this.okButton.DialogResult = System.Windows.Forms.DialogResult.Cancel;
			this.okButton.Location = new System.Drawing.Point( 67, 367 );
			this.okButton.Name = "okButton";
			this.okButton.Size = new System.Drawing.Size( 86, 28 );
			this.okButton.TabIndex = 3;
			this.okButton.Text = "OK";
			this.okButton.UseVisualStyleBackColor = true;
			// 
			// settingsGroup
			// 
			this.settingsGroup.Controls.Add( this.stockSmartlistNameLabel );
			this.settingsGroup.Controls.Add( this.stockSmartlistFolderLabel );
			this.settingsGroup.Controls.Add( this.stockSmartlistNameText );
			this.settingsGroup.Controls.Add( this.stockSmartlistFolderText );
			this.settingsGroup.Location = new System.Drawing.Point( 12, 71 );
			this.settingsGroup.Name = "settingsGroup";
			this.settingsGroup.Size = new System.Drawing.Size( 197, 91 );
			this.settingsGroup.TabIndex = 1;
			this.settingsGroup.TabStop = false;
			this.settingsGroup.Text = "Stock smartlist details";
			// 
			// stockSmartlistNameLabel
			// 
			this.stockSmartlistNameLabel.AutoSize = true;
			this.stockSmartlistNameLabel.Location = new System.Drawing.Point( 21, 55 );
			this.stockSmartlistNameLabel.Name = "stockSmartlistNameLabel";
			this.stockSmartlistNameLabel.Size = new System.Drawing.Size( 35, 13 );
			this.stockSmartlistNameLabel.TabIndex = 2;
			this.stockSmartlistNameLabel.Text = "Name";
			// 
			// stockSmartlistFolderLabel
			// 
			this.stockSmartlistFolderLabel.AutoSize = true;
			this.stockSmartlistFolderLabel.Location = new System.Drawing.Point( 20, 30 );
			this.stockSmartlistFolderLabel.Name = "stockSmartlistFolderLabel";
			this.stockSmartlistFolderLabel.Size = new System.Drawing.Size( 36, 13 );
			this.stockSmartlistFolderLabel.TabIndex = 0;
			this.stockSmartlistFolderLabel.Text = "Folder";
			// 
			// stockSmartlistNameText
			// 
			this.stockSmartlistNameText.Location = new System.Drawing.Point( 62, 52 );
			this.stockSmartlistNameText.Name = "stockSmartlistNameText";
			this.stockSmartlistNameText.Size = new System.Drawing.Size( 115, 20 );
			this.stockSmartlistNameText.TabIndex = 3;
			// 
			// stockSmartlistFolderText
			// 
			this.stockSmartlistFolderText.Location = new System.Drawing.Point( 62, 26 );
			this.stockSmartlistFolderText.Name = "stockSmartlistFolderText";
			this.stockSmartlistFolderText.Size = new System.Drawing.Size( 115, 20 );
			this.stockSmartlistFolderText.TabIndex = 1;
			// 
			// loggingGrp
			// 
			this.loggingGrp.Controls.Add( this.logToClipboardButton );
			this.loggingGrp.Controls.Add( this.logToFileButton );
			this.loggingGrp.Controls.Add( this.logPlaylistCreateCheck );
			this.loggingGrp.Controls.Add( this.logTrackChangesCheck );
			this.loggingGrp.Controls.Add( this.logPlaylistDeleteCheck );
			this.loggingGrp.Location = new System.Drawing.Point( 12, 170 );
			this.loggingGrp.Name = "loggingGrp";
			this.loggingGrp.Size = new System.Drawing.Size( 197, 183 );
			this.loggingGrp.TabIndex = 2;
			this.loggingGrp.TabStop = false;
			this.loggingGrp.Text = "Log";
			// 
			// logToClipboardButton
			// 
			this.logToClipboardButton.Appearance = System.Windows.Forms.Appearance.Button;
			this.logToClipboardButton.Image = global::SqlMyTunesMC.Properties.Resources.Clipboard;
			this.logToClipboardButton.ImageAlign = System.Drawing.ContentAlignment.MiddleLeft;
			this.logToClipboardButton.Location = new System.Drawing.Point( 18, 134 );
			this.logToClipboardButton.Name = "logToClipboardButton";
			this.logToClipboardButton.Size = new System.Drawing.Size( 159, 30 );
			this.logToClipboardButton.TabIndex = 4;
			this.logToClipboardButton.Text = "Log to Clipboard";
			this.logToClipboardButton.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
			this.logToClipboardButton.UseVisualStyleBackColor = true;
			// 
			// logToFileButton
			// 
			this.logToFileButton.Appearance = System.Windows.Forms.Appearance.Button;
			this.logToFileButton.Checked = true;
			this.logToFileButton.Image = global::SqlMyTunesMC.Properties.Resources.Save;
			this.logToFileButton.ImageAlign = System.Drawing.ContentAlignment.MiddleLeft;
			this.logToFileButton.Location = new System.Drawing.Point( 18, 98 );
			this.logToFileButton.Name = "logToFileButton";
			this.logToFileButton.Size = new System.Drawing.Size( 159, 30 );
			this.logToFileButton.TabIndex = 3;
			this.logToFileButton.TabStop = true;
			this.logToFileButton.Text = "Log to File";
			this.logToFileButton.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
			this.logToFileButton.UseVisualStyleBackColor = true;
			// 
			// logPlaylistCreateCheck
			// 
			this.logPlaylistCreateCheck.AutoSize = true;
			this.logPlaylistCreateCheck.Location = new System.Drawing.Point( 18, 47 );
			this.logPlaylistCreateCheck.Name = "logPlaylistCreateCheck";
			this.logPlaylistCreateCheck.Size = new System.Drawing.Size( 107, 17 );
			this.logPlaylistCreateCheck.TabIndex = 1;
			this.logPlaylistCreateCheck.Text = "<CreatedPlaylist>";
			this.logPlaylistCreateCheck.UseVisualStyleBackColor = true;
			// 
			// logTrackChangesCheck
			// 
			this.logTrackChangesCheck.AutoSize = true;
			this.logTrackChangesCheck.Location = new System.Drawing.Point( 18, 24 );
			this.logTrackChangesCheck.Name = "logTrackChangesCheck";
			this.logTrackChangesCheck.Size = new System.Drawing.Size( 89, 17 );
			this.logTrackChangesCheck.TabIndex = 0;
			this.logTrackChangesCheck.Text = "<UpdateFile>";
			this.logTrackChangesCheck.UseVisualStyleBackColor = true;
			// 
			// logPlaylistDeleteCheck
			// 
			this.logPlaylistDeleteCheck.AutoSize = true;
			this.logPlaylistDeleteCheck.Location = new System.Drawing.Point( 18, 70 );
			this.logPlaylistDeleteCheck.Name = "logPlaylistDeleteCheck";
			this.logPlaylistDeleteCheck.Size = new System.Drawing.Size( 107, 17 );
			this.logPlaylistDeleteCheck.TabIndex = 2;
			this.logPlaylistDeleteCheck.Text = "<DeletedPlaylist>";
			this.logPlaylistDeleteCheck.UseVisualStyleBackColor = true;
			// 
			// updatesCheck
			// 
			this.updatesCheck.AutoSize = true;
			this.updatesCheck.Location = new System.Drawing.Point( 18, 22 );
			this.updatesCheck.Name = "updatesCheck";
			this.updatesCheck.Size = new System.Drawing.Size( 113, 17 );
			this.updatesCheck.TabIndex = 0;
			this.updatesCheck.Text = "Check for updates";
			this.updatesCheck.UseVisualStyleBackColor = true;
			// 
			// generalGrp
			// 
			this.generalGrp.Controls.Add( this.updatesCheck );
			this.generalGrp.Location = new System.Drawing.Point( 12, 12 );
			this.generalGrp.Name = "generalGrp";
			this.generalGrp.Size = new System.Drawing.Size( 197, 51 );
			this.generalGrp.TabIndex = 0;
			this.generalGrp.TabStop = false;
			this.generalGrp.Text = "General";
			// 
			// AboutBox
			// 
			this.AcceptButton = this.okButton;
			this.AutoScaleDimensions = new System.Drawing.SizeF( 6F, 13F );
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.AutoScroll = true;
			this.CancelButton = this.okButton;
			this.ClientSize = new System.Drawing.Size( 222, 412 );
			this.Controls.Add( this.generalGrp );
			this.Controls.Add( this.loggingGrp );
			this.Controls.Add( this.settingsGroup );
			this.Controls.Add( this.okButton );
			this.Icon = ( ( System.Drawing.Icon )( resources.GetObject( "$this.Icon" ) ) );
			this.MaximizeBox = false;
			this.MaximumSize = new System.Drawing.Size( 238, 448 );
			this.MinimizeBox = false;
			this.Name = "AboutBox";
			this.Padding = new System.Windows.Forms.Padding( 9 );
			this.ShowIcon = false;
			this.ShowInTaskbar = false;
			this.SizeGripStyle = System.Windows.Forms.SizeGripStyle.Show;
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
			this.Text = "SqlMyTunes for MC";
			this.FormClosing += new System.Windows.Forms.FormClosingEventHandler( this.AboutBox_FormClosing );
			this.settingsGroup.ResumeLayout( false );
			this.settingsGroup.PerformLayout();
			this.loggingGrp.ResumeLayout( false );
			this.loggingGrp.PerformLayout();
			this.generalGrp.ResumeLayout( false );
			this.generalGrp.PerformLayout();
			this.ResumeLayout( false );
		}

		#endregion
	}
}
