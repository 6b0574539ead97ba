// Plain stand-ins for the Android host (Android.Views) and OpenTK for Android: the view and its input
// events, and the game view whose frame buffer, load, frames and context loss the host drives.
using System;
using Android.Content;
using Android.Content.Res;
using OpenTK;
using OpenTK.Graphics;

namespace Android.Views
{
    public enum Keycode
    {
        Back = 4,
        Menu = 82
    }

    public enum MotionEventActions
    {
        Down = 0,
        Up = 1,
        Move = 2,
        Cancel = 3
    }

    public class KeyEvent
    {
    }

    public class MotionEvent
    {
        private readonly float m_x;
        private readonly float m_y;

        public MotionEvent(MotionEventActions action, float x, float y)
        {
            Action = action;
            m_x = x;
            m_y = y;
        }

        public MotionEventActions Action { get; private set; }

        public float GetX()
        {
            return m_x;
        }

        public float GetY()
        {
            return m_y;
        }
    }

    public class View
    {
        private readonly Context m_context;

        public View(Context context)
        {
            m_context = context;
        }

        public Context Context
        {
            get { return m_context; }
        }

        public Resources Resources
        {
            get { return m_context.Resources; }
        }

        public bool FocusableInTouchMode { get; set; }

        public bool RequestFocus()
        {
            // Always true here, where Android returns whether the view actually took focus.
            return true;
        }

        public virtual bool OnTouchEvent(MotionEvent e)
        {
            return false;
        }

        public virtual bool OnKeyDown(Keycode keyCode, KeyEvent e)
        {
            return false;
        }
    }
}

namespace OpenTK
{
    public class FrameEventArgs : EventArgs
    {
    }
}

namespace OpenTK.Graphics
{
    public class AndroidGraphicsMode
    {
        public AndroidGraphicsMode(int color, int depth, int stencil, int samples, int buffers, bool stereo)
        {
        }
    }
}

namespace OpenTK.Platform.Android
{
    /// <summary>
    /// A view with a GL surface. Frames are rendered once Run was called and while the view is not paused.
    /// </summary>
    public class AndroidGameView : global::Android.Views.View
    {
        private bool m_running;
        private bool m_paused;

        public AndroidGameView(Context context) : base(context)
        {
        }

        public AndroidGraphicsMode GraphicsMode { get; set; }

        public void Run()
        {
            m_running = true;
        }

        /// <summary>
        /// Empty here, whereas OpenTK presents the rendered frame.
        /// </summary>
        public void SwapBuffers()
        {
        }

        public virtual void Pause()
        {
            m_paused = true;
        }

        public virtual void Resume()
        {
            m_paused = false;
        }

        /// <summary>
        /// The host renders one frame.
        /// </summary>
        internal void RenderFrame()
        {
            if (m_running && !m_paused)
            {
                OnRenderFrame(new FrameEventArgs());
            }
        }

        protected internal virtual void CreateFrameBuffer()
        {
        }

        protected internal virtual void OnLoad(EventArgs e)
        {
        }

        protected internal virtual void OnRenderFrame(FrameEventArgs e)
        {
        }

        protected internal virtual void OnContextLost(EventArgs e)
        {
        }
    }
}
