// Stand-in for Xamarin's Android.Content.Res, Android.Content.PM and the shared preferences: the
// app's resources are read from its Resources folder (copied to the output folder) through the
// names in its Resource class; preferences persist to a file in a folder the host chooses.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Xml.Linq;
using Android.Util;

namespace Android.Content.Res
{
    public class Configuration : Java.Lang.Object { }

    public class Resources : Java.Lang.Object
    {
        readonly Type resource;

        internal Resources(Context context)
        {
            resource = context.GetType().Assembly.GetTypes().FirstOrDefault(t => t.Name == "Resource" && t.GetNestedType("Layout") != null);
        }

        public DisplayMetrics DisplayMetrics
        {
            get
            {
                var metrics = new DisplayMetrics();
                new Android.Views.Display().GetMetrics(metrics);
                return metrics;
            }
        }

        public string GetString(int id)
        {
            string name = NameOf("String", id);
            // Only values/Strings.xml is read, and it is loaded again on every call, so no locale
            // or other qualified values folder is ever chosen, unlike Android, which picks the
            // values folder that matches the device configuration.
            XElement text = XElement.Load(PathOf("values", "Strings.xml")).Elements("string").FirstOrDefault(e => (string)e.Attribute("name") == name);
            if (text == null)
                throw new NotFoundException("String resource ID #0x" + id.ToString("x"));
            return text.Value;
        }

        internal string PathOf(string folder, string file)
        {
            return Path.Combine(AppContext.BaseDirectory, "Resources", folder, file);
        }

        internal string NameOf(string kind, int id)
        {
            FieldInfo field = Fields(kind).FirstOrDefault(f => Convert.ToInt32(f.GetValue(null)) == id);
            if (field == null)
                throw new NotFoundException("Resource ID #0x" + id.ToString("x"));
            return field.Name;
        }

        internal int IdOf(string kind, string name)
        {
            FieldInfo field = Fields(kind).FirstOrDefault(f => f.Name == name);
            if (field == null)
                throw new NotFoundException("No resource found that matches the given name '" + name + "'");
            return Convert.ToInt32(field.GetValue(null));
        }

        IEnumerable<FieldInfo> Fields(string kind)
        {
            return resource.GetNestedType(kind).GetFields(BindingFlags.Public | BindingFlags.Static);
        }

        public class NotFoundException : Java.Lang.Exception
        {
            public NotFoundException(string message) : base(message) { }
        }
    }
}

namespace Android.Content.PM
{
    [Flags]
    public enum ConfigChanges { Keyboard = 16, KeyboardHidden = 32 }
}

namespace Android.Content
{
    public interface ISharedPreferences : Android.Runtime.IJavaObject
    {
        bool GetBoolean(string key, bool defValue);
        int GetInt(string key, int defValue);
        ISharedPreferencesEditor Edit();
    }

    public interface ISharedPreferencesEditor : Android.Runtime.IJavaObject
    {
        ISharedPreferencesEditor PutBoolean(string key, bool value);
        ISharedPreferencesEditor PutInt(string key, int value);
        bool Commit();
        void Apply();
    }

    /// <summary>Preferences of one name: a file "name.prefs" of key=value lines.</summary>
    internal sealed class SharedPreferences : Java.Lang.Object, ISharedPreferences, ISharedPreferencesEditor
    {
        /// <summary>Stand-in only: where preferences are kept; the host chooses it.</summary>
        internal static string Folder = Path.GetTempPath();

        readonly string file;
        readonly Dictionary<string, string> values = new Dictionary<string, string>();
        readonly Dictionary<string, string> edits = new Dictionary<string, string>();

        internal SharedPreferences(string name)
        {
            file = Path.Combine(Folder, name + ".prefs");
            if (File.Exists(file))
                foreach (string line in File.ReadAllLines(file))
                    values[line.Substring(0, line.LastIndexOf('='))] = line.Substring(line.LastIndexOf('=') + 1);
        }

        public bool GetBoolean(string key, bool defValue) { lock (values) return values.ContainsKey(key) ? bool.Parse(values[key]) : defValue; }
        public int GetInt(string key, int defValue) { lock (values) return values.ContainsKey(key) ? int.Parse(values[key]) : defValue; }
        /// <summary>
        /// Every Edit call returns this same object, so all editors share one set of pending edits,
        /// unlike Android, where each edit() call returns a new Editor.
        /// </summary>
        public ISharedPreferencesEditor Edit() { return this; }
        public ISharedPreferencesEditor PutBoolean(string key, bool value) { lock (values) edits[key] = value.ToString(); return this; }
        public ISharedPreferencesEditor PutInt(string key, int value) { lock (values) edits[key] = value.ToString(); return this; }
        /// <summary>
        /// Apply writes the file before it returns, unlike Android, where apply() updates memory at
        /// once and writes to disk in the background.
        /// </summary>
        public void Apply() { Commit(); }

        public bool Commit()
        {
            lock (values)
            {
                foreach (var edit in edits)
                    values[edit.Key] = edit.Value;
                edits.Clear();
                Directory.CreateDirectory(Folder);
                File.WriteAllLines(file, values.Select(v => v.Key + "=" + v.Value));
            }
            return true;
        }
    }
}

namespace Android.Webkit { public static class URLUtil { } }
namespace Android.Preferences { public static class PreferenceManager { } }
