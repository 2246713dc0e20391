/*
 * Runs the export against SQL Server through one connection and one transaction opened in the
 * constructor; every command is made by Command so it joins that transaction. The CreateDefault
 * methods build the default tables and procedures from the field list, dropping and recreating
 * each procedure. The insert methods then call a procedure by name with parameters that must match
 * the ones CreateDefaultInsertDBStoredProcedures declares. Setup and finalize procedures take no
 * parameters, and the playlist-management and update-library procedures hand back their result
 * sets in a DataSet.
 */
namespace SqlMyTunesMC {
	using System;
	using System.Collections.Generic;
	using System.Data;
	using System.Data.SqlClient;
	using System.Text;
	using System.Text.RegularExpressions;

	/// <summary>
	/// Microsoft SQL Server (2016 or later) and SQL Express. The whole run is one transaction,
	/// committed by Dispose. The default procedures keep the files in [Files] (FileKey and a column
	/// a field), the playlists in [Playlists] and their members in [PlaylistFiles]; a field's
	/// parameter is @ and its name with every character that is no letter or digit made "_".
	/// </summary>
	internal class MicrosoftSqlServerWorker : SqlWorker {
		/// <summary>
		/// Both arrays are indexed by (int)FieldTypeEnum, so their order must stay VarChar, Int,
		/// Float, Bit, DateTime.
		/// </summary>
		private static readonly String[] ColumnTypes = { "NVARCHAR(4000)", "INT", "FLOAT", "BIT", "DATETIME" };
		private static readonly SqlDbType[] ParameterTypes = { SqlDbType.NVarChar, SqlDbType.Int, SqlDbType.Float, SqlDbType.Bit, SqlDbType.DateTime };

		public MicrosoftSqlServerWorker ( String library, String server, String db, String uid, String pwd, Boolean winAuth )
			: base( library, server, db, uid, pwd, winAuth ) {
			SqlConnectionStringBuilder builder = new SqlConnectionStringBuilder();
			builder.DataSource = server;
			builder.InitialCatalog = db;
			builder.IntegratedSecurity = winAuth;
			// With Windows authentication the user name and password are left out of the
			// connection string.
			if ( !winAuth ) {
				builder.UserID = uid;
				builder.Password = pwd;
			}
			this._conn = new SqlConnection( builder.ConnectionString );
			this._conn.Open();
			// Because the connection is opened and the transaction begun here, a wrong server,
			// database or login throws from the constructor.
			this._tran = this._conn.BeginTransaction();
		}

		public override void Dispose () {
			// A transaction that the server already ended has no connection left.
			if ( this._tran != null && this._tran.Connection != null ) {
				// This is the only commit, so changes become permanent only when the worker is
				// disposed.
				this._tran.Commit();
			}
			base.Dispose();
		}

		public override void TestConnection () {
			using ( SqlCommand cmd = this.Command( "SELECT 1", CommandType.Text ) ) {
				cmd.ExecuteScalar();
			}
		}

		public override void CreateDefaultSetupDBStoredProcedures ( List<FieldItem> fields ) {
			StringBuilder files = new StringBuilder( "CREATE TABLE [Files] ([FileKey] INT NOT NULL PRIMARY KEY" );
			foreach ( FieldItem field in fields ) {
				// Example: a field "Play Count" of type Int with AllowNULL adds ", [Play Count]
				// INT NULL".
				files.AppendFormat( ", [{0}] {1} {2}", field.Name, ColumnTypes[ ( int )field.Type ], field.AllowNULL ? "NULL" : "NOT NULL" );
			}
			// The setup procedure drops the three tables if they exist and recreates them, so
			// running it empties all data from an earlier run.
			this.CreateProcedure( DefaultSetupStoredProcedure, String.Empty,
				"DROP TABLE IF EXISTS [PlaylistFiles]; DROP TABLE IF EXISTS [Playlists]; DROP TABLE IF EXISTS [Files]; "
				+ files + "); "
				+ "CREATE TABLE [Playlists] ([PlaylistID] INT NOT NULL PRIMARY KEY, [PlaylistName] NVARCHAR(4000) NOT NULL, [PlaylistPath] NVARCHAR(4000) NULL, [Expression] NVARCHAR(4000) NULL, [Notes] NVARCHAR(4000) NULL); "
				+ "CREATE TABLE [PlaylistFiles] ([PlaylistID] INT NOT NULL, [FileKey] INT NOT NULL, [Sequence] INT NOT NULL);" );
		}

