/*
 * Loads the application's settings once from an XML file into static fields, supplies default
 * field and action lists for a library, and writes all settings back as XML. The static
 * constructor runs before the first use of any member of Settings and fills every field from the
 * file; when the file is present and the update option is on, it may also fetch a remote update
 * list. Save writes these same fields back, plus the window size it is passed, using the element
 * and attribute names the constructor reads. Per-library data lives in four dictionaries keyed by
 * the same library name.
 */
using System;
using System.Xml;
using System.IO;
using System.Windows.Forms;
using System.Collections.Generic;
using System.Globalization;
using System.Net;

namespace SqlMyTunesMC {
	static class Settings {
		/// <summary>
		/// Both the static constructor and Save use this path, so loading and saving always touch
		/// the same file.
		/// </summary>
		private static string Filename = App.SETTINGSFILENAME;

		/// <summary>
		/// Stays true only when no settings file exists; it is cleared as soon as the file is
		/// opened, before any parsing that could fail.
		/// </summary>
		public static bool FirstRun = true;
		/// <summary>
		/// Starts at DateTime.MinValue, so a file with no stored check time always counts as more
		/// than seven days old and triggers an update fetch.
		/// </summary>
		private static DateTime LastEvterixUpdate = DateTime.MinValue;
		/// <summary>
		/// Left at 0 when the attribute is missing, because int.TryParse writes 0 on failure.
		/// </summary>
		public static int MainWindowHeight = 0;
		public static int MainWindowWidth = 0;
		public static string LicenseKey = string.Empty;
		public static bool Registered = false;
		public static string LicenseHolder = string.Empty;
		/// <summary>
		/// Bit flags read and written as hexadecimal text, for example "1A" parses to 26.
		/// </summary>
		public static ulong Options = 0;
		public static string SmartlistFolder = "Smartlists";
		public static string SmartlistName = "4 or 5 Stars";
		/// <summary>
		/// LibraryOptions, SqlConfigurations, Fields, Playlists and Actions are all keyed by a
		/// library's Name; Save walks LibraryOptions.Keys and indexes the other four with each key,
		/// so every name must exist in all of them.
		/// </summary>
		public static Dictionary<string, ulong> LibraryOptions = new Dictionary<string, ulong>();
		public static Dictionary<string, SqlConfiguration> SqlConfigurations = new Dictionary<string,SqlConfiguration>();
		public static Dictionary<string, Dictionary<string, FieldItem>> Fields = new Dictionary<string, Dictionary<string, FieldItem>>();
		public static Dictionary<string, Dictionary<string, PlaylistItem>> Playlists = new Dictionary<string, Dictionary<string, PlaylistItem>>();
		public static Dictionary<string, List<ActionItem>> Actions = new Dictionary<string, List<ActionItem>>();
		public static int WaitOnLibraryLoadError = 1000;
		public static int LibraryLoadRetries = 30;
		public static string ExecuteAfterSync = string.Empty;
		public static string ExecuteArguments = string.Empty;
		/// <summary>
		/// Versions are held as four-digit numbers, so "1.2.5" becomes 1250. Both remain 0 when no
		/// settings file exists, because they are only set while the file is being read.
		/// </summary>
		public static int CurrentVersion = 0;
		public static int LatestVersion = 0;
		/// <summary>
		/// Keyed by the same normalized version number; a version can map to an empty list when its
		/// Change entries have no Type.
		/// </summary>
		public static Dictionary<int, List<VersionChange>> VersionChanges = new Dictionary<int, List<VersionChange>>();

