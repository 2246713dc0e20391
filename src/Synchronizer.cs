/*
 * Exports the player's libraries to a SQL database through stored procedures, and can write SQL
 * results back into the player. Start runs Go on a worker thread. Go opens the Logger, gets the
 * MCAutomation object, runs Synchronize and reports progress, ending with an event that carries
 * the final status. Synchronize_Work goes through each selected library: pass 1 creates and runs
 * setup, insert and finalize procedures over playlists and tracks, and pass 2 copies
 * update-procedure results into file fields and rebuilds playlists from playlist-management
 * results. The Running status is the state shared with the caller, and CheckCurrentStatus reads it
 * inside the loops to abort when a stop, close or shutdown request has been set.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Threading;

using MediaCenter;

namespace SqlMyTunesMC
{
	/// <summary>
	/// Holds only the Running status and the UpdateProgress subscribers as instance state, so one
	/// instance runs one synchronization at a time.
	/// </summary>
	public class Synchronizer
	{
		/// <summary>
		/// Window message ID used for every PostMessage call below; each call passes a different
		/// wParam.
		/// </summary>
		private const uint WM_MJ_AUTOMATION = 33768;

		/// <summary>
		/// Win32 PostMessage queues the message and returns without waiting, so code after each
		/// call cannot assume the player has acted on it yet.
		/// </summary>
		[System.Runtime.InteropServices.DllImport("user32.dll", EntryPoint = "PostMessage", CharSet = System.Runtime.InteropServices.CharSet.Auto, SetLastError = true)]
		public static extern bool PostMessage(System.IntPtr hWnd, uint Msg, uint wParam, uint lParam);

		/// <summary>
		/// Read and written by both the caller's thread and the worker thread, so it is only
		/// accessed through the locking Running property.
		/// </summary>
		private StatusEnum _running = StatusEnum.Idle;
		public StatusEnum Running
		{
			get
			{
				lock(this)
				{
					return this._running;
				}
			}
			set
			{
				lock(this)
				{
					this._running = value;
				}
			}
		}

		/// <summary>
		/// Every progress notice, from plain text to counters to the final exit notice, goes
		/// through this one delegate, and it is raised from the worker thread.
		/// </summary>
		public delegate void ProgressEventHandler(ProgressEventArgs e);
		public event ProgressEventHandler UpdateProgress;

		/// <summary>
		/// Returns at once and does nothing if a run is in progress or its status has not yet gone
		/// back to Idle. A null execItems selects the full run (both passes), and a non-null list
		/// runs only pass 2 with exactly those actions.
		/// </summary>
		public void Start(string logFilename, Dictionary<string, int> libraries, List<ActionItem> execItems)
		{
			// Checking and setting the status are separate steps, so two calls at once could both
			// pass. The status changes to Running before the thread starts, so neither the thread's
			// own final status nor a stop request is overwritten.
			if(this.Running != StatusEnum.Idle) return;

			// Go takes a single object, so the three arguments are packed into an array whose
			// order must match the casts at the top of Go.
			System.Threading.Thread runThread = new System.Threading.Thread(new ParameterizedThreadStart(this.Go));
			this.Running = StatusEnum.Running;
			runThread.Start(new object[]{logFilename, libraries, execItems});
		}
		/// <summary>
		/// Thread body. Steps run in a fixed order: the log is deleted before Logger.Create, the
		/// footer is written before Logger.Destroy, and the COM object is released last. Exceptions
		/// from logging setup or teardown reach the outer catch and are shown as a progress message
		/// rather than ending the thread.
		/// </summary>
		private void Go(object o)
		{
			object[] args = (object[])o;
			string logfile = (string)args[0];
			Dictionary<string, int> libraries = (Dictionary<string, int>)args[1];
			List<ActionItem> execItems = (List<ActionItem>)args[2];

			// success becomes true only when Synchronize returns without throwing; resultingXML
			// stays null unless the clipboard log option is on.
			bool success = false;
			string resultingXML = null;
			try
			{
				#region Cleanup previous old log file
				// A failed delete is ignored, so a locked old log file does not stop the run.
				try
				{
					if(File.Exists(logfile))
						File.Delete(logfile);
				}
					#region catch any/all exceptions
				catch(System.Exception e)
				{
					//vital not to fail here, otherwise logging will stop
				}
				#endregion
				#endregion

				#region Create Log File
				// The LogToClipboard option keeps the log in memory, and Destroy(true) then returns
				// its XML, which is put on the clipboard at exit.
				if((Settings.Options & (ulong)EOptions.LogToClipboard) > 0)
					Logger.Create();
				else
					Logger.Create(logfile);
				#endregion

				// Once Logger.Create has run, this try makes sure Logger.Destroy is called
				// whatever happens during synchronization.
				try
				{
					Logger.WriteHeader();

					#region Synchronize
					string resultString = string.Empty;
					string exceptionString = string.Empty;
					MCAutomation mc = null;
					int[] resultValue = null;
					try
					{
						this.UpdateProgress(new ProgressEventArgs("Looking for MC..."));
						mc = GetJRMediaCenter();

						Logger.WriteMCHeader(mc);
						// Posted once, before any library is loaded; pass 2 posts the same message
						// again after its updates.
						Synchronizer.PostMessage(new System.IntPtr(mc.GetWindowHandle()), WM_MJ_AUTOMATION, 22007, 0);

						// Returns {first-pass track count, second-pass count}; the first entry
						// stays 0 when execItems is given because pass 1 is skipped.
						resultValue = Synchronize(mc, libraries, execItems);
						#region Evaluate return
						resultString = "Successful";
						success = true;
						#endregion
					}
					#region catch exceptions
					catch(UserAbortException e)
					{
						resultString = e.Message;
					}
					catch(System.Exception e)
					{
						// The exception text is kept separate so the log footer records the real
						// message while the progress display only points to the log.
						resultString = "Please review the log for further detail.";
						exceptionString = e.Message;
					}
					#endregion

					#region finally: cleanup
					finally
					{
						// The nested try makes sure the COM object is released even if the
						// progress handler or the footer write throws.
						try
						{
							this.UpdateProgress(new ProgressEventArgs("Cleaning up..."));
							#region Notify Result
							// resultValue is non-null only when Synchronize returned, so a user
							// abort and an error both take the unsuccessful branch.
							if(resultValue != null)
								this.UpdateProgress(new ProgressEventArgs("Successfully exported {0} entries.", resultValue[0]));
							else
								this.UpdateProgress(new ProgressEventArgs("Synchronize unsuccessful. {0}", resultString));
							#endregion

							// The footer gets the exception message when there was one, else the
							// result text: "Successful" or the abort reason.
							Logger.WriteFooter(resultValue, exceptionString == string.Empty ? resultString : exceptionString);
						}
						#region finally
						finally
						{
							#region finally: Release Com Object
							// The reference is released explicitly and then dropped, so the
							// player's COM object is not held until the thread ends.
							if(mc != null)
							{
								if(System.Runtime.InteropServices.Marshal.IsComObject(mc))
									System.Runtime.InteropServices.Marshal.ReleaseComObject(mc);
								mc = null;
							}
							#endregion
							// Forces a collection so other COM wrappers created during the run,
							// such as files and playlists, can be finalized.
							System.GC.Collect();
						}
						#endregion
					}
					#endregion
					#endregion
				}
					#region finally: Destroy Log File
				finally
				{
					// Destroy(true) returns the in-memory log's XML for the exit notice; the
					// file-based log is just closed.
					if((Settings.Options & (ulong)EOptions.LogToClipboard) > 0)
						resultingXML = Logger.Destroy(true);
					else
						Logger.Destroy(false);
				}
				#endregion
			}
			#region catching exceptions
			catch(System.Exception e)
			{
				// Only failures outside the synchronization block reach here, for example in
				// Logger.Create or Logger.Destroy.
				this.UpdateProgress(new ProgressEventArgs(e.Message));
			}
			#endregion

			#region Notify Exit
			// A stop, close or shutdown request left in Running is reported as it is. Only a plain
			// Running status is turned into FinishingSuccessful or FinishingNotSuccessful before the
			// status goes back to Idle.
			StatusEnum previousStatus = this.Running;
			if(previousStatus == StatusEnum.Running)
			{
				previousStatus = success ? StatusEnum.FinishingSuccessful : StatusEnum.FinishingNotSuccessful;
				this.Running = previousStatus;
			}
			// The status always ends as Idle so Start can run again; the event below still carries
			// the status the run ended with.
			this.Running = StatusEnum.Idle;
			this.UpdateProgress(new ProgressEventArgs(true, previousStatus, resultingXML));
			#endregion
		}


		#region Synchronize
		/// <summary>
		/// Runs pass 1 only for a full run (execItems null), then always runs pass 2, each over all
		/// selected libraries in turn.
		/// </summary>
		private int[] Synchronize(MCAutomation mc, Dictionary<string, int> libraries, List<ActionItem> execItems)
		{
			int count_total = 0;


			if(execItems == null)
				count_total += this.Synchronize_FirstPass(mc, libraries);

			// In a full run pass 2 uses each library's own UpdatesToLibrary and PlaylistManagement
			// actions from Settings; otherwise it uses execItems for every library.
			int count_total_update = this.Synchronize_SecondPass(mc, libraries, execItems);


			return new int[]{count_total, count_total_update};
		}
		/// <summary>Performs setup and exports data</summary>
		private int Synchronize_FirstPass(MCAutomation mc, Dictionary<string, int> libraries)
		{
			return this.Synchronize_Work(mc, libraries, null, 1);
		}
		/// <summary>Performs updating of all files in the library</summary>
		private int Synchronize_SecondPass(MCAutomation mc, Dictionary<string, int> libraries, List<ActionItem> execItems)
		{
			return this.Synchronize_Work(mc, libraries, execItems, 2);
		}
		/// <summary>Work</summary>
		private int Synchronize_Work(MCAutomation mc, Dictionary<string, int> libraries, List<ActionItem> execItems, int pass)
		{
			// Shared by all libraries and both kinds of loop, so progress text is sent at most
			// about twice a second no matter which loop is running. Each selected library is
			// loaded in the player, its actions are sorted by type, a SqlWorker is opened, and the
			// work for the given pass is done. The returned count is tracks inserted in pass 1, or
			// field values set in pass 2.
			DateTime lastUpdatedProgressDisplay = DateTime.MinValue;

			int count_total = 0;

			// Settings.LibraryOptions, SqlConfigurations, Fields and Playlists are all indexed by
			// the library name, so each of them needs an entry for every key in libraries.
			foreach(string library in libraries.Keys)
			{
				int libraryIndex = libraries[library];
				ulong lo = Settings.LibraryOptions[library];
				// Bit 1 of the library options marks the library as selected; bit 2 (checked in
				// pass 1) asks for every file in the library to be exported too.
				if((lo & 1) == 0) continue;//skip library if it's not selected

				#region Load Library

				this.UpdateProgress(new ProgressEventArgs("Loading library {0}...", library));
				Synchronizer.ChangeMCLibrary(mc, libraryIndex, library);
				this.UpdateProgress(new ProgressEventArgs(true, libraryIndex, library));
				#endregion

				#region Prep Work

				#region SQL
				SqlConfiguration sqlConfig = Settings.SqlConfigurations[library];
				Dictionary<string, FieldItem> fields = Settings.Fields[library];
				Dictionary<string, PlaylistItem> playlists = Settings.Playlists[library];
				List<ActionItem> actions;
				// Settings actions are filtered by their Selected flag below; a caller-supplied
				// execItems list is used as it is, without that filter.
				if(execItems == null) actions = Settings.Actions[library];
				else actions = execItems;






				#region Get Actions
				List<ActionItem> setups = new List<ActionItem>();
				List<ActionItem> inserts_track = new List<ActionItem>();
				List<ActionItem> inserts_playlist = new List<ActionItem>();
				List<ActionItem> inserts_playlistTrack = new List<ActionItem>();
				List<ActionItem> finalizes = new List<ActionItem>();
				List<ActionItem> updateToLibrary = new List<ActionItem>();
				List<ActionItem> playlistManagementList = new List<ActionItem>();
				foreach(ActionItem item in actions)
				{
					if(execItems == null)
					{
						if(!item.Selected) continue;
					}
					// Action types not listed fall to default and are dropped; each list keeps the
					// order of the source list, which is the order its procedures run in.
					switch(item.Type)
					{
						case ActionTypeEnum.Setup: 
							setups.Add(item);
							break;
						case ActionTypeEnum.InsertFile:
							inserts_track.Add(item);
							break;
						case ActionTypeEnum.InsertPlaylist:
							inserts_playlist.Add(item);
							break;
						case ActionTypeEnum.InsertPlaylistFile:
							inserts_playlistTrack.Add(item);
							break;
						case ActionTypeEnum.Finalize:
							finalizes.Add(item);
							break;
						case ActionTypeEnum.UpdatesToLibrary:
							updateToLibrary.Add(item);
							break;
						case ActionTypeEnum.PlaylistManagement:
							playlistManagementList.Add(item);
							break;
						default:
							break;
					}
				}
				#endregion Get Actions




				#region Open SQL Connection
				this.UpdateProgress(new ProgressEventArgs("Opening SQL connection..."));
				SqlWorker sqlWorker;
				// Only the two SQL Server types are handled; any other type throws
				// NotSupportedException, which ends the whole run and not just this library.
				switch(sqlConfig.Type)
				{
					case SqlTypeEnum.MicrosoftSqlServer:
					case SqlTypeEnum.MicrosoftSqlExpress:
						sqlWorker = new MicrosoftSqlServerWorker(library, sqlConfig.Server, sqlConfig.Database, sqlConfig.UserID, sqlConfig.Password, sqlConfig.UseWindowsAuthentication);
						break;
					default:
						throw new System.NotSupportedException("Unknown SQL type supplied.");
				}
				// The worker is disposed at the end of each library, so the connection is never
				// shared between libraries.
				using(sqlWorker)
				{
					#endregion Open SQL Connection
					#endregion SQL
					#endregion Prep Work


					#region Do Work

					// Any pass value other than 1 or 2 does no SQL work after the library has been
					// loaded and the connection opened.
					if(pass == 1)
					{
						#region First Pass

						#region Recreate setup fields

						#region Get Fields
						List<FieldItem> flist = new List<FieldItem>();
						List<PlaylistItem> plist = new List<PlaylistItem>();
						// Fields are handled in sorted key order, so flist and the generated
						// procedures have the same column order on every run.
						List<string> fieldsSortedKeys = new List<string>(fields.Keys);
						fieldsSortedKeys.Sort();
						//modified order here because the setup procedure (index 0) must be created last
						foreach(string key in fieldsSortedKeys)
						{
							FieldItem fi = fields[key];
							if(!fi.Selected) continue;
							flist.Add(fi);
							// Fields that are neither VarChar nor DateTime have their Length
							// forced to 1; this changes the FieldItem held in Settings, not a
							// copy.
							if(fi.Type != FieldTypeEnum.VarChar && fi.Type != FieldTypeEnum.DateTime && fi.Length != 1) fi.Length = 1;
						}
						#endregion

						// Done before any MCTrack is built, since each track below reads its
						// values for flist.
						MCTrack.RefreshTemplate(flist);

						this.UpdateProgress(new ProgressEventArgs("Creating default setup procedures..."));
						// Default setup procedures are created before the user's setup procedures
						// run, so those can rely on them.
						sqlWorker.CreateDefaultSetupDBStoredProcedures(flist);

						#region Execute Setup
						foreach(ActionItem setup in setups)
						{
							this.UpdateProgress(new ProgressEventArgs("Executing setup procedure {0}...", setup.StoredProcedureName));
							sqlWorker.ExecuteSetupDBStoredProcedure(setup.StoredProcedureName);
						}
						#endregion

						this.UpdateProgress(new ProgressEventArgs("Creating default insert stored procedures..."));
						// Insert procedures are created after setup, so they are built on whatever
						// the setup procedures made.
						sqlWorker.CreateDefaultInsertDBStoredProcedures(flist);
						#endregion

						#region Fill In
						IMJFilesAutomation files = null;
						// files holds the full file list of the view scheme, used only when bit 2
						// of the library options is set.
						IMJSchemeAutomation vsa = mc.GetViewScheme(string.Empty);
						files = vsa.GetFiles();


						// Tracks a key once it has been exported, so a file that sits in several
						// playlists, or in a playlist and the library, gives only one track
						// insert. The capacity is just the library's file count.
						List<int> exportedTrackKeys = new List<int>(files.GetNumberFiles());

						IMJPlaylistsAutomation mcs = mc.GetPlaylists();
						// Each player playlist is matched against the settings playlists by full
						// name; for example path "Rock" and name "Best" give "Rock\Best", and an
						// empty path gives just "Best".
						for(int j = 0, count_playlists = mcs.GetNumberPlaylists(); j < count_playlists; j++)
						{
							CheckCurrentStatus();

							IMJPlaylistAutomation mc_p = mcs.GetPlaylist(j);
							string playlistPath = mc_p.Path.Trim();
							string playlistName = mc_p.Name.Trim();
							string playlistFullname;
							if(playlistPath == string.Empty) playlistFullname = playlistName;
							else playlistFullname = playlistPath + '\\' + playlistName;
							PlaylistItem playlist_DAT;
							if(playlists.TryGetValue(playlistFullname, out playlist_DAT))
							{
								// Folders and unselected playlists are skipped, along with all of
								// their files.
								if(!playlist_DAT.Folder && playlist_DAT.Selected)
								{

									playlist_DAT.Name = playlistName;


									playlist_DAT.Notes = mc_p.Get("Notes");

									// The player's playlist ID is used as the SQL key, and it
									// links playlist rows to playlist-track rows below.
									int playlistKey = mc_p.GetID();
									#region Select Insert SP (for playlists)
									// Smart playlists also export their search expression, read
									// into the settings item; both overloads are called once for
									// each InsertPlaylist action.
									if(playlist_DAT.Smart)
									{
										playlist_DAT.Expression = mc_p.Get("Search");
										foreach(ActionItem ai in inserts_playlist)
											sqlWorker.InsertPlaylistEntry(ai.StoredProcedureName, playlistKey, playlistName, playlistPath, playlist_DAT.Expression, playlist_DAT.Notes);
									}
									else
									{
										foreach(ActionItem ai in inserts_playlist)
											sqlWorker.InsertPlaylistEntry(ai.StoredProcedureName, playlistKey, playlistName, playlistPath, playlist_DAT.Notes);
									}
									#endregion

									#region Export Playlist Items
									plist.Add(playlist_DAT);

									#region Get Playlist Items
									// The first progress notice resets the bar to the range
									// 1..countFiles before the loop sends positions.
									IMJFilesAutomation mcplf = mc_p.GetFiles();
									int countFiles = mcplf.GetNumberFiles();
									this.UpdateProgress(new ProgressEventArgs(1, countFiles, 1));
									for(int k = 0, kk = 1; k < countFiles; k++, kk++)
									{
										// Throttled: sends the position only if more than 0.5 s
										// has passed since the last notice, or on the last item.
										// With 3 files read quickly, only kk=1 (after a gap) and
										// kk=3 are likely to be shown.
										if(System.DateTime.Now > lastUpdatedProgressDisplay.AddSeconds(.5) || kk == countFiles)
										{
											this.UpdateProgress(new ProgressEventArgs(kk, "Exporting {0} of {1} of playlist \"{2}\"", kk, countFiles, playlistFullname));
											lastUpdatedProgressDisplay = System.DateTime.Now;
										}

										CheckCurrentStatus();
										IMJFileAutomation mcf = mcplf.GetFile(k);
										int trackKey = mcf.GetKey();
										// Contains is a linear search over the list, so each check
										// costs time in proportion to the number of tracks
										// exported so far.
										if(!exportedTrackKeys.Contains(trackKey))
										{
											#region Add New Track
											MCTrack mct = new MCTrack(trackKey, mcf, flist);

											#region Select Insert SP (for tracks)
											foreach(ActionItem ai in inserts_track)
												sqlWorker.InsertFileEntry(ai.StoredProcedureName, trackKey, flist, mct.Values);
											#endregion

											exportedTrackKeys.Add(trackKey);
											count_total++;
											#endregion
										}
										#region Select Insert SP (for playlist items)
										// Playlist-track rows are written for every entry,
										// duplicates too, with kk as the 1-based position in the
										// playlist.
										foreach(ActionItem ai in inserts_playlistTrack)
											sqlWorker.InsertPlaylistFileEntry(ai.StoredProcedureName, trackKey, playlistKey, kk);
										#endregion
									}
									#endregion

									#endregion                                
								}
							}
						}
						#region Fill In whole library
						//instead of doing "all files" which might not include some smart playlist items
						if((lo & 2) > 0)
						{
							// Runs after the playlists, so tracks already exported through a
							// playlist are not inserted again here.
							int allFilesCount = files.GetNumberFiles();
							this.UpdateProgress(new ProgressEventArgs(1, allFilesCount, 1));
							for(int k = 0, kk = 1; k < allFilesCount; k++, kk++)
							{
								if(System.DateTime.Now > lastUpdatedProgressDisplay.AddSeconds(.5) || kk == allFilesCount)
								{
									this.UpdateProgress(new ProgressEventArgs(kk, "Exporting {0} of {1} of library \"{2}\"", kk, allFilesCount, library));
									lastUpdatedProgressDisplay = System.DateTime.Now;
								}

								CheckCurrentStatus();
								IMJFileAutomation mcf = files.GetFile(k);
								int trackKey = mcf.GetKey();
								if(!exportedTrackKeys.Contains(trackKey))
								{
									#region Add New Track
									MCTrack mct = new MCTrack(trackKey, mcf, flist);

									#region Select Insert SP (for tracks)
									foreach(ActionItem ai in inserts_track)
										sqlWorker.InsertFileEntry(ai.StoredProcedureName, trackKey, flist, mct.Values);
									#endregion

									exportedTrackKeys.Add(trackKey);
									count_total++;
									#endregion
								}
							}
						}
						#endregion

						#region Cleanup Obsolete Entries
						// Receives plist, the playlists that were actually exported, along with
						// the fields.
						sqlWorker.CreateDefaultFinalizeDBStoredProcedures(flist, plist);
						#endregion
						// User finalize procedures run after the default finalize procedures have
						// been created.
						foreach(ActionItem finalize in finalizes)
							sqlWorker.ExecuteFinalizeDBStoredProcedure(finalize.StoredProcedureName);
						#endregion
						#endregion
					}
					else if(pass == 2)
					{
						#region Second Pass

						#region Update Library Actions

						// Each update procedure returns a DataSet; each table must have a FileKey
						// column, and its other columns name player fields to set.
						foreach(ActionItem update in updateToLibrary)
						{
							this.UpdateProgress(new ProgressEventArgs("Executing update: " + update.StoredProcedureName));

							using(DataSet ds = sqlWorker.ExecuteUpdateLibraryStoredProcedure(update.StoredProcedureName))
							{
							#region | Each table in the dataset
							foreach(DataTable dt in ds.Tables)
							{
								#region | declare vars
								int columnKeySchemaIndex = -1;
								int columnKeyIndex;
								int columnKeyIndex_max;
								object columnValue;
								string columnValueString;
								#endregion | declare vars

								#region | identify the index for the key column
								// This loop does not stop at FileKey, so if several columns match,
								// the last one is used. Any other column not in the settings
								// fields is created in the player as a text field before rows are
								// written.
								for(columnKeyIndex = 0, columnKeyIndex_max = dt.Columns.Count; columnKeyIndex < columnKeyIndex_max; columnKeyIndex++)
								{
									DataColumn dc = dt.Columns[columnKeyIndex];
									if(dc.ColumnName.Equals("FileKey", StringComparison.CurrentCultureIgnoreCase))
									{
										columnKeySchemaIndex = columnKeyIndex;
									}
									else if(!fields.ContainsKey(dc.ColumnName))
									{//add the field name if it doesn't exist
										IMJFieldsAutomation mcfs = mc.GetFields();
										mcfs.CreateFieldSimple(dc.ColumnName, dc.ColumnName, (int)eMC_FieldType.TEXT, 0);
									}
								}
								#endregion | identify the index for the key column


								// A table without FileKey is logged and skipped; the other tables
								// and actions go on.
								if(columnKeySchemaIndex < 0) Logger.WriteError("There is no FileKey column returned in the dataset.");
								else
								{
									int counter_rows = 1;
									this.UpdateProgress(new ProgressEventArgs(counter_rows, dt.Rows.Count, 1));

									#region | each row
									foreach(DataRow dr in dt.Rows)
									{
										//identify the track to modify
										if(System.DateTime.Now > lastUpdatedProgressDisplay.AddSeconds(.5) || counter_rows == dt.Rows.Count)
										{
											this.UpdateProgress(new ProgressEventArgs(counter_rows));
											lastUpdatedProgressDisplay = System.DateTime.Now;
										}
										counter_rows++;
										CheckCurrentStatus();

										// The key column must hold an int; any other type throws
										// InvalidCastException and ends the run.
										int key = (int)dr[columnKeySchemaIndex];
										#region | update each column
										for(columnKeyIndex = 0, columnKeyIndex_max = dt.Columns.Count; columnKeyIndex < columnKeyIndex_max; columnKeyIndex++)
										{
											DataColumn dc = dt.Columns[columnKeyIndex];
											if(dc.ColumnName.Equals("FileKey", StringComparison.CurrentCultureIgnoreCase)) continue;

											columnValue = dr[dc.ColumnName];
											columnValueString = string.Empty;
											// The file is looked up again for every column of the
											// row.
											IMJFileAutomation mcf = mc.GetFileByKey(key);
											// A DBNull value is written as an empty string, so the
											// field is cleared rather than left unchanged.
											if(columnValue is System.DBNull)
											{
												columnValueString = string.Empty;
											}
											else if(columnValue is System.DateTime)
											{
												System.DateTime columnValueDateTime = (System.DateTime)columnValue;

												// Date columns are written as seconds since
												// MC.BASEDATE, and all other DateTime columns as
												// days since App.NULLDATE.
												switch(dc.ColumnName)
												{
													#region c# date to vb date
													case "Date":
													case "Date Created":
													case "Date Imported":
													case "Date Modified":
													case "Last Played":
													case "Last Skipped":
														// The local UTC offset is taken away first; a result
														// before BASEDATE is clamped to it and then gives an
														// empty string. For example, 90 seconds after
														// BASEDATE (after the offset) gives "90".
														columnValueDateTime = columnValueDateTime.Subtract(System.TimeZone.CurrentTimeZone.GetUtcOffset(columnValueDateTime));
														//The Media Center stores 'date created' and 'date modified' dates as Date data type.
														//The Date data type can hold dates from January 1, 100 through December 31, 9999.
														if(columnValueDateTime < MC.BASEDATE) columnValueDateTime = MC.BASEDATE;

														//The Media Center has these zeroed out, and sets them to 0.0 before comparing date stuff
														System.TimeSpan ts = columnValueDateTime.Subtract(MC.BASEDATE);
														columnValueString = ts.TotalSeconds > 0 ? ts.TotalSeconds.ToString() : string.Empty;

														break;
													#endregion c# date to vb date
													#region c# date to vb date, don't fill-in in case of error
													case "Playback High Point":
													case "Playback Time":
													default:
														// For example, a value 1.5 days after App.NULLDATE
														// gives "1.5", with the decimal separator set by the
														// current culture; zero or earlier gives an empty
														// string.
														System.TimeSpan columnValueTimeSpan = columnValueDateTime.Subtract(App.NULLDATE);
														columnValueString = columnValueTimeSpan.TotalDays > 0 ? columnValueTimeSpan.TotalDays.ToString() : string.Empty;
														break;
														#endregion c# date to vb date, don't fill-in in case of error
												}
											}
											else
												columnValueString = dr[dc.ColumnName].ToString();

											#region Add Value

											// A failed Set is logged and skipped, so one bad
											// column does not stop the row; count_total counts
											// only values set without error.
											try
											{
												mcf.Set(dc.ColumnName, columnValueString);
												Logger.WriteFileSet(mcf.Filename, dc.ColumnName, columnValueString);
												count_total++;
											}
											catch(System.Exception e)
											{
												Logger.WriteSetError(e.Message, dc.ColumnName, mcf.Filename);
											}
											#endregion
										}
										#endregion
									}
									#endregion
								}
							}
							#endregion each table in the dataset
							}
						}
						#endregion
						// Posted after all field updates and before the playlists are read and
						// changed.
						Synchronizer.PostMessage(new System.IntPtr(mc.GetWindowHandle()), WM_MJ_AUTOMATION, 22007, 0);
						#region Playlist Actions
						#region Prep MC Playlists info
						// mcps is used for all create and delete calls below, and mcpList maps
						// full names to the player's playlists as they are changed.
						IMJPlaylistsAutomation mcps = mc.GetPlaylists();
						Dictionary<string, MCPlaylist> mcpList = new Dictionary<string, MCPlaylist>(mcps.GetNumberPlaylists());
						for(int j = 0, count_playlists = mcps.GetNumberPlaylists(); j < count_playlists; j++)
						{
							MCPlaylist mcp = new MCPlaylist(mcps.GetPlaylist(j));
							// Only entries whose IsPlaylist is true go in the map; Add throws if
							// two of them share a Fullname.
							if(mcp.IsPlaylist) mcpList.Add(mcp.Fullname, mcp);
						}
						#endregion
						#region iterate over actions
						foreach(ActionItem playlistManagement in playlistManagementList)
						{
							this.UpdateProgress(new ProgressEventArgs("Executing playlist management: " + playlistManagement.StoredProcedureName));

							using(DataSet ds = sqlWorker.ExecutePlaylistManagementStoredProcedure(playlistManagement.StoredProcedureName))
							{
							#region | Each table in the dataset
							foreach(DataTable dt in ds.Tables)
							{
								#region | each row
								// Each table is read twice. The first pass over the rows deletes,
								// creates or empties playlists and sets notes; the second adds
								// files or sets search expressions on them.
								int counter_rows = 1;

								#region First ID Row
								this.UpdateProgress(new ProgressEventArgs(counter_rows, dt.Rows.Count, 1));
								foreach(DataRow dr in dt.Rows)
								{
									#region Check for Progress Bar Update
									if(DateTime.Now > lastUpdatedProgressDisplay.AddSeconds(.5) || counter_rows == dt.Rows.Count)
									{
										this.UpdateProgress(new ProgressEventArgs(counter_rows));
										lastUpdatedProgressDisplay = System.DateTime.Now;
									}
									counter_rows++;
									#endregion
									CheckCurrentStatus();

									MCPlaylist mcp;
									try
									{
										// Rows that cannot be turned into an MCPlaylist are
										// skipped in both passes over the rows.
										mcp = new MCPlaylist(dr);
									}
									catch
									{
										continue;
									}

									bool delete = false;
									// A missing Delete column means no delete; a Delete value that
									// cannot be cast to bool, DBNull included, skips the row.
									try
									{
										object oDelete = null;
										try
										{
											oDelete = dr["Delete"];
										}
										catch
										{
											//this is expected, not every return table has the Delete column
										}
										if(oDelete != null) delete = (bool)oDelete;
									}
									catch
									{
										continue;
									}

									// A deleted name is removed from the map, so the second pass
									// over the rows ignores it and a later row with that name is
									// created anew.
									if(delete)
									{
										mcps.DeletePlaylist(mcp.Path, mcp.Name);
										if(mcpList.ContainsKey(mcp.Fullname)) mcpList.Remove(mcp.Fullname);
										Logger.WritePlaylistDeleted(mcp.Fullname);
									}
									else if(mcp.Smart)
									{
										// A smart row needs creating unless the map already holds
										// a smart playlist of that name; a normal playlist of that
										// name does not count.
										bool create = true;
										MCPlaylist existingSmartList = null;
										if(mcpList.TryGetValue(mcp.Fullname, out existingSmartList))
											create = !existingSmartList.Smart;

										if(create)
										{
											// After posting this message the playlist list is read
											// again, looking for the smart playlist at
											// Settings.SmartlistFolder and Settings.SmartlistName.
											Synchronizer.PostMessage(new System.IntPtr(mc.GetWindowHandle()), WM_MJ_AUTOMATION, 21020, 0);
											IMJPlaylistsAutomation mcsl = mc.GetPlaylists();
											existingSmartList = null;
											int count_smartlists = mcsl.GetNumberPlaylists();
											for(int i = 0; i < count_smartlists; i++)
											{
												MCPlaylist mcslp = new MCPlaylist(mcsl.GetPlaylist(i));
												if(mcslp.Path == Settings.SmartlistFolder && mcslp.Name == Settings.SmartlistName && mcslp.Smart)
												{
													existingSmartList = mcslp;
													break;
												}
											}
										}

										// If no such smart playlist is found, the row is left as
										// it is: nothing is created and no notes are set.
										if(existingSmartList != null)
										{
											if(create)
											{
												// A playlist named "CreatePlaylistFolder" is created
												// under the target path and deleted at once, before
												// the smart playlist is moved to that path.
												mcps.CreatePlaylist(mcp.Path, "CreatePlaylistFolder");
												mcps.DeletePlaylist(mcp.Path, "CreatePlaylistFolder");
												if(existingSmartList.Path != mcp.Path) existingSmartList.UnderlyingPlaylist.Path = mcp.Path;
												if(existingSmartList.Name != mcp.Name) existingSmartList.UnderlyingPlaylist.Name = mcp.Name;
												mcpList[mcp.Fullname] = existingSmartList;
												// Deletes the top-level folder named
												// Settings.SmartlistFolder unless the map has an
												// entry for that folder and name.
												if(!mcpList.ContainsKey(Settings.SmartlistFolder + "\\" + Settings.SmartlistName))
													mcps.DeletePlaylist(string.Empty, Settings.SmartlistFolder);
												Logger.WritePlaylistCreated(mcp.Fullname);
											}
											existingSmartList.UnderlyingPlaylist.Set("Notes", mcp.Notes);
										}
									}
									else
									{
										// A normal row needs creating unless the map already holds
										// a non-smart playlist of that name.
										bool create = true;
										MCPlaylist existingPlaylist = null;
										if(mcpList.TryGetValue(mcp.Fullname, out existingPlaylist))
											create = existingPlaylist.Smart;
										if(create)
										{
											existingPlaylist = new MCPlaylist(mcps.CreatePlaylist(mcp.Path, mcp.Name));
											mcpList[mcp.Fullname] = existingPlaylist;
											Logger.WritePlaylistCreated(existingPlaylist.Fullname);
										}
										else
										{
											// An existing playlist is emptied and its cached Files
											// set to null, so the next pass over the rows starts
											// from an empty file list.
											IMJFilesAutomation plf = existingPlaylist.UnderlyingPlaylist.GetFiles();
											plf.RemoveAll();
											existingPlaylist.UnderlyingPlaylist.SetFiles(plf);
											existingPlaylist.Files = null;
										}
										existingPlaylist.UnderlyingPlaylist.Set("Notes", mcp.Notes);
									}
								}
								#endregion First Row

								#region Second ID Row
								// Found again here because this pass needs the FileKey column for
								// normal playlists.
								int playlistKeyIndex = -1;
								//identify the indexes for the key columns
								for(int columnKeyIndex = 0, columnKeyIndex_max = dt.Columns.Count; columnKeyIndex < columnKeyIndex_max; columnKeyIndex++)
								{
									DataColumn dc = dt.Columns[columnKeyIndex];
									if(dc.ColumnName.Equals("FileKey", StringComparison.CurrentCultureIgnoreCase))
										playlistKeyIndex = columnKeyIndex;
								}

								foreach(DataRow dr in dt.Rows)
								{
									MCPlaylist mcp;
									try
									{
										mcp = new MCPlaylist(dr);
									}
									catch
									{
										continue;
									}

									//MC playlists exist when the playlist groups are created
									MCPlaylist existingPlaylist = null;
									// Only names in the map are filled, which covers those made or
									// kept by the first pass and any playlist that existed before.
									if(mcpList.TryGetValue(mcp.Fullname, out existingPlaylist))
									{
										if(mcp.Smart)
										{
											existingPlaylist.UnderlyingPlaylist.Set("Search", mcp.Expression);
										}
										else
										{
											#region files to add section; add playlist files section
											// A normal-playlist row in a table with no FileKey
											// column throws and ends the run.
											if(playlistKeyIndex < 0) throw new System.ArgumentOutOfRangeException();
											// Files are fetched once and reused, so rows are only
											// added in memory until the SetFiles loop below.
											if(existingPlaylist.Files == null)
												existingPlaylist.Files = existingPlaylist.UnderlyingPlaylist.GetFiles();
											int fileKey = (int)dr[playlistKeyIndex];
											existingPlaylist.Files.AddFileByKey(fileKey);
											#endregion files to add section
										}
									}
								}

								// Every playlist with a cached file list is written back, so lists
								// kept from earlier tables or actions of this library are written
								// again.
								foreach(MCPlaylist playlist in mcpList.Values)
								{
									if(playlist.Files != null)
										playlist.UnderlyingPlaylist.SetFiles(playlist.Files);
								}
								#endregion second row
								#endregion | each row
							}
							#endregion | Each table in the dataset
							}
						}
						#endregion
						#endregion
					#endregion Second Pass
					}
					#endregion Do Work
				}
			}

			return count_total;
		}
		#endregion Synchronize

		#region CheckCurrentStatus
		/// <summary>
		/// Called inside the long loops to turn a pending stop, close or shutdown request into
		/// UserAbortException. Go catches it and reports its message, and Running keeps the request
		/// status.
		/// </summary>
		private void CheckCurrentStatus()
		{
			switch(this.Running)
			{
				case StatusEnum.Idle: 
				case StatusEnum.Running: 
				case StatusEnum.FinishingSuccessful: 
				case StatusEnum.FinishingNotSuccessful: 
				default:
					break;
				case StatusEnum.CloseRequest:
					throw new UserAbortException("User exited the application.");
				case StatusEnum.StopRequest:
					throw new UserAbortException("User aborted.");
				case StatusEnum.ShutdownRequest:
					throw new UserAbortException("System shutting down.");
			}
		}
		#endregion

		#region JR Helper methods
		/// <summary>
		/// Returns the running player's automation object if one is registered; otherwise creates a
		/// new MCAutomation. Only a failure to create it is raised, wrapped with its message.
		/// </summary>
		public static MCAutomation GetJRMediaCenter()
		{
			MCAutomation mc = null;

			try
			{
				// Any failure here, including no registered instance, is ignored so the code can
				// fall back to creating a new object.
				mc = (MCAutomation)System.Runtime.InteropServices.Marshal.GetActiveObject("MediaJukebox Application");
			}
			catch
			{
				//could not get an existing second application
			}
			if(mc == null)
			{
				try
				{
					//open an MC Automation Object
					mc = new MCAutomation();
				}
				catch(System.Exception e)
				{
					throw new System.Exception(string.Format("Could not access J River Media Center. {0}",e.Message));
				}
			}

			return mc;
		}

		/// <summary>
		/// Does nothing if libraryName is null or the player already has that library open;
		/// otherwise asks for the library by index and waits for the switch.
		/// </summary>
		public static void ChangeMCLibrary(MCAutomation mc, int libraryIndex, string libraryName)
		{
			string libraryName_existing = string.Empty;
			string libraryName_existing_fullpath = string.Empty;
			// GetLibrary fills both values through ref parameters; only the name is compared.
			mc.GetLibrary(ref libraryName_existing, ref libraryName_existing_fullpath);
			if(libraryName != null && libraryName_existing != libraryName)
			{
				// The library index goes in lParam; PostMessage does not wait, which is why the
				// loop below polls.
				Synchronizer.PostMessage(new System.IntPtr(mc.GetWindowHandle()), WM_MJ_AUTOMATION, 20025, (uint)libraryIndex);

				//wait until it's loaded
				int attempts = Settings.LibraryLoadRetries;
				mc.GetLibrary(ref libraryName_existing, ref libraryName_existing_fullpath);
				// Polls until the player reports the requested library, trying at most
				// Settings.LibraryLoadRetries times, and once when the retry count is 0 or less.
				while(libraryName != null && libraryName_existing != libraryName)
				{
					mc.GetLibrary(ref libraryName_existing, ref libraryName_existing_fullpath);
					System.Threading.Thread.Sleep(Settings.WaitOnLibraryLoadError);
					attempts--;
					if(attempts <= 0) throw new System.Exception(string.Format("Timeout searching for specified library (index {0}).", libraryIndex));
				}
			}
		}
		/// <summary>
		/// Builds a map from full name ("Path\Name", or just Name when the path is empty) to
		/// playlist, for ordinary and smart playlists, plus groups when asked. Add throws if two
		/// entries give the same name.
		/// </summary>
		public static Dictionary<string, IMJPlaylistAutomation> GetMCPlaylists(MCAutomation mc, bool returnGroups)
		{
			IMJPlaylistsAutomation mcps = mc.GetPlaylists();
			int j_max = mcps.GetNumberPlaylists();
			Dictionary<string, IMJPlaylistAutomation> playlists = new Dictionary<string, IMJPlaylistAutomation>();
			for(int j = 0; j < j_max; j++)
			{
				IMJPlaylistAutomation mcp = mcps.GetPlaylist(j);
				MC.PLAYLIST_TYPES playlistType = MC.PLAYLIST_TYPES.UNDEFINED;
				try
				{
					// A Type that is missing or not a number leaves UNDEFINED and the entry is skipped.
					// Groups are included only when returnGroups is set.
					playlistType = (MC.PLAYLIST_TYPES)int.Parse(mcp.Get("Type"));
				}
				catch
				{
					//never mind
				}
				switch(playlistType)
				{
					case MC.PLAYLIST_TYPES.PLAYLIST: 
					case MC.PLAYLIST_TYPES.SMARTLIST: 
						break;
					case MC.PLAYLIST_TYPES.PLAYLIST_GROUP:
						if(!returnGroups) continue;
						break;
					default:
						continue;
				}


				if(mcp.Path == string.Empty)
					playlists.Add(mcp.Name, mcp);
				else
					playlists.Add(mcp.Path + '\\' + mcp.Name, mcp);
			}
			return playlists;
		}
		#endregion JR Helper methods
	}

	/// <summary>
	/// Connection settings for one library; Type picks the SqlWorker class in Synchronize_Work.
	/// </summary>
	public class SqlConfiguration
	{
		public SqlTypeEnum Type;
		public string Server = string.Empty;
		public string Database = string.Empty;
		public string UserID = string.Empty;
		public string Password = string.Empty;
		/// <summary>
		/// Defaults to Windows authentication; UserID and Password are passed to the worker either
		/// way.
		/// </summary>
		public bool UseWindowsAuthentication = true;
	}
}