		public override void CreateDefaultInsertDBStoredProcedures ( List<FieldItem> fields ) {
			StringBuilder parameters = new StringBuilder( "@FileKey INT" );
			StringBuilder columns = new StringBuilder( "[FileKey]" );
			StringBuilder values = new StringBuilder( "@FileKey" );
			foreach ( FieldItem field in fields ) {
				// Example: "Play Count" of type Int declares "@Play_Count INT = NULL", so a caller
				// may leave the parameter out and the column gets NULL.
				parameters.AppendFormat( ", {0} {1} = NULL", ParameterName( field ), ColumnTypes[ ( int )field.Type ] );
				columns.AppendFormat( ", [{0}]", field.Name );
				values.Append( ", " ).Append( ParameterName( field ) );
			}
			this.CreateProcedure( DefaultInsertFileStoredProcedure, parameters.ToString(),
				String.Format( "INSERT INTO [Files] ({0}) VALUES ({1});", columns, values ) );
			// @Expression and @Notes default to NULL; InsertPlaylistEntry leaves @Expression out
			// for a playlist that is not smart and relies on that default.
			this.CreateProcedure( DefaultInsertPlaylistStoredProcedure,
				"@PlaylistID INT, @PlaylistName NVARCHAR(4000), @PlaylistPath NVARCHAR(4000), @Expression NVARCHAR(4000) = NULL, @Notes NVARCHAR(4000) = NULL",
				"INSERT INTO [Playlists] ([PlaylistID], [PlaylistName], [PlaylistPath], [Expression], [Notes]) VALUES (@PlaylistID, @PlaylistName, @PlaylistPath, @Expression, @Notes);" );
			this.CreateProcedure( DefaultInsertPlaylistFileStoredProcedure,
				"@FileKey INT, @PlaylistID INT, @Sequence INT",
				"INSERT INTO [PlaylistFiles] ([PlaylistID], [FileKey], [Sequence]) VALUES (@PlaylistID, @FileKey, @Sequence);" );
		}

		/// <summary>
		/// Cleans up obsolete entries: memberships whose file or playlist was not exported.
		/// </summary>
		public override void CreateDefaultFinalizeDBStoredProcedures ( List<FieldItem> fields, List<PlaylistItem> playlists ) {
			this.CreateProcedure( DefaultFinalizeStoredProcedure, String.Empty,
				"DELETE FROM [PlaylistFiles] WHERE [FileKey] NOT IN (SELECT [FileKey] FROM [Files]) OR [PlaylistID] NOT IN (SELECT [PlaylistID] FROM [Playlists]);" );
		}

		public override void ExecuteSetupDBStoredProcedure ( String sp ) {
			this.ExecuteStoredProcedure( sp );
		}

		public override void ExecuteFinalizeDBStoredProcedure ( String sp ) {
			this.ExecuteStoredProcedure( sp );
		}

		public override void InsertFileEntry ( String sp, int fileKey, List<FieldItem> fields, Dictionary<String, MCItem> values ) {
			using ( SqlCommand cmd = this.Command( sp, CommandType.StoredProcedure ) ) {
				cmd.Parameters.AddWithValue( "@FileKey", fileKey );
				foreach ( FieldItem field in fields ) {
					// Each field needs an entry in values or the lookup throws
					// KeyNotFoundException; an empty value is DBNull and is sent as SQL NULL.
					cmd.Parameters.Add( ParameterName( field ), ParameterTypes[ ( int )field.Type ] ).Value = values[ field.Name ].Value;
				}
				cmd.ExecuteNonQuery();
			}
		}