		/// <summary>
		/// Any exception anywhere in loading is swallowed, so fields read before the failure keep
		/// their loaded values and the rest keep their initial values.
		/// </summary>
		static Settings() {
			try {
				if (File.Exists(Filename)) {
					// FileShare.ReadWrite lets the file be opened while another handle has it open
					// for writing.
					using (System.IO.FileStream f = new System.IO.FileStream(Filename, System.IO.FileMode.Open, System.IO.FileAccess.Read, System.IO.FileShare.ReadWrite)) {
						FirstRun = false;
						XmlDocument doc = new XmlDocument();
						// With no resolver, references to external resources in the XML are not
						// fetched.
						doc.XmlResolver = null;
						doc.Load(f);
						XmlElement root = doc["SqlMyTunesMC"];
						// The dotted version is turned into a number by dropping the dots and
						// padding to four digits: "1.2.5" becomes "125", then "1250". A missing
						// Version attribute throws here and ends loading through the outer catch.
						int version = int.Parse(root.Attributes["Version"].InnerText.Replace(".", string.Empty).PadRight(4, '0'));

						XmlAttribute attr = root.Attributes["License"];
						if (attr != null) {
							LicenseKey = attr.InnerText;
						}

						attr = root.Attributes["Owner"];
						if (attr != null) {
							LicenseHolder = attr.InnerText;
						}

						attr = root.Attributes["MainWindowHeight"];
						if (attr != null) {
							int.TryParse(attr.InnerText, out MainWindowHeight);
						}

						attr = root.Attributes["MainWindowWidth"];
						if (attr != null) {
							int.TryParse(attr.InnerText, out MainWindowWidth);
						}

						// A holder and key that do not match are both cleared, so the program
						// never keeps a license it cannot verify.
						if (!TestLicense(LicenseHolder, LicenseKey)) {
							LicenseKey = string.Empty;
							LicenseHolder = string.Empty;
							Registered = false;
						} else {
							Registered = true;
						}

						XmlElement settings = root["Settings"];
						// Parsed as hex to match the "X" format Save writes; on a parse failure
						// Options becomes 0.
						ulong.TryParse(settings["Options"].InnerText, NumberStyles.AllowHexSpecifier, null, out Options);
						CurrentVersion = int.Parse(AboutBox.AssemblyVersion.Replace(".", string.Empty).PadRight(4, '0'));
						LatestVersion = CurrentVersion;

						// Files whose stored version is below 1250 (for example "1.2.4" gives
						// 1240) get the update check switched on, whatever their saved Options
						// say.
						if (version < 1250) {
							Options |= (ulong)EOptions.CheckForUpdates;
						}

						if ((Options & (ulong)EOptions.CheckForUpdates) > 0) {
							try {
								XmlElement latestVersion = settings["LatestVersion"];
								if (latestVersion != null) {
									// Stored already in four-digit form, so it is parsed without
									// removing dots or padding; a bad value is ignored and
									// LatestVersion stays at CurrentVersion.
									LatestVersion = int.Parse(latestVersion.InnerText);
								}
							}
							catch { }
							
							try {
								XmlElement updated = settings["LastEvterixUpdate"];
								if (updated != null) {
									try {
										// Must match the "yyyyMMddHHmmss" format Save writes; an
										// unparsable value leaves the previous time in place,
										// which forces a fetch.
										LastEvterixUpdate = DateTime.ParseExact(updated.InnerText, "yyyyMMddHHmmss", null);
									}
									catch { }
								}

								// Fetches at most once every seven days. The time is updated
								// before the request, so a failed fetch still counts as a check
								// once Save writes it.
								if ((DateTime.Now - LastEvterixUpdate).TotalDays >= 7) {
									LastEvterixUpdate = DateTime.Now;

									Uri theUrl = new Uri(App.UPDATESURL);
									// The request is synchronous and runs inside the static
									// constructor, so the first access to Settings waits for the
									// response.
									WebRequest theRequest = WebRequest.Create(theUrl);
									WebResponse theResponse = theRequest.GetResponse();

									XmlDocument theList = null;

									using (Stream theStream = theResponse.GetResponseStream()) {
										theList = new XmlDocument();
										theList.XmlResolver = null;
										theList.Load(theStream);
									}

									// Any missing element or unparsable value in the downloaded
									// list throws and is caught by the enclosing catch, ending the
									// update read with whatever was parsed up to that point.
									XmlElement listRoot = theList["Evterix"];
									foreach (XmlElement appNode in listRoot["Applications"]) {
										if (appNode.Name != "Application") {
											continue;
										}

										XmlAttribute nameAttr = appNode.Attributes["Name"];
										// Only Application entries named "SqlMyTunesMC" are read;
										// if several match, the last one sets LatestVersion.
										if (nameAttr == null || nameAttr.InnerText != "SqlMyTunesMC") {
											continue;
										}

										XmlAttribute currentVerAttr = appNode.Attributes["CurrentVersion"];
										// Uses the same normalization as the file's Version
										// attribute, so "1.3" becomes 1300 and can be compared
										// with CurrentVersion.
										LatestVersion = int.Parse(currentVerAttr.InnerText.Replace(".", string.Empty).PadRight(4, '0'));

										foreach (XmlElement changeNode in appNode["Changes"]) {
											if (changeNode.Name != "Change") {
												continue;
											}
	
											int verNum = 0;
											VersionChange thisChange = new VersionChange();

											XmlAttribute verAttr = changeNode.Attributes["Version"];
											if (verAttr != null) {
												verNum = int.Parse(verAttr.InnerText.Replace(".", string.Empty).PadRight(4, '0'));

												List<VersionChange> changes;
												// Gets or creates the list for this version and
												// stores it back, so several Change nodes with the
												// same version add to one list.
												if (!VersionChanges.TryGetValue(verNum, out changes)) {
													changes = new List<VersionChange>();
												}
												VersionChanges[verNum] = changes;

												verAttr = changeNode.Attributes["Type"];
												if (verAttr != null) {
													// Enum.Parse throws on an unknown type name, which
													// ends the whole update read through the enclosing
													// catch.
													thisChange.ChangeType = (ChangeTypeEnum)Enum.Parse(typeof(ChangeTypeEnum), verAttr.InnerText);
													thisChange.Description = changeNode.InnerText;

													changes.Add(thisChange);
												}
											}
										}
									}
								}
							}
							catch { }
						}

						XmlElement waitOnLibraryLoadError = settings["WaitOnLibraryLoadError"];
						if (waitOnLibraryLoadError != null) {
							int wait;
							if (int.TryParse(waitOnLibraryLoadError.InnerText, out wait)) {
								WaitOnLibraryLoadError = wait;
							}
						}

						XmlElement libraryLoadRetries = settings["LibraryLoadRetries"];
						if (libraryLoadRetries != null) {
							int retries;
							if (int.TryParse(libraryLoadRetries.InnerText, out retries)) {
								LibraryLoadRetries = retries;
							}
						}

						// The element is named ExecuteAfterExport in the file but fills
						// ExecuteAfterSync; Save writes the same element name, so the two stay
						// paired.
						XmlElement execAfterSync = settings["ExecuteAfterExport"];
						if (execAfterSync != null) {
							ExecuteAfterSync = execAfterSync.InnerText;
						}

						XmlElement execArguments = settings["ExecuteArguments"];
						if (execArguments != null) {
							ExecuteArguments = execArguments.InnerText;
						}

						XmlElement smartlistFolder = settings["StockSmartlistFolder"];
						if (smartlistFolder != null) {
							SmartlistFolder = smartlistFolder.InnerText;
						}

						XmlElement smartlistName = settings["StockSmartlistName"];
						if (smartlistName != null) {
							SmartlistName = smartlistName.InnerText;
						}

						Playlists.Clear();

						XmlElement libraries = settings["Libraries"];
						// Each Library adds one entry under its Name to each of the five
						// per-library collections. A repeated Name throws at the first Add and
						// ends loading, so no part of the duplicate is stored.
						foreach (XmlElement library in libraries) {
							if (library.Name != "Library") {
								continue;
							}

							XmlAttribute libName = library.Attributes["Name"];
							if (libName != null) {
								string name = libName.InnerText;
								XmlAttribute attribute = library.Attributes["Options"];
								if (attribute != null) {
									ulong libraryOptions;
									// A bad hex value leaves libraryOptions at 0, which is still
									// stored.
									ulong.TryParse(attribute.InnerText, NumberStyles.AllowHexSpecifier, null, out libraryOptions);
									LibraryOptions.Add(name, libraryOptions);
								} else {
									LibraryOptions.Add(name, 0);
								}

								SqlConfiguration sql = new SqlConfiguration();
								
								attribute = library.Attributes["Type"];
								if (attribute != null) {
									// Enum.TryParse leaves sql.Type at its default when the text
									// is not a member name.
									Enum.TryParse(attribute.InnerText, out sql.Type);
								}

								attribute = library.Attributes["Server"];
								if (attribute != null) {
									sql.Server = attribute.InnerText;
								}

								attribute = library.Attributes["DB"];
								if (attribute != null) {
									sql.Database = attribute.InnerText;
								}

								attribute = library.Attributes["UID"];
								if (attribute != null) {
									sql.UserID = attribute.InnerText;
								}

								attribute = library.Attributes["PWD"];
								if (attribute != null && attribute.InnerText != string.Empty) {
									// The stored password is decrypted with a key that is itself
									// decrypted from Encryption.Passes[0]; Save encrypts with the
									// same derived key, so both sides must keep using that entry.
									sql.Password = Encryption.Decrypt(attribute.InnerText, Encryption.Decrypt(Encryption.Passes[0], Encryption.Pass));
								}

								attribute = library.Attributes["WinAuth"];
								if (attribute != null) {
									bool.TryParse(attribute.InnerText, out sql.UseWindowsAuthentication);
								}

								SqlConfigurations.Add(name, sql);

								Dictionary<string, FieldItem> fieldsItems = new Dictionary<string, FieldItem>();
								Fields.Add(name, fieldsItems);
								// The Fields, Playlists and Actions child elements must be
								// present; iterating a missing one throws and ends loading through
								// the outer catch.
								foreach (XmlElement field in library["Fields"]) {
									if (field.Name != "Field") {
										continue;
									}

									FieldItem newField = new FieldItem();
									newField.Name = field.InnerText;

									attribute = field.Attributes["Type"];
									if (attribute != null) {
										Enum.TryParse(attribute.InnerText, out newField.Type);
									}

									attribute = field.Attributes["AllowNULL"];
									if (attribute != null) {
										bool.TryParse(attribute.InnerText, out newField.AllowNULL);
									}

									attribute = field.Attributes["Selected"];
									if (attribute != null) {
										bool.TryParse(attribute.InnerText, out newField.Selected);
									}

									// Fields are keyed by name, so two Field elements with the
									// same text throw here.
									fieldsItems.Add(newField.Name, newField);
								}

								Dictionary<string, PlaylistItem> playlistItems = new Dictionary<string, PlaylistItem>();
								Playlists.Add(name, playlistItems);
								foreach (XmlElement playlist in library["Playlists"]) {
									if (playlist.Name != "Playlist") {
										continue;
									}

									PlaylistItem newPlaylist = new PlaylistItem();
									newPlaylist.Path = playlist.InnerText;

									attribute = playlist.Attributes["Selected"];
									if (attribute != null) {
										bool.TryParse(attribute.InnerText, out newPlaylist.Selected);
									}
									
									// Playlists are keyed by path, so a path may appear only once
									// per library.
									playlistItems.Add(newPlaylist.Path, newPlaylist);
								}

								// Actions are kept in a list, which keeps file order and allows
								// repeated entries.
								List<ActionItem> actionItems = new List<ActionItem>();
								Actions.Add(name, actionItems);
								foreach (XmlElement action in library["Actions"]) {
									if (action.Name != "Action") {
										continue;
									}

									ActionItem newAction = new ActionItem();
									newAction.StoredProcedureName = action.InnerText;

									attribute = action.Attributes["Type"];
									if (attribute != null) {
										Enum.TryParse(attribute.InnerText, out newAction.Type);
									}

									attribute = action.Attributes["Selected"];
									if (attribute != null) {
										bool.TryParse(attribute.InnerText, out newAction.Selected);
									}

									actionItems.Add(newAction);
								}
							}
						}
					}
				}
			} catch { }
		}

