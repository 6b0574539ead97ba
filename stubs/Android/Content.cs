// Plain stand-ins for the Android host (Android.Content, Android.Content.Res): contexts that start
// activities, shared preferences kept by name for the life of the process, and the app's resources and
// assets read from the app's folder.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Xml.Linq;
using Android.App;
using Android.Content.Res;
using Android.Util;

namespace Android.Content
{
    public enum FileCreationMode
    {
        Private = 0
    }

    public interface ISharedPreferencesOnSharedPreferenceChangeListener
    {
        void OnSharedPreferenceChanged(ISharedPreferences sharedPreferences, string key);
    }

    public interface ISharedPreferencesEditor
    {
        ISharedPreferencesEditor PutString(string key, string value);

        ISharedPreferencesEditor PutBoolean(string key, bool value);

        bool Commit();
    }

    public interface ISharedPreferences
    {
        string GetString(string key, string defValue);

        bool GetBoolean(string key, bool defValue);

        ISharedPreferencesEditor Edit();

        void RegisterOnSharedPreferenceChangeListener(ISharedPreferencesOnSharedPreferenceChangeListener listener);

        void UnregisterOnSharedPreferenceChangeListener(ISharedPreferencesOnSharedPreferenceChangeListener listener);
    }

    public class Intent
    {
        private readonly Type m_activity;

        /// <summary>
        /// packageContext is ignored in this stub and only the activity type is kept, whereas
        /// Android builds the intent's component name from the context's package.
        /// </summary>
        public Intent(Context packageContext, Type activity)
        {
            m_activity = activity;
        }

        internal Type Activity
        {
            get { return m_activity; }
        }
    }

    public class Context
    {
        private static readonly Dictionary<string, SharedPreferences> s_preferences = new Dictionary<string, SharedPreferences>();
        private static Activity s_started;
        private Resources m_resources;

        /// <summary>
        /// The activity started last.
        /// </summary>
        internal static Activity Started
        {
            get { return s_started; }
        }

        public Resources Resources
        {
            get { return m_resources ?? (m_resources = new Resources(GetType().Assembly)); }
        }

        /// <summary>
        /// The package of the app's manifest.
        /// </summary>
        public string PackageName
        {
            get { return (string)XDocument.Load(Path.Combine(AppContext.BaseDirectory, "AndroidManifest.xml")).Root.Attribute("package"); }
        }

        /// <summary>
        /// The mode is ignored and values live only in memory for the life of the process, unlike
        /// Android, which keeps each named set in a file that outlives the process.
        /// </summary>
        public ISharedPreferences GetSharedPreferences(string name, FileCreationMode mode)
        {
            lock (s_preferences)
            {
                SharedPreferences preferences;
                if (!s_preferences.TryGetValue(name, out preferences))
                {
                    s_preferences[name] = preferences = new SharedPreferences();
                }

                return preferences;
            }
        }

        /// <summary>
        /// Starts the activity that the intent names: the calling activity pauses, the new one is created and
        /// resumed.
        /// </summary>
        public void StartActivity(Intent intent)
        {
            // Unlike Android, which queues the start and runs it later, this stub creates and
            // resumes the activity within the call, passing a null bundle, skipping OnStart and
            // never stopping the calling activity.
            var activity = (Activity)Activator.CreateInstance(intent.Activity);
            if (this is Activity)
            {
                ((Activity)this).OnPause();
            }

            s_started = activity;
            activity.OnCreate(null);
            activity.OnResume();
        }

        /// <summary>
        /// Values by key. An edit is seen after Commit, which tells the listeners of each changed key.
        /// </summary>
        private class SharedPreferences : ISharedPreferences
        {
            private readonly Dictionary<string, object> m_values = new Dictionary<string, object>();
            private readonly List<ISharedPreferencesOnSharedPreferenceChangeListener> m_listeners = new List<ISharedPreferencesOnSharedPreferenceChangeListener>();

            public string GetString(string key, string defValue)
            {
                object value;
                return m_values.TryGetValue(key, out value) ? (string)value : defValue;
            }

            public bool GetBoolean(string key, bool defValue)
            {
                object value;
                return m_values.TryGetValue(key, out value) ? (bool)value : defValue;
            }

            public ISharedPreferencesEditor Edit()
            {
                return new Editor(this);
            }

            public void RegisterOnSharedPreferenceChangeListener(ISharedPreferencesOnSharedPreferenceChangeListener listener)
            {
                m_listeners.Add(listener);
            }