		public override void InsertPlaylistEntry ( String sp, int playlistID, String name, String path, String notes ) {
			this.InsertPlaylistEntry( sp, playlistID, name, path, null, notes );
		}

		/// <summary>
		/// A null expression leaves @Expression out, for a playlist that is not smart.
		/// </summary>
		public override void InsertPlaylistEntry ( String sp, int playlistID, String name, String path, String expression, String notes ) {
			using ( SqlCommand cmd = this.Command( sp, CommandType.StoredProcedure ) ) {
				cmd.Parameters.AddWithValue( "@PlaylistID", playlistID );
				cmd.Parameters.AddWithValue( "@PlaylistName", name );
				cmd.Parameters.AddWithValue( "@PlaylistPath", path );
				if ( expression != null ) {
					cmd.Parameters.AddWithValue( "@Expression", expression );
				}
				// A SqlParameter whose Value is null is sent as DEFAULT, so a missing note is
				// turned into DBNull to pass SQL NULL explicitly.
				cmd.Parameters.AddWithValue( "@Notes", ( object )notes ?? DBNull.Value );
				cmd.ExecuteNonQuery();
			}
		}

		public override void InsertPlaylistFileEntry ( String sp, int fileKey, int playlistID, int sequence ) {
			using ( SqlCommand cmd = this.Command( sp, CommandType.StoredProcedure ) ) {
				cmd.Parameters.AddWithValue( "@FileKey", fileKey );
				cmd.Parameters.AddWithValue( "@PlaylistID", playlistID );
				cmd.Parameters.AddWithValue( "@Sequence", sequence );
				cmd.ExecuteNonQuery();
			}
		}

		public override DataSet ExecutePlaylistManagementStoredProcedure ( String sp ) {
			return this.Fill( sp );
		}

		public override DataSet ExecuteUpdateLibraryStoredProcedure ( String sp ) {
			return this.Fill( sp );
		}

		private static String ParameterName ( FieldItem field ) {
			// \W matches each character that is not a letter, digit or underscore; "Date Created"
			// gives "@Date_Created".
			return "@" + Regex.Replace( field.Name, @"\W", "_" );
		}

		private SqlCommand Command ( String text, CommandType type ) {
			// SqlClient requires a command on a connection with a pending local transaction to
			// carry that transaction, or executing it throws.
			SqlCommand cmd = new SqlCommand( text, this._conn, this._tran );
			cmd.CommandType = type;
			return cmd;
		}

		private void CreateProcedure ( String name, String parameters, String body ) {
			// The procedure is dropped first because CREATE PROCEDURE fails when the name already
			// exists. The drop and the create run as separate commands because CREATE PROCEDURE
			// must be the first statement of its batch.
			using ( SqlCommand cmd = this.Command( "DROP PROCEDURE IF EXISTS [" + name + "]", CommandType.Text ) ) {
				cmd.ExecuteNonQuery();
			}
			using ( SqlCommand cmd = this.Command( "CREATE PROCEDURE [" + name + "] " + parameters + " AS " + body, CommandType.Text ) ) {
				cmd.ExecuteNonQuery();
			}
		}

		private void ExecuteStoredProcedure ( String sp ) {
			using ( SqlCommand cmd = this.Command( sp, CommandType.StoredProcedure ) ) {
				cmd.ExecuteNonQuery();
			}
		}

		private DataSet Fill ( String sp ) {
			DataSet ds = new DataSet();
			using ( SqlCommand cmd = this.Command( sp, CommandType.StoredProcedure ) ) {
				using ( SqlDataAdapter adapter = new SqlDataAdapter( cmd ) ) {
					// The connection is already open, so Fill leaves it open; each result set the
					// procedure returns becomes a table of the DataSet.
					adapter.Fill( ds );
				}
			}
			return ds;
		}
	}
}
