/*
 * Writes one run's log as indented XML through a single shared writer, either to a file or into an
 * in-memory string. Create must come first, then WriteHeader, which opens the root element. The
 * Write methods add children in call order, WriteFooter closes Result and the root, and Destroy
 * closes the writer and returns the in-memory text when asked. Track-value, playlist-create and
 * playlist-delete entries are skipped unless their bit is set in Settings.Options, while errors
 * are always written.
 */
using System;
using System.IO;
using System.Xml;
using MediaCenter;

namespace SqlMyTunesMC
{
    /// <summary>
    /// The XML log of a run: written to a file, or kept in memory and handed back by Destroy(true)
    /// for the clipboard. Values set and playlists created or deleted are logged only when their
    /// option is on.
    /// </summary>
    internal static class Logger
    {
        /// <summary>
        /// Shared by every method; it is null before Create and after Destroy, so a Write call then
        /// throws NullReferenceException.
        /// </summary>
        private static XmlWriter _writer;
        private static StringWriter _memory;

        private static XmlWriterSettings WriterSettings()
        {
            XmlWriterSettings settings = new XmlWriterSettings();
            settings.Indent = true;
            return settings;
        }

        public static void Create()
        {
            _memory = new StringWriter();
            _writer = XmlWriter.Create(_memory, WriterSettings());
        }

        public static void Create(string file)
        {
            // Clearing the memory buffer is what makes Destroy return null for a file log, even
            // when the text is asked for.
            _memory = null;
            _writer = XmlWriter.Create(file, WriterSettings());
        }

        public static void WriteHeader()
        {
            _writer.WriteStartDocument();
            _writer.WriteStartElement("SqlMyTunesMC");
            _writer.WriteAttributeString("Version", AboutBox.AssemblyVersion);
            // The "s" format gives a sortable local time in the form yyyy-MM-ddTHH:mm:ss, with no
            // time zone.
            _writer.WriteAttributeString("Started", DateTime.Now.ToString("s"));
        }

        public static void WriteMCHeader(MCAutomation mc)
        {
            string library = string.Empty;
            string path = string.Empty;
            mc.GetLibrary(ref library, ref path);
            _writer.WriteStartElement("MC");
            _writer.WriteAttributeString("Version", mc.GetVersion().Version);
            _writer.WriteAttributeString("Library", library);
            _writer.WriteEndElement();
        }

        public static void WriteError(string message)
        {
            _writer.WriteElementString("Error", message);
        }

        public static void WriteFileSet(string filename, string field, string value)
        {
            // Example: with Options 9 (LogToClipboard and LogTrackChanges) bit 8 is set and the
            // entry is written; with Options 1 it is skipped.
            if ((Settings.Options & (ulong)EOptions.LogTrackChanges) == 0) return;
            _writer.WriteStartElement("UpdateFile");
            _writer.WriteAttributeString("Filename", filename);
            _writer.WriteAttributeString("Field", field);
            _writer.WriteAttributeString("Value", value);
            _writer.WriteEndElement();
        }

        public static void WriteSetError(string message, string field, string filename)
        {
            _writer.WriteStartElement("SetError");
            _writer.WriteAttributeString("Filename", filename);
            _writer.WriteAttributeString("Field", field);
            // The error text becomes the element's content, after the two attributes.
            _writer.WriteString(message);
            _writer.WriteEndElement();
        }

        public static void WritePlaylistCreated(string playlist)
        {
            if ((Settings.Options & (ulong)EOptions.LogPlaylistCreate) == 0) return;
            _writer.WriteElementString("CreatedPlaylist", playlist);
        }

        public static void WritePlaylistDeleted(string playlist)
        {
            if ((Settings.Options & (ulong)EOptions.LogPlaylistDelete) == 0) return;
            _writer.WriteElementString("DeletedPlaylist", playlist);
        }

        /// <summary>
        /// result holds the entries exported and the values set, or is null when the run failed.
        /// </summary>
        public static void WriteFooter(int[] result, string message)
        {
            _writer.WriteStartElement("Result");
            // A failed run gets a Result with only Finished and the message.
            if (result != null)
            {
                _writer.WriteAttributeString("Exported", result[0].ToString());
                _writer.WriteAttributeString("Updated", result[1].ToString());
            }
            _writer.WriteAttributeString("Finished", DateTime.Now.ToString("s"));
            _writer.WriteString(message);
            _writer.WriteEndElement();
            // This second close ends the root element opened by WriteHeader.
            _writer.WriteEndElement();
            _writer.WriteEndDocument();
        }

        /// <summary>
        /// Closes the log; returns its text when returnLog is set and it was kept in memory.
        /// </summary>
        public static string Destroy(bool returnLog)
        {
            // Close flushes the writer, so only after this does the StringWriter hold the whole
            // document.
            _writer.Close();
            _writer = null;
            return (returnLog && _memory != null) ? _memory.ToString() : null;
        }
    }
}