            public void UnregisterOnSharedPreferenceChangeListener(ISharedPreferencesOnSharedPreferenceChangeListener listener)
            {
                m_listeners.Remove(listener);
            }

            private class Editor : ISharedPreferencesEditor
            {
                private readonly SharedPreferences m_preferences;
                private readonly Dictionary<string, object> m_edits = new Dictionary<string, object>();

                public Editor(SharedPreferences preferences)
                {
                    m_preferences = preferences;
                }

                public ISharedPreferencesEditor PutString(string key, string value)
                {
                    m_edits[key] = value;
                    return this;
                }

                public ISharedPreferencesEditor PutBoolean(string key, bool value)
                {
                    m_edits[key] = value;
                    return this;
                }

                public bool Commit()
                {
                    foreach (KeyValuePair<string, object> edit in m_edits)
                    {
                        object old;
                        if (!m_preferences.m_values.TryGetValue(edit.Key, out old) || !Equals(old, edit.Value))
                        {
                            m_preferences.m_values[edit.Key] = edit.Value;
                            foreach (var listener in m_preferences.m_listeners.ToArray())
                            {
                                listener.OnSharedPreferenceChanged(m_preferences, edit.Key);
                            }
                        }
                    }

                    return true;
                }
            }
        }
    }
}

namespace Android.Content.Res
{
    /// <summary>
    /// The app's resources. An id of the app's Resource class (Resource.Designer.cs) is resolved by its name
    /// against the resource files in the app's folder: Resources/values/*.xml for strings and arrays,
    /// Resources/TYPE/NAME.* for files. The display metrics are the host's, shared by every context.
    /// </summary>
    public class Resources
    {
        private static readonly DisplayMetrics s_metrics = new DisplayMetrics();
        private readonly Assembly m_app;

        internal Resources(Assembly app)
        {
            m_app = app;
        }

        public AssetManager Assets
        {
            get { return new AssetManager(); }
        }

        public DisplayMetrics DisplayMetrics
        {
            get { return s_metrics; }
        }

        public string GetString(int id)
        {
            // An unknown id throws InvalidOperationException here, from First, where Android
            // throws Resources.NotFoundException.
            return Value(id).Value;
        }

        public string[] GetStringArray(int id)
        {
            return Value(id).Elements("item").Select(item => item.Value).ToArray();
        }

        /// <summary>
        /// The id of a resource by its name and type, such as "xml"; 0 when there is none.
        /// </summary>
        public int GetIdentifier(string name, string defType, string defPackage)
        {
            // defPackage is ignored in this stub, and name must match a field exactly; Android
            // also accepts a name written as package:type/entry.
            FieldInfo field = Ids().Where(ids => ids.Name.ToLowerInvariant() == defType).Select(ids => ids.GetField(name)).FirstOrDefault(f => f != null);
            return field == null ? 0 : (int)field.GetValue(null);
        }

        public Stream OpenRawResource(int id)
        {
            return File.OpenRead(GetFile(id));
        }

        internal string GetFile(int id)
        {
            FieldInfo field = Field(id);
            return Directory.GetFiles(Path.Combine(AppContext.BaseDirectory, "Resources", field.DeclaringType.Name.ToLowerInvariant()), field.Name + ".*").Single();
        }

        private Type[] Ids()
        {
            return m_app.GetTypes().First(type => type.Name == "Resource" && !type.IsNested).GetNestedTypes();
        }

        private FieldInfo Field(int id)
        {
            return Ids().SelectMany(ids => ids.GetFields()).First(field => field.IsLiteral && (int)field.GetValue(null) == id);
        }

        private XElement Value(int id)
        {
            string name = Field(id).Name;
            return Directory.GetFiles(Path.Combine(AppContext.BaseDirectory, "Resources", "values"), "*.xml")
                .SelectMany(file => XDocument.Load(file).Root.Elements())
                .First(value => (string)value.Attribute("name") == name);
        }
    }

    /// <summary>
    /// The app's assets, by their path in the app's folder.
    /// </summary>
    public class AssetManager
    {
        public AssetFileDescriptor OpenFd(string fileName)
        {
            // Only the file's length is kept and no descriptor is opened, unlike Android, whose
            // descriptor holds an open file.
            return new AssetFileDescriptor(new FileInfo(Path.Combine(AppContext.BaseDirectory, fileName)).Length);
        }
    }

    public class AssetFileDescriptor
    {
        private readonly long m_length;

        internal AssetFileDescriptor(long length)
        {
            m_length = length;
        }

        public long Length
        {
            get { return m_length; }
        }
    }
}
