/*
 * Integration tests that run sync jobs against a real SQL Server database and an MC library built
 * by the Harness helpers, then check the library values, the database rows or the log they
 * produce. The date tests cover both directions: a stored procedure feeds dates into the library,
 * and an export through the form's go button writes them back to the Files table. Other tests
 * build MCPlaylist objects from hand-made DataRows, run playlist-management procedures, call
 * MicrosoftSqlServerWorker directly, filter log entries by option flags and check the update-check
 * rules. Every Fact that uses Settings or the library state sets up its own options and data
 * first.
 */
using System;
using System.Data;
using System.IO;
using System.Linq;
using Xunit;
using static SqlMyTunesMC.Tests.Harness;

namespace SqlMyTunesMC.Tests
{
    /// <summary>The rules, branches and error paths that the jobs rest on.</summary>
    public class RuleTests
    {
        [Fact]
        public void SecondPassCountsDatesAsMCDoes()
        {
            DateTime played = new DateTime(2001, 2, 3, 4, 5, 6);
            Sql("DROP TABLE IF EXISTS [DateRows]");
            Sql("CREATE TABLE [DateRows] ([FileKey] INT NOT NULL, [Last Played] DATETIME NULL, [Released] DATETIME NULL)");
            // The Released value is noon, so its half day shows up as the .5 in the expected 2.5.
            Sql("INSERT INTO [DateRows] ([FileKey], [Last Played], [Released]) VALUES (1, @p0, @p1)", played, new DateTime(1900, 1, 1, 12, 0, 0));
            // Row 2 holds dates earlier than each field's zero point, and both are expected to
            // come out empty.
            Sql("INSERT INTO [DateRows] ([FileKey], [Last Played], [Released]) VALUES (2, @p0, @p1)", new DateTime(1960, 1, 1), new DateTime(1899, 1, 1));
            Sql("CREATE OR ALTER PROCEDURE [UpdateDates] AS SELECT [FileKey], [Last Played], [Released] FROM [DateRows]");
            using (Prepared())
            {
                Run(Action(ActionTypeEnum.UpdatesToLibrary, "UpdateDates"));
                // Last Played is expected as seconds since the Unix epoch in UTC, so the local
                // offset is removed first. The result is then formatted with the same
                // double.ToString the assertion compares against.
                double seconds = (played - TimeZone.CurrentTimeZone.GetUtcOffset(played) - new DateTime(1970, 1, 1)).TotalSeconds;
                Assert.Equal(seconds.ToString(), Value(1, "Last Played"));
                // Released is expected as a day count from the OLE zero day. Noon on the first day
                // of 1900 is two and a half days after it, which gives 2.5.
                Assert.Equal(2.5.ToString(), Value(1, "Released"));
                Assert.Equal(string.Empty, Value(2, "Last Played"));
                Assert.Equal(string.Empty, Value(2, "Released"));
                // The run must also add a Field definition for Released to the library, not only
                // set its values.
                Assert.Contains(Library().SelectNodes("Field").Cast<System.Xml.XmlElement>(), f => f.GetAttribute("Name") == "Released");
            }
        }

        [Fact]
        public void ExportReadsMCDatesBack()
        {
            using (SqlMyTunesMCForm form = Prepared())
            {
                // Marking Last Played as DateTime makes the export turn the library's epoch
                // seconds into a SQL datetime instead of copying the number.
                Settings.Fields["Music"]["Last Played"].Type = FieldTypeEnum.DateTime;
                Get<System.Windows.Forms.Button>(form, "goButton").PerformClick();
                WaitForSync(form);
                DateTime utc = new DateTime(1970, 1, 1).AddSeconds(double.Parse(Value(1, "Last Played")));
                Assert.Equal(utc + TimeZone.CurrentTimeZone.GetUtcOffset(utc), Sql("SELECT [Last Played] FROM [Files] WHERE [FileKey] = 1").Rows[0][0]);
                Assert.Equal(DBNull.Value, Sql("SELECT [Last Played] FROM [Files] WHERE [FileKey] = 2").Rows[0][0]);
            }
        }

        [Fact]
        public void PlaylistRowsNameSmartlistsAndNotes()
        {
            DataTable table = new DataTable();
            table.Columns.Add("PlaylistPath", typeof(string));
            table.Columns.Add("PlaylistName", typeof(string));
            table.Columns.Add("Expression", typeof(string));
            table.Rows.Add(DBNull.Value, "AC\\DC", DBNull.Value);
            MCPlaylist smart = new MCPlaylist(table.Rows[0]);
            Assert.Equal("AC/DC", smart.Fullname);
            Assert.True(smart.Smart);
            // A present but null Expression column still marks the playlist smart and gives an
            // empty expression.
            Assert.Equal(string.Empty, smart.Expression);

            table = new DataTable();
            table.Columns.Add("PlaylistPath", typeof(string));
            table.Columns.Add("PlaylistName", typeof(string));
            // There is no Expression column this time, so the playlist is expected not to be
            // smart.
            table.Columns.Add("Notes", typeof(string));
            table.Rows.Add("Rock", "Best", "Some notes");
            MCPlaylist plain = new MCPlaylist(table.Rows[0]);
            Assert.Equal("Rock\\Best", plain.Fullname);
            Assert.False(plain.Smart);
            Assert.Equal("Some notes", plain.Notes);
        }

