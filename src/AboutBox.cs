/*
 * Shows a settings dialog whose caption comes from the assembly's title and configuration
 * attributes. It loads the smartlist folder, the smartlist name and the option flags from Settings
 * into its controls, and writes them back when the form closes. The bit flags of Settings.Options
 * map onto four check boxes and a pair of radio buttons, and on closing the whole mask is rebuilt
 * from those controls. When constructed with syncRunning true, the settings controls are disabled
 * and the closing handler returns without saving.
 */
namespace SqlMyTunesMC {
	using System;
	using System.IO;
	using System.Reflection;
	using System.Windows.Forms;

	internal partial class AboutBox : Form {
		/// <summary>
		/// Set once in the constructor; it decides both whether the controls are enabled and
		/// whether closing the form saves anything.
		/// </summary>
		private bool _syncRunning;

		/// <summary>
		/// InitializeComponent must run first, because every control assigned below is created
		/// there and is null before it.
		/// </summary>
		public AboutBox ( bool syncRunning ) {
			this.InitializeComponent();

			this._syncRunning = syncRunning;

			// Example: a title attribute of "App" and a configuration of "Release" give the
			// caption "App Release"; with no configuration attribute the caption ends in a
			// trailing space.
			this.Text = String.Format( "{0} {1}", AboutBox.AssemblyTitle, AboutBox.AssemblyConfiguration );

			this.settingsGroup.Tag = ( "In order to create smartlists in MC, it is important these settings are identical\n"
				+ "to the stock smartlists as they are created in your MC library.\n"
				+ "The settings may require changing should you select a different language in MC." );
			App.SetToolTip( this.settingsGroup, true );

			this.stockSmartlistFolderText.Text = Settings.SmartlistFolder;
			this.stockSmartlistNameText.Text = Settings.SmartlistName;

			// Each check box reads only its own bit: the mask is ANDed with that flag and any
			// nonzero result checks the box, so other bits have no effect on it.
			this.logPlaylistCreateCheck.Checked = ( Settings.Options & ( UInt64 )( EOptions.LogPlaylistCreate ) ) != 0;
			this.logPlaylistCreateCheck.Tag = ( "Log when a playlist is created in MC." );

			this.logPlaylistDeleteCheck.Checked = ( Settings.Options & ( UInt64 )( EOptions.LogPlaylistDelete ) ) != 0;
			this.logPlaylistDeleteCheck.Tag = ( "Log when a playlist is deleted in MC." );

			this.logTrackChangesCheck.Checked = ( Settings.Options & ( UInt64 )( EOptions.LogTrackChanges ) ) != 0;
			this.logTrackChangesCheck.Tag = ( "Log individual track changes." );

			this.updatesCheck.Checked = ( Settings.Options & ( UInt64 )( EOptions.CheckForUpdates ) ) != 0;
			this.updatesCheck.Tag = ( "Check for updates from www.updates.example once a week." );

			// Only the LogToClipboard bit chooses between the two radio buttons; when it is clear,
			// logging goes to the file, which is also the designer default.
			if ( ( Settings.Options & ( UInt64 )( EOptions.LogToClipboard ) ) > 0 ) {
				this.logToClipboardButton.Checked = true;
				this.logToFileButton.Checked = false;
			}
			else {
				this.logToClipboardButton.Checked = false;
				this.logToFileButton.Checked = true;
			}
			this.logToClipboardButton.Tag = ( "SqlMyTunes for MC will log to memory and paste the results to the clipboard once the synchronization is finished." );
			this.logToFileButton.Tag = (String.Format( "SqlMyTunes for MC will log to file \"{0}\" in the SqlMyTunes for MC folder.", App.LOGFILENAME ) );

			App.SetToolTip( this.logPlaylistCreateCheck, true );
			App.SetToolTip( this.logPlaylistDeleteCheck, true );
			App.SetToolTip( this.logTrackChangesCheck, true );
			App.SetToolTip( this.logToClipboardButton, true );
			App.SetToolTip( this.logToFileButton, true );
			App.SetToolTip( this.updatesCheck, true );

			// Disabled while a sync runs; the closing handler checks the same flag, so values
			// shown during a sync are never written back.
			this.EnableControls( !syncRunning );
		}

		/// <summary>
		/// The group boxes are disabled along with their children; the smartlist text boxes have no
		/// line of their own and take their state from settingsGroup.
		/// </summary>
		private void EnableControls ( bool enable ) {
			this.logPlaylistCreateCheck.Enabled = enable;
			this.logPlaylistDeleteCheck.Enabled = enable;
			this.logTrackChangesCheck.Enabled = enable;
			this.logToFileButton.Enabled = enable;
			this.logToClipboardButton.Enabled = enable;
			this.settingsGroup.Enabled = enable;
			this.loggingGrp.Enabled = enable;
			this.generalGrp.Enabled = enable;
			this.updatesCheck.Enabled = enable;
		}


