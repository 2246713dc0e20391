/*
 * Base class for database workers. It keeps the library name, server, database, credentials and
 * authentication mode given to its constructor. It declares the abstract operations that
 * subclasses implement: creating and running setup, insert and finalize stored procedures,
 * inserting file and playlist rows, and testing the connection. It owns a connection and a
 * transaction that subclasses may assign, and releases both through the standard dispose pattern.
 */
namespace SqlMyTunesMC {
	using System;
	using System.Collections.Generic;
	using System.Data;
	using System.Data.SqlClient;
	
	internal abstract class SqlWorker : IDisposable {
		protected String _library;
		protected String _server;
		protected String _db;
		protected String _uid;
		protected String _pwd;
		protected Boolean _winAuth;
		protected SqlConnection _conn;
		protected SqlTransaction _tran;

		/// <summary>
		/// These names are public static and not readonly, so assigning one changes it for every
		/// worker in the process.
		/// </summary>
		public static String DefaultSetupStoredProcedure = "DefaultSetup";
		public static String DefaultInsertFileStoredProcedure = "DefaultInsertFile";
		public static String DefaultInsertPlaylistStoredProcedure = "DefaultInsertPlaylist";
		public static String DefaultInsertPlaylistFileStoredProcedure = "DefaultInsertPlaylistFile";
		public static String DefaultFinalizeStoredProcedure = "DefaultFinalize";
		
		public abstract void CreateDefaultSetupDBStoredProcedures ( List<FieldItem> fields );
		public abstract void ExecuteSetupDBStoredProcedure ( String sp );
		public abstract void CreateDefaultInsertDBStoredProcedures ( List<FieldItem> fields );
		public abstract void CreateDefaultFinalizeDBStoredProcedures ( List<FieldItem> fields, List<PlaylistItem> playlists );
		public abstract void ExecuteFinalizeDBStoredProcedure ( String sp );
		public abstract void InsertFileEntry ( String sp, int fileKey, List<FieldItem> fields, Dictionary<String, MCItem> values );
		public abstract void InsertPlaylistEntry ( String sp, int playlistID, String name, String path, String notes );
		public abstract void InsertPlaylistEntry ( String sp, int playlistID, String name, String path, String expression, String notes );
		public abstract void InsertPlaylistFileEntry ( String sp, int fileKey, int playlistID, int sequence );
		public abstract DataSet ExecutePlaylistManagementStoredProcedure ( String sp );
		public abstract DataSet ExecuteUpdateLibraryStoredProcedure ( String sp );
		public abstract void TestConnection ();

		/// <summary>
		/// Only stores the values; it opens no connection and checks none of the arguments.
		/// </summary>
		public SqlWorker ( String library, String server, String db, String uid, String pwd, Boolean winAuth ) {
			this._library = library;
			this._server = server;
			this._db = db;
			this._uid = uid;
			this._pwd = pwd;
			this._winAuth = winAuth;
		}
		/// <summary>
		/// Runs only if Dispose was never called, since Dispose suppresses finalization.
		/// </summary>
		~SqlWorker () {
			this.Dispose( false );
		}

		/// <summary>
		/// A subclass that overrides this must call the base version, because the private
		/// Dispose(bool) that releases _tran and _conn can be reached only from here and from the
		/// finalizer.
		/// </summary>
		public virtual void Dispose () {
			// Dispose of the managed and unmanaged resources
			this.Dispose( true );

			// Tell the GC that the Finalize process no longer needs to be run for this object.
			GC.SuppressFinalize( this );
		}

		private bool _disposed;

		/// <summary>
		/// The _disposed flag makes repeated calls do nothing. When called from the finalizer with
		/// disposing false, the managed connection and transaction are left alone because they may
		/// already be finalized. The transaction is disposed before the connection it belongs to,
		/// which rolls back any uncommitted work while that connection still exists.
		/// </summary>
		private void Dispose ( bool disposing ) {
			if ( !this._disposed ) {
				if ( disposing ) {
					if ( this._tran != null ) {
						this._tran.Dispose();
					}
					if ( this._conn != null ) {
						this._conn.Dispose();
					}
				}
				this._disposed = true;
			}
		}
	}
}
