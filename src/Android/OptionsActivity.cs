/*
 * Shows the preferences screen and keeps the summaries of the two AI list preferences in sync with
 * their stored values. OnCreate loads the layout and builds a map from AI value to display name.
 * OnResume registers the listener and refreshes the summaries, and OnPause unregisters it, so
 * summaries only update while the screen is visible.
 */
using System;
using System.Collections.Generic;
using System.Text;
using Android.App;
using Android.Content;
using Android.OS;
using Android.Preferences;
using Android.Runtime;
using Android.Views;


namespace DORRATRO.Android
{
    [Activity]
    public class OptionsActivity : global::Android.Preferences.PreferenceActivity, global::Android.Content.ISharedPreferencesOnSharedPreferenceChangeListener
    {
        ListPreference m_whitePreference;
        ListPreference m_blackPreference;
        /// <summary>
        /// Maps each entry value in ai_values to the display name at the same index in ai_names.
        /// </summary>
        Dictionary<string, string> m_aiMap;

        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);

            AddPreferencesFromResource(Resources.GetIdentifier("preferences", "xml", PackageName));

            m_whitePreference = (ListPreference)PreferenceScreen.FindPreference("ur_ai_white");
            m_blackPreference = (ListPreference)PreferenceScreen.FindPreference("ur_ai");

            string[] entries = Resources.GetStringArray(Resource.Array.ai_names);
            string[] entryValues = Resources.GetStringArray(Resource.Array.ai_values);

            m_aiMap = new Dictionary<string, string>();
            // Loops over the names array, so it assumes ai_values has at least as many items; a
            // repeated value keeps the name of its last occurrence.
            for (int i = 0; i < entries.Length; ++i)
            {
                m_aiMap[entryValues[i]] = entries[i];
            }
        }

        protected override void OnResume()
        {
            base.OnResume();
            PreferenceScreen.SharedPreferences.RegisterOnSharedPreferenceChangeListener(this);

            UpdateSummary(PreferenceScreen.SharedPreferences);
        }

        protected override void OnPause()
        {
            base.OnPause();

            PreferenceScreen.SharedPreferences.UnregisterOnSharedPreferenceChangeListener(this);
        }

        public void OnSharedPreferenceChanged(ISharedPreferences preferences, string key)
        {
            UpdateSummary(preferences);
        }

        /// <summary>
        /// Looks up each stored value in m_aiMap and shows the matching name. An unset key falls
        /// back to "0" for black and "-1" for white, and a value missing from the map gives an
        /// empty summary.
        /// </summary>
        private void UpdateSummary(ISharedPreferences preferences)
        {
            string blackEntryValue = preferences.GetString(m_blackPreference.Key, "0");
            string whiteEntryValue = preferences.GetString(m_whitePreference.Key, "-1");

            m_whitePreference.Summary = m_aiMap.ContainsKey(whiteEntryValue) ? m_aiMap[whiteEntryValue] : string.Empty;
            m_blackPreference.Summary = m_aiMap.ContainsKey(blackEntryValue) ? m_aiMap[blackEntryValue] : string.Empty;
        }
        
        public override bool OnKeyUp(Keycode keyCode, KeyEvent e)
        {
            if (keyCode == Keycode.Menu)
            {
                // The menu key closes the screen and reports the key as not handled.
                Finish();
                return false;
            }

            return base.OnKeyUp(keyCode, e);
        }
    }
}