		#region Assembly Attribute Accessors

		/// <summary>
		/// Falls back to the executable's file name without extension when the title attribute is
		/// missing or empty; for example, a CodeBase ending in /Tools/App.exe yields App.
		/// </summary>
		public static string AssemblyTitle {
			get {

				// Get all Title attributes on this assembly
				Object[] attributes = Assembly.GetExecutingAssembly().GetCustomAttributes( typeof( AssemblyTitleAttribute ), false );

				// If there is at least one Title attribute
				if ( attributes.Length > 0 ) {

					// Select the first one
					AssemblyTitleAttribute titleAttribute = ( AssemblyTitleAttribute )attributes[ 0 ];

					// If it is not an empty string, return it
					if ( titleAttribute.Title != "" ) return titleAttribute.Title;
				}

				// If there was no Title attribute, or if the Title attribute was the empty string, return the .exe name
				return Path.GetFileNameWithoutExtension( Assembly.GetExecutingAssembly().CodeBase );
			}
		}

		public static string AssemblyVersion {
			get {
				// Returns the assembly's full version string, such as 1.2.0.0.
				return Assembly.GetExecutingAssembly().GetName().Version.ToString();
			}
		}

		/// <summary>
		/// This accessor and the ones below return the value of the first matching attribute, or an
		/// empty string when the assembly has none.
		/// </summary>
		public static string AssemblyDescription {
			get {
				Object[] attributes = Assembly.GetExecutingAssembly().GetCustomAttributes( typeof( AssemblyDescriptionAttribute ), false );
				if ( attributes.Length == 0 ) return "";
				return ( ( AssemblyDescriptionAttribute )attributes[ 0 ] ).Description;
			}
		}

		public static string AssemblyConfiguration {
			get {
				Object[] attributes = Assembly.GetExecutingAssembly().GetCustomAttributes( typeof( AssemblyConfigurationAttribute ), false );
				if ( attributes.Length == 0 ) return "";
				return ( ( AssemblyConfigurationAttribute )attributes[ 0 ] ).Configuration;
			}
		}

		public static string AssemblyProduct {
			get {
				Object[] attributes = Assembly.GetExecutingAssembly().GetCustomAttributes( typeof( AssemblyProductAttribute ), false );
				if ( attributes.Length == 0 ) return "";
				return ( ( AssemblyProductAttribute )attributes[ 0 ] ).Product;
			}
		}

		public static string AssemblyCopyright {
			get {
				Object[] attributes = Assembly.GetExecutingAssembly().GetCustomAttributes( typeof( AssemblyCopyrightAttribute ), false );
				if ( attributes.Length == 0 ) return "";
				return ( ( AssemblyCopyrightAttribute )attributes[ 0 ] ).Copyright;
			}
		}

		public static string AssemblyCompany {
			get {
				Object[] attributes = Assembly.GetExecutingAssembly().GetCustomAttributes( typeof( AssemblyCompanyAttribute ), false );
				if ( attributes.Length == 0 ) return "";
				return ( ( AssemblyCompanyAttribute )attributes[ 0 ] ).Company;
			}
		}
		#endregion

		/// <summary>
		/// Runs on every close, whether from the OK button, the Escape key or the close box. This
		/// is the only place settings are saved.
		/// </summary>
		private void AboutBox_FormClosing ( object sender, FormClosingEventArgs e ) {
			if ( this._syncRunning ) return;

			// Rebuilds the mask from scratch: each control adds its flag or 0, so only these five
			// flags remain and any other bit in Settings.Options is cleared. Example: with only
			// track changes and updates checked, the mask becomes LogTrackChanges |
			// CheckForUpdates.
			Settings.Options = ( this.logPlaylistCreateCheck.Checked ? ( UInt64 )( EOptions.LogPlaylistCreate ) : 0 )
				| ( this.logPlaylistDeleteCheck.Checked ? ( UInt64 )( EOptions.LogPlaylistDelete ) : 0 )
				| ( this.logTrackChangesCheck.Checked ? ( UInt64 )( EOptions.LogTrackChanges ) : 0 )
				| ( this.logToClipboardButton.Checked ? ( UInt64 )( EOptions.LogToClipboard ) : 0 )
				| ( this.updatesCheck.Checked ? ( UInt64 )( EOptions.CheckForUpdates ) : 0 );

			// Saved exactly as typed, including an empty box. Per the group's tooltip, these must
			// match the stock smartlists in MC for smartlist creation to work.
			Settings.SmartlistFolder = this.stockSmartlistFolderText.Text;
			Settings.SmartlistName = this.stockSmartlistNameText.Text;
		}
	}
}