        [Fact]
        public void PlaylistManagementRefillsAndDeletes()
        {
            // The procedure returns two result sets: the first fills Jazz with file 1, and the
            // second flags Rock\Best for deletion through its Delete bit.
            Sql("CREATE OR ALTER PROCEDURE [Refill] AS SELECT '' AS [PlaylistPath], 'Jazz' AS [PlaylistName], 1 AS [FileKey]; "
                + "SELECT 'Rock' AS [PlaylistPath], 'Best' AS [PlaylistName], CAST(1 AS BIT) AS [Delete]");
            using (Prepared())
            {
                Settings.Options = (ulong)(EOptions.LogPlaylistDelete);
                Run(Action(ActionTypeEnum.PlaylistManagement, "Refill"));
                Assert.Equal("1", Playlist("", "Jazz").GetAttribute("Files"));
                Assert.Null(Playlist("Rock", "Best"));
                Assert.Contains("<DeletedPlaylist>Rock\\Best</DeletedPlaylist>", File.ReadAllText(App.LOGFILENAME));
            }
        }

        [Fact]
        public void PlaylistRowsWithoutFileKeyFailTheRun()
        {
            // The rows carry no FileKey column, which the run must treat as a failure rather than
            // an empty playlist.
            Sql("CREATE OR ALTER PROCEDURE [NoKeys] AS SELECT 'SQL' AS [PlaylistPath], 'Empty' AS [PlaylistName], 7 AS [Other]");
            using (Prepared())
            {
                Assert.Contains("Synchronize unsuccessful. Please review the log for further detail.", Run(Action(ActionTypeEnum.PlaylistManagement, "NoKeys")));
                Assert.DoesNotContain("Successful</Result>", File.ReadAllText(App.LOGFILENAME));
            }
        }

        [Fact]
        public void WorkerPassesValuesAsParameters()
        {
            // Values with apostrophes and a DBNull must arrive unchanged, which string-built SQL
            // would not allow.
            Fresh();
            FieldItem name = new FieldItem { Name = "Name", Type = FieldTypeEnum.VarChar };
            FieldItem rating = new FieldItem { Name = "Rating", Type = FieldTypeEnum.Int };
            System.Collections.Generic.List<FieldItem> fields = new System.Collections.Generic.List<FieldItem> { name, rating };
            // The setup procedure runs before any insert, and the worker is disposed before the
            // rows are read back.
            using (MicrosoftSqlServerWorker worker = new MicrosoftSqlServerWorker("Music", Server, Database, "sa", Password, false))
            {
                worker.CreateDefaultSetupDBStoredProcedures(fields);
                worker.CreateDefaultInsertDBStoredProcedures(fields);
                worker.ExecuteSetupDBStoredProcedure(SqlWorker.DefaultSetupStoredProcedure);
                MCTrack.RefreshTemplate(fields);
                System.Collections.Generic.Dictionary<string, MCItem> values = new System.Collections.Generic.Dictionary<string, MCItem>();
                values["Name"] = new MCItem("Don't Stop");
                values["Rating"] = new MCItem(DBNull.Value);
                worker.InsertFileEntry(SqlWorker.DefaultInsertFileStoredProcedure, 9, fields, values);
                worker.InsertPlaylistEntry(SqlWorker.DefaultInsertPlaylistStoredProcedure, 3, "It's", "A\\B", "[Rating]=5", "n");
            }
            DataRow row = Sql("SELECT [Name], [Rating] FROM [Files] WHERE [FileKey] = 9").Rows[0];
            Assert.Equal("Don't Stop", row["Name"]);
            Assert.Equal(DBNull.Value, row["Rating"]);
            Assert.Equal("[Rating]=5", Sql("SELECT [Expression] FROM [Playlists] WHERE [PlaylistName] = @p0", "It's").Rows[0][0]);
        }

        [Fact]
        public void LogKeepsOnlyWhatTheOptionsSay()
        {
            // Only LogToClipboard is set, so the file-set and playlist-created entries must be
            // left out while the footer stays.
            Settings.Options = (ulong)EOptions.LogToClipboard;
            Logger.Create();
            Logger.WriteHeader();
            Logger.WriteFileSet("/a.mp3", "Name", "A");
            Logger.WritePlaylistCreated("SQL\\New");
            Logger.WriteFooter(new[] { 1, 0 }, "Successful");
            string log = Logger.Destroy(true);
            Assert.Contains("Successful", log);
            Assert.DoesNotContain("UpdateFile", log);
            Assert.DoesNotContain("CreatedPlaylist", log);
        }

        [Fact]
        public void UpdateCheckIgnoresTheCurrentVersionAndTheOptionOff()
        {
            // With checking on, the served 1.3.0 must leave LatestVersion equal to CurrentVersion.
            using (ServeUpdates("1.3.0"))
            {
                OldCheck((ulong)EOptions.CheckForUpdates);
                Assert.Equal(Settings.CurrentVersion, Settings.LatestVersion);
            }
            using (ServeUpdates("2.0"))
            {
                // With the option off, even a higher served version must not change LatestVersion.
                OldCheck(0);
                Assert.Equal(Settings.CurrentVersion, Settings.LatestVersion);
            }
        }
    }
}
