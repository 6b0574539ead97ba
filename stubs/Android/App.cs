// Plain stand-ins for the Android host (Android.App, Android.OS, Android.Runtime, Android.Util): activities
// with the lifecycle calls that the host, here the start example or a test, makes; the log; display metrics.
using System;
using Android.Content;
using Android.OS;
using Android.Views;

namespace Android.App
{
    [AttributeUsage(AttributeTargets.Class)]
    public class ActivityAttribute : Attribute
    {
    }

    public class Activity : Context
    {
        private bool m_finishing;
        private View m_contentView;

        public bool IsFinishing
        {
            get { return m_finishing; }
        }

        internal View ContentView
        {
            get { return m_contentView; }
        }

        public void SetContentView(View view)
        {
            m_contentView = view;
        }

        /// <summary>
        /// Asks the host to close the activity; the host pauses and stops it.
        /// </summary>
        public void Finish()
        {
            m_finishing = true;
        }

        public virtual bool OnKeyUp(Keycode keyCode, KeyEvent e)
        {
            return false;
        }

        protected internal virtual void OnCreate(Bundle savedInstanceState)
        {
        }

        protected internal virtual void OnResume()
        {
        }

        protected internal virtual void OnPause()
        {
        }

        protected internal virtual void OnStop()
        {
        }
    }
}

namespace Android.OS
{
    public class Bundle
    {
    }
}

namespace Android.Runtime
{
    public static class ResourceIdManager
    {
        /// <summary>
        /// The ids of Resource.Designer.cs are already final here.
        /// </summary>
        public static void UpdateIdValues()
        {
        }
    }
}

namespace Android.Util
{
    public static class Log
    {
        public static void Verbose(string tag, string format, params object[] args)
        {
            Console.WriteLine(tag + ": " + string.Format(format, args));
        }
    }

    /// <summary>
    /// The display, as the host sets it.
    /// </summary>
    public class DisplayMetrics
    {
        public int WidthPixels { get; set; }

        public int HeightPixels { get; set; }

        public float Xdpi { get; set; }

        public float Ydpi { get; set; }
    }
}
