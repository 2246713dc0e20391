-- Example procedures of a user's own, loaded by stubs/run.sh into the SQL Server stand-in (database
-- SqlMyTunes). Add them as actions under "Updates to library" and "Playlist management".

-- Update procedure: FileKey and one column per MC field to set (missing fields are created).
CREATE OR ALTER PROCEDURE [UpdateComments] AS
SELECT [FileKey], 'Exported to SQL' AS [Comment] FROM [Files]
GO
DROP TABLE IF EXISTS [PlaylistDeletions]
GO
CREATE TABLE [PlaylistDeletions] ([PlaylistPath] NVARCHAR(400) NULL, [PlaylistName] NVARCHAR(400) NOT NULL, [Delete] BIT NOT NULL)
GO
INSERT INTO [PlaylistDeletions] ([PlaylistPath], [PlaylistName], [Delete]) VALUES ('SQL', 'Old', 1)
GO
-- Playlist-management procedure: each result set is one table of rows. PlaylistPath and PlaylistName
-- name the playlist; FileKey fills a playlist (emptied first when it exists); an Expression column
-- makes smartlists; Notes sets the notes; Delete (BIT) = 1 deletes the playlist.
CREATE OR ALTER PROCEDURE [ManagePlaylists] AS
SELECT 'SQL' AS [PlaylistPath], 'Exported' AS [PlaylistName], [FileKey] FROM [Files];
SELECT 'SQL' AS [PlaylistPath], 'Rated' AS [PlaylistName], '[Rating]=>3' AS [Expression], 'Made by SQL' AS [Notes];
SELECT [PlaylistPath], [PlaylistName], [Delete] FROM [PlaylistDeletions]
GO