		/// <summary>
		/// Builds a new list on every call, so callers can change it freely. The five actions come
		/// in the order Setup, InsertFile, InsertPlaylist, InsertPlaylistFile, Finalize, each using
		/// its default stored procedure from SqlWorker, with Selected left at its default.
		/// </summary>
		public static List<ActionItem> GetDefaultActions() {
			List<ActionItem> actionItems = new List<ActionItem>();

			ActionItem setup = new ActionItem();
			setup.Type = ActionTypeEnum.Setup;
			setup.StoredProcedureName = SqlWorker.DefaultSetupStoredProcedure;
			actionItems.Add(setup);
			
			ActionItem insertFile = new ActionItem();
			insertFile.Type = ActionTypeEnum.InsertFile;
			insertFile.StoredProcedureName = SqlWorker.DefaultInsertFileStoredProcedure;
			actionItems.Add(insertFile);
			
			ActionItem insertPlaylist = new ActionItem();
			insertPlaylist.Type = ActionTypeEnum.InsertPlaylist;
			insertPlaylist.StoredProcedureName = SqlWorker.DefaultInsertPlaylistStoredProcedure;
			actionItems.Add(insertPlaylist);
			
			ActionItem insertPlaylistFile = new ActionItem();
			insertPlaylistFile.Type = ActionTypeEnum.InsertPlaylistFile;
			insertPlaylistFile.StoredProcedureName = SqlWorker.DefaultInsertPlaylistFileStoredProcedure;
			actionItems.Add(insertPlaylistFile);
			
			ActionItem finalize = new ActionItem();
			finalize.Type = ActionTypeEnum.Finalize;
			finalize.StoredProcedureName = SqlWorker.DefaultFinalizeStoredProcedure;
			actionItems.Add(finalize);

			return actionItems;
		}
			
