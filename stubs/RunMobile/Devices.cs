// Plain stand-ins for the renderer (RunMobile.OpenGL: GL, TextureManager) and the sound device
// (RunMobile.UI: GameSound) of the RunMobile framework. They draw and play nothing; they keep what they
// were last asked, so that a run or a test can see it.
using System;
using System.Collections.Generic;
using Android.Content;

namespace RunMobile.OpenGL
{
    public class GL
    {
        public const int GL_COLOR_BUFFER_BIT = 0x4000;
        public const int GL_DEPTH_BUFFER_BIT = 0x0100;
        public const int GL_TEXTURE_2D = 0x0DE1;
        public const int GL_VERTEX_ARRAY = 0x8074;
        public const int GL_FLOAT = 0x1406;
        public const int GL_TRIANGLE_STRIP = 0x0005;

        private static GL s_instance;

        private GL(int width, int height)
        {
            Width = width;
            Height = height;
        }

        public static GL Instance
        {
            get { return s_instance; }
        }

        public int Width { get; private set; }

        public int Height { get; private set; }

        /// <summary>
        /// The last colour set with glColor4f: red, green, blue, alpha.
        /// </summary>
        public float[] Color { get; private set; }

        /// <summary>
        /// The last global tint: red, green, blue, alpha; and whether it was on.
        /// </summary>
        public int[] Tint { get; private set; }

        public bool TintEnabled { get; private set; }

        /// <summary>
        /// Starts a surface of the given size in pixels.
        /// </summary>
        public static void Init(int width, int height)
        {
            s_instance = new GL(width, height);
        }

        public void ClearColor()
        {
        }

        public void glClear(int mask)
        {
        }

        public void glColor4f(float red, float green, float blue, float alpha)
        {
            Color = new[] { red, green, blue, alpha };
        }

        public void glDisable(int capability)
        {
        }

        public void glEnable(int capability)
        {
        }

        public void glEnableClientState(int array)
        {
        }

        public void glVertexPointer(int size, int type, int stride, float[] vertices)
        {
        }

        public void glDrawArrays(int mode, int first, int count)
        {
        }

        public void SetGlobalTint(int red, int green, int blue, int alpha, bool enabled)
        {
            Tint = new[] { red, green, blue, alpha };
            TintEnabled = enabled;
        }
    }

    /// <summary>
    /// Keeps the names of the textures bound to the GL context.
    /// </summary>
    public static class TextureManager
    {
        private static readonly HashSet<string> s_bound = new HashSet<string>();

        public static int BoundCount
        {
            get { return s_bound.Count; }
        }

        public static void Init(string folder)
        {
        }

        public static void Load(string texture)
        {
            s_bound.Add(texture);
        }

        /// <summary>
        /// Forgets every texture, as their handles die with a lost context.
        /// </summary>
        public static void Unbind()
        {
            s_bound.Clear();
        }
    }
}

namespace RunMobile.UI
{
    /// <summary>
    /// The sound device. Effects are loaded from the app's raw resources; a music track plays until the
    /// device reports its end (MusicCompleted), which calls the track's callback with its name.
    /// </summary>
    public static class GameSound
    {
        private static Context s_context;
        private static bool s_musicEnabled = true;
        private static Action<string> s_musicDone;

        static GameSound()
        {
            SoundEnabled = true;
        }

        public static bool SoundEnabled { get; set; }

        /// <summary>
        /// Turning music off stops the track.
        /// </summary>
        public static bool MusicEnabled
        {
            get
            {
                return s_musicEnabled;
            }

            set
            {
                s_musicEnabled = value;
                IsMusicPlaying &= value;
            }
        }

        public static bool IsMusicPlaying { get; private set; }

        public static string Music { get; private set; }

        public static string LastSound { get; private set; }

        public static void Init(Context context)
        {
            s_context = context;
        }

        public static void LoadFile(int resourceId, string name)
        {
            s_context.Resources.OpenRawResource(resourceId).Dispose();
        }

        public static void PlaySound(string name)
        {
            if (SoundEnabled)
            {
                LastSound = name;
            }
        }

        public static void PlayMusic(string name, Action<string> done)
        {
            if (s_musicEnabled)
            {
                Music = name;
                s_musicDone = done;
                IsMusicPlaying = true;
            }
        }

        public static void MusicCompleted()
        {
            if (IsMusicPlaying)
            {
                IsMusicPlaying = false;
                s_musicDone(Music);
            }
        }

        /// <summary>
        /// Releases the device: the music stops.
        /// </summary>
        public static void Clean()
        {
            IsMusicPlaying = false;
        }
    }
}
