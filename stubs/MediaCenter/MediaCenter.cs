// Stand-in for J. River Media Center's automation library (namespace MediaCenter): the host player,
// which can't be had here. It holds only the types and members that SqlMyTunesMC calls, over
// libraries kept in one XML file: the environment variable MC_LIBRARY_FILE names it, else it is
// MCLibrary.xml beside the program. Every change is written back to that file at once. It lists
// the libraries in the registry where the player keeps them, and takes the automation message (33768)
// posted to the player through libuser32.so (user32.c): command (wParam) 20025 loads the library of
// index lParam, 21020 makes a new smartlist at the stock folder and name, any other does nothing.
//
// <MediaCenter Version="12.0.100" Current="Music">
//   <Library Name="Music" Path="/home/me/Music Library/">
//     <Field Name="Name" />
//     <File Key="1" Filename="/music/a.mp3"><Value Field="Name">Intro</Value></File>
//     <Playlist ID="3" Path="Rock" Name="Best" Type="0" Notes="" Search="" Files="1 2" />
//   </Library>
// </MediaCenter>
// Type is 0 for a playlist, 1 for a smartlist and 2 for a playlist group; a library whose Path
// holds "localservers_autofind" is only listed.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Xml;
using Microsoft.Win32;

namespace MediaCenter
{
    public enum eMC_FieldType
    {
        TEXT,
        NUMERIC
    }

    public interface IMJVersionAutomation
    {
        int Major { get; }
        string Version { get; }
    }

    public interface IMJFieldAutomation
    {
        string GetName(bool localized);
    }

    public interface IMJFieldsAutomation
    {
        int GetNumberFields();
        IMJFieldAutomation GetField(int index);
        void CreateFieldSimple(string name, string displayName, int type, int flags);
    }

    public interface IMJFileAutomation
    {
        int GetKey();
        string Filename { get; }
        string Get(string field, bool formatted);
        void Set(string field, string value);
    }

    public interface IMJFilesAutomation
    {
        int GetNumberFiles();
        IMJFileAutomation GetFile(int index);
        void RemoveAll();
        void AddFileByKey(int key);
    }

    public interface IMJPlaylistAutomation
    {
        int GetID();
        string Path { get; set; }
        string Name { get; set; }
        string Get(string field);
        void Set(string field, string value);
        IMJFilesAutomation GetFiles();
        void SetFiles(IMJFilesAutomation files);
    }

    public interface IMJPlaylistsAutomation
    {
        int GetNumberPlaylists();
        IMJPlaylistAutomation GetPlaylist(int index);
        IMJPlaylistAutomation CreatePlaylist(string path, string name);
        void DeletePlaylist(string path, string name);
    }

    public interface IMJSchemeAutomation
    {
        IMJFilesAutomation GetFiles();
    }

    public class MCAutomation
    {
        public MCAutomation()
        {
            Store.Open();
        }

        public IMJVersionAutomation GetVersion()
        {
            return new VersionInfo(Store.Doc.DocumentElement.GetAttribute("Version"));
        }

        public int GetWindowHandle()
        {
            // This stub always returns 1; the real MCAutomation returns the handle of MC's main
            // window.
            return 1;
        }

        public void GetLibrary(ref string name, ref string path)
        {
            name = Store.Current.GetAttribute("Name");
            path = Store.Current.GetAttribute("Path");
        }

        public IMJFieldsAutomation GetFields()
        {
            return new Fields(Store.Current);
        }

        public IMJPlaylistsAutomation GetPlaylists()
        {
            return new Playlists(Store.Current);
        }

        public IMJSchemeAutomation GetViewScheme(string scheme)
        {
            // The scheme argument is ignored here and every file of the current library is
            // returned, whereas MC returns the files of the named view scheme.
            return new Scheme(Store.Current);
        }

        public IMJFileAutomation GetFileByKey(int key)
        {
            return new File(Store.Current, key);
        }
    }

    internal static class Store
    {
        public const string AutoFind = "localservers_autofind";
        private const uint AutomationMessage = 33768;
        public static XmlDocument Doc;
        private static string _path;
        private static DateTime _written;

        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        private delegate int PostMessageHandler(IntPtr hwnd, uint msg, uint wParam, uint lParam);

        [DllImport("user32.dll")]
        private static extern void SetPostMessageHandler(PostMessageHandler handler);

        private static readonly PostMessageHandler Handler = OnMessage;

        static Store()
        {
            SetPostMessageHandler(Handler);
        }

        private static string FilePath
        {
            get { return Environment.GetEnvironmentVariable("MC_LIBRARY_FILE") ?? System.IO.Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "MCLibrary.xml"); }
        }