		/// <summary>
		/// Builds a new dictionary of 29 fields keyed by name on each call. Only Name and Type are
		/// set, so AllowNULL and Selected keep their defaults; adding a name twice would throw.
		/// </summary>
		public static Dictionary<string, FieldItem> GetDefaultFields() {
			Dictionary<string, FieldItem> fieldItems = new Dictionary<string, FieldItem>();
			
			FieldItem field = new FieldItem();
			field.Name = "Album Gain";
			field.Type = FieldTypeEnum.Float;
			fieldItems.Add(field.Name, field);
			
			field = new FieldItem();
			field.Name = "Bit Depth";
			field.Type = FieldTypeEnum.Int;
			fieldItems.Add(field.Name, field);
			
			field = new FieldItem();
			field.Name = "BPM";
			field.Type = FieldTypeEnum.Int;
			fieldItems.Add(field.Name, field);			

			field = new FieldItem();
			field.Name = "Channels";
			field.Type = FieldTypeEnum.Int;
			fieldItems.Add(field.Name, field);
			
			field = new FieldItem();
			field.Name = "Complete Album";
			field.Type = FieldTypeEnum.Bit;
			fieldItems.Add(field.Name, field);
			
			field = new FieldItem();
			field.Name = "Date";
			field.Type = FieldTypeEnum.DateTime;
			fieldItems.Add(field.Name, field);
			
			field = new FieldItem();
			field.Name = "Date (day)";
			field.Type = FieldTypeEnum.Int;
			fieldItems.Add(field.Name, field);
			
			field = new FieldItem();
			field.Name = "Date (year)";
			field.Type = FieldTypeEnum.Int;
			fieldItems.Add(field.Name, field);
			
			field = new FieldItem();
			field.Name = "Date Created";
			field.Type = FieldTypeEnum.DateTime;
			fieldItems.Add(field.Name, field);
			
			field = new FieldItem();
			field.Name = "Date Imported";
			field.Type = FieldTypeEnum.DateTime;
			fieldItems.Add(field.Name, field);
			
			field = new FieldItem();
			field.Name = "Date Modified";
			field.Type = FieldTypeEnum.DateTime;
			fieldItems.Add(field.Name, field);
			
			field = new FieldItem();
			field.Name = "Disc #";
			field.Type = FieldTypeEnum.Int;
			fieldItems.Add(field.Name, field);			

			field = new FieldItem();
			field.Name = "Duration";
			field.Type = FieldTypeEnum.Int;
			fieldItems.Add(field.Name, field);			

			field = new FieldItem();
			field.Name = "Height";
			field.Type = FieldTypeEnum.Int;
			fieldItems.Add(field.Name, field);
			
			field = new FieldItem();
			field.Name = "Intensity";
			field.Type = FieldTypeEnum.Int;
			fieldItems.Add(field.Name, field);			

			field = new FieldItem();
			field.Name = "Last Played";
			field.Type = FieldTypeEnum.DateTime;
			fieldItems.Add(field.Name, field);
			
			field = new FieldItem();
			field.Name = "Last Skipped";
			field.Type = FieldTypeEnum.DateTime;
			fieldItems.Add(field.Name, field);
			
			field = new FieldItem();
			field.Name = "Mix Album";
			field.Type = FieldTypeEnum.Bit;
			fieldItems.Add(field.Name, field);
			
			field = new FieldItem();
			field.Name = "Number Plays";
			field.Type = FieldTypeEnum.Int;
			fieldItems.Add(field.Name, field);
			
			field = new FieldItem();
			field.Name = "Peak Level";
			field.Type = FieldTypeEnum.Int;
			fieldItems.Add(field.Name, field);
			
			field = new FieldItem();
			field.Name = "Rating";
			field.Type = FieldTypeEnum.Int;
			fieldItems.Add(field.Name, field);
			
			field = new FieldItem();
			field.Name = "Recording Rule ID";
			field.Type = FieldTypeEnum.Int;
			fieldItems.Add(field.Name, field);
			
			field = new FieldItem();
			field.Name = "Removable";
			field.Type = FieldTypeEnum.Bit;
			fieldItems.Add(field.Name, field);
			
			field = new FieldItem();
			field.Name = "Replay Gain";
			field.Type = FieldTypeEnum.Float;
			fieldItems.Add(field.Name, field);
			
			field = new FieldItem();
			field.Name = "Rotation";
			field.Type = FieldTypeEnum.Int;
			fieldItems.Add(field.Name, field);
			
			field = new FieldItem();
			field.Name = "Sample Rate";
			field.Type = FieldTypeEnum.Int;
			fieldItems.Add(field.Name, field);
			
			field = new FieldItem();
			field.Name = "Skip Count";
			field.Type = FieldTypeEnum.Int;
			fieldItems.Add(field.Name, field);
			
			field = new FieldItem();
			field.Name = "Track #";
			field.Type = FieldTypeEnum.Int;
			fieldItems.Add(field.Name, field);
			
			field = new FieldItem();
			field.Name = "Width";
			field.Type = FieldTypeEnum.Int;
			fieldItems.Add(field.Name, field);
			
			return fieldItems;
		}

