/*
 * Creating the activity stores it in a static that Instance returns, builds a GLView and makes it
 * the content view; OnPause and OnResume then pass on to that view after the base calls, so they
 * expect OnCreate to have run first.
 */
using Android.App;
using Android.OS;

namespace DORRATRO.Android
{
    /// <summary>
    /// Launcher activity: makes the game view its content and hands it pause and resume.
    /// </summary>
    [Activity]
    public class MainActivity : Activity
    {
        private static MainActivity s_instance;

        private GLView m_view;

        public static MainActivity Instance
        {
            get { return s_instance; }
        }

        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);

            s_instance = this;
            m_view = new GLView(this);
            SetContentView(m_view);
        }

        protected override void OnPause()
        {
            base.OnPause();
            m_view.Pause();
        }

        protected override void OnResume()
        {
            base.OnResume();
            m_view.Resume();
        }
    }
}