        /// <summary>Loads the file unless it is unchanged since it was last read or written here.</summary>
        public static void Open()
        {
            string path = FilePath;
            if (Doc != null && path == _path && System.IO.File.GetLastWriteTimeUtc(path) == _written) return;
            XmlDocument doc = new XmlDocument();
            doc.Load(path);
            Doc = doc;
            _path = path;
            _written = System.IO.File.GetLastWriteTimeUtc(path);
            using (RegistryKey key = Registry.CurrentUser.CreateSubKey(LibrariesKey()))
            {
                foreach (string name in key.GetValueNames()) key.DeleteValue(name);
                foreach (XmlElement library in Children(Doc.DocumentElement, "Library"))
                    key.SetValue(library.GetAttribute("Name"), library.GetAttribute("Path"));
            }
        }

        public static void Save()
        {
            Doc.Save(_path);
            _written = System.IO.File.GetLastWriteTimeUtc(_path);
        }

        private static string LibrariesKey()
        {
            return string.Format(@"Software\J. River\Media Center {0}\Properties\Libraries", new VersionInfo(Doc.DocumentElement.GetAttribute("Version")).Major);
        }

        public static XmlElement Current
        {
            get { return Library(Doc.DocumentElement.GetAttribute("Current")); }
        }

        private static XmlElement Library(string name)
        {
            return Children(Doc.DocumentElement, "Library").First(l => l.GetAttribute("Name") == name);
        }

        public static IEnumerable<XmlElement> Children(XmlElement parent, string name)
        {
            return parent.ChildNodes.OfType<XmlElement>().Where(e => e.Name == name);
        }