		/// <summary>
		/// Writes the height and width passed in, not the MainWindowHeight and MainWindowWidth
		/// fields. On any exception, including a library name missing from SqlConfigurations,
		/// Fields, Playlists or Actions, the user is shown the message and nothing is written to
		/// the file.
		/// </summary>
		public static void Save(int h, int w) {
			try {
				using (MemoryStream f = new MemoryStream()) {
					XmlWriterSettings writerSettings = new XmlWriterSettings();
					writerSettings.Indent = true;
					XmlWriter writer = null;

					try {
						writer = XmlWriter.Create(f, writerSettings);

						writer.WriteStartDocument();
						writer.WriteStartElement("SqlMyTunesMC");

						writer.WriteStartAttribute("Version");
						// Written in dotted form; the constructor turns it into a four-digit
						// number when reading.
						writer.WriteString(AboutBox.AssemblyVersion);
						writer.WriteEndAttribute();

						writer.WriteStartAttribute("License");
						writer.WriteString(LicenseKey);
						writer.WriteEndAttribute();

						writer.WriteStartAttribute("Owner");
						writer.WriteString(LicenseHolder);
						writer.WriteEndAttribute();

						writer.WriteStartAttribute("MainWindowHeight");
						writer.WriteString(h.ToString());
						writer.WriteEndAttribute();

						writer.WriteStartAttribute("MainWindowWidth");
						writer.WriteString(w.ToString());
						writer.WriteEndAttribute();

						writer.WriteStartElement("Settings");

						writer.WriteStartElement("Options");
						writer.WriteString(Options.ToString("X"));
						writer.WriteEndElement();

						writer.WriteStartElement("LastEvterixUpdate");
						// Uses the exact format the constructor passes to ParseExact.
						writer.WriteString(LastEvterixUpdate.ToString("yyyyMMddHHmmss"));
						writer.WriteEndElement();

						writer.WriteStartElement("LatestVersion");
						// Written as the already normalized number, for example 1250, which the
						// constructor reads back without padding.
						writer.WriteString(LatestVersion.ToString());
						writer.WriteEndElement();

						writer.WriteStartElement("WaitOnLibraryLoadError");
						writer.WriteString(WaitOnLibraryLoadError.ToString());
						writer.WriteEndElement();

						writer.WriteStartElement("LibraryLoadRetries");
						writer.WriteString(LibraryLoadRetries.ToString());
						writer.WriteEndElement();

						writer.WriteStartElement("StockSmartlistFolder");
						writer.WriteString(SmartlistFolder);
						writer.WriteEndElement();

						writer.WriteStartElement("StockSmartlistName");
						writer.WriteString(SmartlistName);
						writer.WriteEndElement();

						writer.WriteStartElement("ExecuteAfterExport");
						writer.WriteString(ExecuteAfterSync);
						writer.WriteEndElement();

						writer.WriteStartElement("ExecuteArguments");
						writer.WriteString(ExecuteArguments);
						writer.WriteEndElement();

						writer.WriteStartElement("Libraries");
						// Iteration is driven by LibraryOptions, so a library present only in the
						// other dictionaries is not saved.
						foreach (string name in LibraryOptions.Keys) {
							writer.WriteStartElement("Library");

							writer.WriteStartAttribute("Name");
							writer.WriteString(name);
							writer.WriteEndAttribute();

							writer.WriteStartAttribute("Options");
							writer.WriteString(LibraryOptions[name].ToString("X"));
							writer.WriteEndAttribute();

							SqlConfiguration sql = SqlConfigurations[name];
							
							writer.WriteStartAttribute("Type");
							writer.WriteString(sql.Type.ToString());
							writer.WriteEndAttribute();

							writer.WriteStartAttribute("Server");
							writer.WriteString(sql.Server);
							writer.WriteEndAttribute();

							writer.WriteStartAttribute("DB");
							writer.WriteString(sql.Database);
							writer.WriteEndAttribute();

							writer.WriteStartAttribute("UID");
							writer.WriteString(sql.UserID);
							writer.WriteEndAttribute();

							writer.WriteStartAttribute("PWD");
							// An empty password is written as an empty attribute, which the
							// constructor skips instead of decrypting.
							if (sql.Password != string.Empty) {
								writer.WriteString(Encryption.Encrypt(sql.Password, Encryption.Decrypt(Encryption.Passes[0], Encryption.Pass)));
							} else {
								writer.WriteString(string.Empty);
							}
							writer.WriteEndAttribute();

							writer.WriteStartAttribute("WinAuth");
							writer.WriteString(sql.UseWindowsAuthentication.ToString());
							writer.WriteEndAttribute();

							Dictionary<string, FieldItem> fieldsItems = Fields[name];
							writer.WriteStartElement("Fields");
							foreach (FieldItem fieldItem in fieldsItems.Values) {
								writer.WriteStartElement("Field");
								
								writer.WriteStartAttribute("Type");
								writer.WriteString(fieldItem.Type.ToString());
								writer.WriteEndAttribute();
								
								writer.WriteStartAttribute("AllowNULL");
								writer.WriteString(fieldItem.AllowNULL.ToString());
								writer.WriteEndAttribute();
								
								writer.WriteStartAttribute("Selected");
								writer.WriteString(fieldItem.Selected.ToString());
								writer.WriteEndAttribute();
								
								// The field name becomes the element text, after the attributes,
								// matching how the constructor reads field.InnerText.
								writer.WriteString(fieldItem.Name);
								
								writer.WriteEndElement();
							}
							writer.WriteEndElement();

							Dictionary<string, PlaylistItem> playlistItems = Playlists[name];
							writer.WriteStartElement("Playlists");
							foreach (PlaylistItem playlistItem in playlistItems.Values) {
								writer.WriteStartElement("Playlist");
								
								writer.WriteStartAttribute("Selected");
								writer.WriteString(playlistItem.Selected.ToString());
								writer.WriteEndAttribute();
								
								writer.WriteString(playlistItem.Path);
								
								writer.WriteEndElement();
							}
							writer.WriteEndElement();

							List<ActionItem> actionItems = Actions[name];
							writer.WriteStartElement("Actions");
							foreach (ActionItem actionItem in actionItems) {
								writer.WriteStartElement("Action");
								
								writer.WriteStartAttribute("Type");
								writer.WriteString(actionItem.Type.ToString());
								writer.WriteEndAttribute();
								
								writer.WriteStartAttribute("Selected");
								writer.WriteString(actionItem.Selected.ToString());
								writer.WriteEndAttribute();
								
								writer.WriteString(actionItem.StoredProcedureName);
								
								writer.WriteEndElement();
							}
							writer.WriteEndElement();

							writer.WriteEndElement();
						}
						// Closes Libraries, then Settings and the root element, in that order.
						writer.WriteEndElement();

						writer.WriteEndElement();
						writer.WriteEndElement();
					} finally {
						if (writer != null) {
							// Closing the writer flushes its buffered output into the memory
							// stream, so it must happen before the stream's bytes are copied to
							// the file.
							writer.Close();
						}
					}
					// The file is replaced only by a whole document, so a failure above leaves it as it was.
					File.WriteAllBytes(Filename, f.ToArray());
				}
			} catch (Exception ex) {
				// Failures are reported to the user instead of being thrown, so callers of Save
				// never see an exception.
				MessageBox.Show("The settings could not be saved. " + ex.Message, AboutBox.AssemblyTitle);
			}
		}
			
		/// <summary>
		/// Encrypts the name with a key decrypted from Encryption.Passes[1], takes the MD5 text of
		/// the result, and compares it to the key with case-sensitive equality.
		/// </summary>
		public static bool TestLicense(string name, string key) {
			string license = Encryption.TextToMD5(Encryption.Encrypt(name, Encryption.Decrypt(Encryption.Passes[1], Encryption.Pass)));
			return license == key;
		}
	}
}
