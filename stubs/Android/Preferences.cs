// Plain stand-ins for the Android host (Android.Preferences): a preference screen built from the app's
// preferences xml over the app's default shared preferences.
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;
using Android.App;
using Android.Content;

namespace Android.Preferences
{
    public class Preference
    {
        public string Key { get; set; }

        public string Summary { get; set; }
    }

    public class ListPreference : Preference
    {
    }

    public class PreferenceScreen
    {
        private readonly List<Preference> m_preferences;
        private readonly ISharedPreferences m_sharedPreferences;

        internal PreferenceScreen(List<Preference> preferences, ISharedPreferences sharedPreferences)
        {
            m_preferences = preferences;
            m_sharedPreferences = sharedPreferences;
        }

        public ISharedPreferences SharedPreferences
        {
            get { return m_sharedPreferences; }
        }

        public Preference FindPreference(string key)
        {
            return m_preferences.FirstOrDefault(preference => preference.Key == key);
        }
    }

    public class PreferenceActivity : Activity
    {
        private PreferenceScreen m_screen;

        public PreferenceScreen PreferenceScreen
        {
            get { return m_screen; }
        }

        /// <summary>
        /// Makes a preference of each element with an android:key, a ListPreference where the element is one,
        /// stored in the shared preferences named after the package.
        /// </summary>
        public void AddPreferencesFromResource(int preferencesResId)
        {
            XNamespace android = "http://schemas.android.com/apk/res/android";
            var preferences = new List<Preference>();
            foreach (XElement element in XDocument.Load(Resources.GetFile(preferencesResId)).Descendants())
            {
                var key = (string)element.Attribute(android + "key");
                if (key != null)
                {
                    Preference preference = element.Name == "ListPreference" ? new ListPreference() : new Preference();
                    preference.Key = key;
                    preferences.Add(preference);
                }
            }

            m_screen = new PreferenceScreen(preferences, GetSharedPreferences(PackageName + "_preferences", FileCreationMode.Private));
        }
    }
}