        private static int OnMessage(IntPtr hwnd, uint msg, uint wParam, uint lParam)
        {
            if (msg != AutomationMessage) return 0;
            switch (wParam)
            {
                case 20025:
                    // The libraries are counted as the registry lists them, the autofind ones left out.
                    using (RegistryKey key = Registry.CurrentUser.OpenSubKey(LibrariesKey()))
                    {
                        string name = key.GetValueNames().Where(n => !((string)key.GetValue(n)).Contains(AutoFind)).ElementAt((int)lParam);
                        Doc.DocumentElement.SetAttribute("Current", name);
                    }
                    Save();
                    break;
                case 21020:
                    XmlElement smartlist = Playlists.Add(Current, "Smartlists", "4 or 5 Stars", "1");
                    smartlist.SetAttribute("Search", "[Rating]=>4");
                    Save();
                    break;
            }
            return 1;
        }
    }

    internal class VersionInfo : IMJVersionAutomation
    {
        private readonly string _version;

        public VersionInfo(string version)
        {
            _version = version;
        }

        public int Major
        {
            get { return int.Parse(_version.Split('.')[0]); }
        }

        public string Version
        {
            get { return _version; }
        }
    }

    internal class Field : IMJFieldAutomation
    {
        private readonly string _name;

        public Field(string name)
        {
            _name = name;
        }

        public string GetName(bool localized)
        {
            return _name;
        }
    }

    internal class Fields : IMJFieldsAutomation
    {
        private readonly XmlElement _library;

        public Fields(XmlElement library)
        {
            _library = library;
        }

        public List<string> Names()
        {
            return Store.Children(_library, "Field").Select(f => f.GetAttribute("Name")).ToList();
        }

        public int GetNumberFields()
        {
            return Names().Count;
        }

        public IMJFieldAutomation GetField(int index)
        {
            return new Field(Names()[index]);
        }

        public void CreateFieldSimple(string name, string displayName, int type, int flags)
        {
            // displayName, type and flags are ignored in this stub, which stores only the name; MC
            // creates the field with the given display name and type.
            if (Names().Contains(name)) return;
            XmlElement field = _library.OwnerDocument.CreateElement("Field");
            field.SetAttribute("Name", name);
            _library.InsertBefore(field, _library.FirstChild);
            Store.Save();
        }
    }

    internal class File : IMJFileAutomation
    {
        private readonly XmlElement _library;
        private readonly XmlElement _file;

        public File(XmlElement library, int key)
        {
            _library = library;
            _file = Store.Children(library, "File").FirstOrDefault(f => f.GetAttribute("Key") == key.ToString());
            if (_file == null) throw new ArgumentException("There is no file with key " + key + ".");
        }

        public int GetKey()
        {
            return int.Parse(_file.GetAttribute("Key"));
        }

        public string Filename
        {
            get { return _file.GetAttribute("Filename"); }
        }

        private XmlElement Value(string field)
        {
            return Store.Children(_file, "Value").FirstOrDefault(v => v.GetAttribute("Field") == field);
        }

        public string Get(string field, bool formatted)
        {
            // formatted is ignored here: the stored text comes back either way, and a missing
            // value gives an empty string. MC returns the display form when formatted is true.
            XmlElement value = Value(field);
            return value == null ? string.Empty : value.InnerText;
        }

        public void Set(string field, string value)
        {
            if (!new Fields(_library).Names().Contains(field)) throw new ArgumentException("There is no field named " + field + ".");
            XmlElement element = Value(field);
            if (element == null)
            {
                element = _file.OwnerDocument.CreateElement("Value");
                element.SetAttribute("Field", field);
                _file.AppendChild(element);
            }
            element.InnerText = value;
            Store.Save();
        }
    }

    internal class Files : IMJFilesAutomation
    {
        private readonly XmlElement _library;
        public readonly List<int> Keys;

        public Files(XmlElement library, IEnumerable<int> keys)
        {
            _library = library;
            Keys = keys.ToList();
        }

        public int GetNumberFiles()
        {
            return Keys.Count;
        }

        public IMJFileAutomation GetFile(int index)
        {
            return new File(_library, Keys[index]);
        }

        public void RemoveAll()
        {
            Keys.Clear();
        }

        public void AddFileByKey(int key)
        {
            Keys.Add(key);
        }
    }

    internal class Scheme : IMJSchemeAutomation
    {
        private readonly XmlElement _library;

        public Scheme(XmlElement library)
        {
            _library = library;
        }

        public IMJFilesAutomation GetFiles()
        {
            return new Files(_library, Store.Children(_library, "File").Select(f => int.Parse(f.GetAttribute("Key"))));
        }
    }

    internal class Playlist : IMJPlaylistAutomation
    {
        private readonly XmlElement _library;
        private readonly XmlElement _playlist;

        public Playlist(XmlElement library, XmlElement playlist)
        {
            _library = library;
            _playlist = playlist;
        }

        public int GetID()
        {
            return int.Parse(_playlist.GetAttribute("ID"));
        }

        public string Path
        {
            get { return _playlist.GetAttribute("Path"); }
            set { Set("Path", value); }
        }

        public string Name
        {
            get { return _playlist.GetAttribute("Name"); }
            set { Set("Name", value); }
        }

        public string Get(string field)
        {
            return _playlist.GetAttribute(field);
        }

        public void Set(string field, string value)
        {
            _playlist.SetAttribute(field, value);
            Store.Save();
        }

        public IMJFilesAutomation GetFiles()
        {
            string keys = _playlist.GetAttribute("Files");
            return new Files(_library, keys.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries).Select(int.Parse));
        }

        public void SetFiles(IMJFilesAutomation files)
        {
            Set("Files", string.Join(" ", ((Files)files).Keys));
        }
    }

    internal class Playlists : IMJPlaylistsAutomation
    {
        private readonly XmlElement _library;

        public Playlists(XmlElement library)
        {
            _library = library;
        }

        private List<XmlElement> All()
        {
            return Store.Children(_library, "Playlist").ToList();
        }

        public int GetNumberPlaylists()
        {
            return All().Count;
        }

        public IMJPlaylistAutomation GetPlaylist(int index)
        {
            return new Playlist(_library, All()[index]);
        }

        /// <summary>A playlist, and a playlist group for each level of its path that is missing.</summary>
        public IMJPlaylistAutomation CreatePlaylist(string path, string name)
        {
            XmlElement playlist = Add(_library, path, name, "0");
            Store.Save();
            return new Playlist(_library, playlist);
        }

        /// <summary>Deletes the playlists of that path and name, and all that a group of them holds.</summary>
        public void DeletePlaylist(string path, string name)
        {
            string fullname = path == string.Empty ? name : path + "\\" + name;
            foreach (XmlElement playlist in All())
            {
                string p = playlist.GetAttribute("Path");
                if ((p == path && playlist.GetAttribute("Name") == name) || p == fullname || p.StartsWith(fullname + "\\"))
                    _library.RemoveChild(playlist);
            }
            Store.Save();
        }

        public static XmlElement Add(XmlElement library, string path, string name, string type)
        {
            string parent = string.Empty;
            foreach (string level in path.Split(new[] { '\\' }, StringSplitOptions.RemoveEmptyEntries))
            {
                if (!Store.Children(library, "Playlist").Any(p => p.GetAttribute("Path") == parent && p.GetAttribute("Name") == level))
                    Add(library, parent, level, "2");
                parent = parent == string.Empty ? level : parent + "\\" + level;
            }
            XmlElement playlist = library.OwnerDocument.CreateElement("Playlist");
            playlist.SetAttribute("ID", (Store.Children(library, "Playlist").Select(p => int.Parse(p.GetAttribute("ID"))).DefaultIfEmpty(0).Max() + 1).ToString());
            playlist.SetAttribute("Path", path);
            playlist.SetAttribute("Name", name);
            playlist.SetAttribute("Type", type);
            library.AppendChild(playlist);
            return playlist;
        }
    }
}
