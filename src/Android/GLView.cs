/*
 * Hosts the game on an OpenTK Android GL surface and connects Android lifecycle, input and frame
 * rendering to a GameAndroid instance. OnLoad loads textures and sounds, then calls DoResume to
 * fill a PlayerBase's Data dictionary from shared preferences. It then builds the game and starts
 * the render loop. Pause saves those settings back through DoPause, and Resume re-reads them,
 * setting ur_restart or ur_update in Data when the AI or board choice changed. Touch and key
 * events are forwarded as plain coordinates and small integer codes, and each frame checks Data
 * for an ur_settings request that opens the options screen.
 */
using System;
using DORRATRO.BusinessLogic;
using OpenTK.Graphics;
using RunMobile.OpenGL;
using OpenTK;
using Android.Content;
using Android.Views;
using Android.Util;
using RunMobile.UI;
using OpenTK.Platform.Android;
using RunMobile.Utility;

namespace DORRATRO.Android
{
	class GLView : AndroidGameView
	{        
        /// <summary>
        /// Null until OnLoad constructs the game; the touch, key, render and pause handlers all
        /// check it, so events that arrive earlier are dropped.
        /// </summary>
        private GameAndroid m_game;
        /// <summary>
        /// Created lazily in DoResume and handed to the game; its Data dictionary carries settings
        /// and one-shot flags between this view and the game logic.
        /// </summary>
        private PlayerBase m_player;

        public GLView (Context context) : base (context)
		{
		}
		
        protected override void OnContextLost(EventArgs e)
        {
            TextureManager.Unbind();           
            base.OnContextLost(e);
        }

		protected override void OnLoad (EventArgs e)
		{
			base.OnLoad (e);
			TextureManager.Init("assets");                          
            GameSound.Init(Context);            
            // Each raw resource is registered under a string name, which the sound calls elsewhere
            // use to refer to it.
            GameSound.LoadFile(DORRATRO.Android.Resource.Raw.tock, "tock");
            GameSound.LoadFile(DORRATRO.Android.Resource.Raw.roll, "roll");
            GameSound.LoadFile(DORRATRO.Android.Resource.Raw.push_double, "push_double");
            GameSound.LoadFile(DORRATRO.Android.Resource.Raw.push_long, "push_long");
            GameSound.LoadFile(DORRATRO.Android.Resource.Raw.push_medium, "push_medium");
            GameSound.LoadFile(DORRATRO.Android.Resource.Raw.push_short, "push_short");
            
            var size = Resources.Assets.OpenFd("assets/ur_main.png").Length;
            if ((size / 5) != 213001)
            {                
                MainActivity.Instance.Finish();
            }
            
            // Must run before GameAndroid is constructed, because it creates m_player and fills
            // its Data with the saved settings the game reads.
            DoResume();

            // Physical diagonal: pixels divided by dpi gives inches on each axis, and Pythagoras
            // combines them. For example, 720 px at 320 dpi is 2.25 in and 1280 px at 320 dpi is
            // 4.0 in, so the diagonal is sqrt(5.0625 + 16) ≈ 4.589.
            double sx = Math.Pow(Resources.DisplayMetrics.WidthPixels / Resources.DisplayMetrics.Xdpi, 2);
            double sy = Math.Pow(Resources.DisplayMetrics.HeightPixels / Resources.DisplayMetrics.Ydpi, 2);
            var screenSizeInches = Math.Sqrt(sx + sy);

            // Rounds to one decimal place: 4.589 × 10 = 45.89, which rounds to 46, giving 4.6.
            screenSizeInches = Math.Round(screenSizeInches * 10) / 10;
            Console.WriteLine("Detected screen size {0} inches", screenSizeInches);

            // The boolean is true only for a rounded diagonal of 3.0 inches or less.
            m_game = new GameAndroid(m_player, screenSizeInches <= 3);
            
			// Starts the render loop; focus is requested so that Menu and Back key presses reach
			// OnKeyDown.
			this.Run();
            this.RequestFocus();
            this.FocusableInTouchMode = true;
		}
        
        private void ShowSettings()
        {
            var myIntent = new Intent(Context, typeof(OptionsActivity));
            Context.StartActivity(myIntent);
        }

        public void DoPause()
        {
            if (m_game != null)
            {
                // Uses the same file name that DoResume reads. Integer settings are stored as
                // strings, which is why DoResume parses them with int.Parse.
                var p = Context.GetSharedPreferences(Context.PackageName + "_preferences", FileCreationMode.Private);
                ISharedPreferencesEditor editor = p.Edit();

                // The casts rely on DoResume having stored these keys with these types, which it
                // does before OnLoad creates m_game.
                editor.PutString("ur_ai", ((int)m_game.Player.Data["ur_ai"]).ToString());
                editor.PutString("ur_ai_white", ((int)m_game.Player.Data["ur_ai_white"]).ToString());
                editor.PutString("ur_game", (string)m_game.Player.Data["ur_game"]);
                editor.PutBoolean("ur_sound", (bool)m_game.Player.Data["ur_sound"]);
                editor.PutBoolean("ur_music", (bool)m_game.Player.Data["ur_music"]);
                editor.Commit();
            }
        }

        public void DoResume()
        {
            // The player is created once and reused on every resume, so the game keeps holding the
            // same object.
            if (m_player == null)
            {
                m_player = new PlayerBase();
            }
            
            var p = Context.GetSharedPreferences(Context.PackageName + "_preferences", FileCreationMode.Private);            
            // Defaults when nothing is saved: ai 0, ai_white -1, an empty game string, sound and
            // music on, wide off. int.Parse throws if a stored value is not an integer.
            int ai = int.Parse(p.GetString("ur_ai", "0"));
            int ai_white = int.Parse(p.GetString("ur_ai_white", "-1"));
            string game = p.GetString("ur_game", String.Empty);
            bool sound = p.GetBoolean("ur_sound", true);
            bool music = p.GetBoolean("ur_music", true);
            bool wide = p.GetBoolean("ur_wide", false);

            // Data already holds ur_ai only on a later resume, so the first call just fills Data.
            // A changed AI setting sets ur_restart; otherwise a changed wide setting sets
            // ur_update. Because of the else-if, a single pass never sets both. For example, a
            // saved ai of 1 while Data holds 0 sets ur_restart.
            if (m_player.Data.ContainsKey("ur_ai"))
            {
                if (ai != (int)m_player.Data["ur_ai"] ||
                    ai_white != (int)m_player.Data["ur_ai_white"])
                {
                    m_player.Data["ur_restart"] = true;
                }
                else if (!wide.Equals(m_player.Data["ur_wide"]))
                {
                    // board changed via preferences   
                    m_player.Data["ur_update"] = true;
                }
            }

            string i18n = "en";
            // If the lang resource lookup throws, the error goes to stderr and "en" is kept.
            try
            {
                // obtain current language using resource string
                i18n = Resources.GetString(Resource.String.lang);
            }
            catch (Exception e)
            {
                Console.Error.Write(e);
            }

            m_player.Data["lang"] = i18n;
            m_player.Data["ur_ai"] = ai;
            m_player.Data["ur_ai_white"] = ai_white;
            m_player.Data["ur_game"] = game;
            m_player.Data["ur_sound"] = sound;
            m_player.Data["ur_music"] = music;
            m_player.Data["ur_wide"] = wide;

            // Music starts only when it is enabled and not already playing, so a resume does not
            // restart a running track. MusicEnabled is set before NextMusic so that PlayMusic sees
            // it enabled.
            if (music && !GameSound.IsMusicPlaying)
            {
                GameSound.MusicEnabled = music;
                // play random music
                NextMusic(String.Empty);
            }
            GameSound.MusicEnabled = music;
            GameSound.SoundEnabled = sound;                        
        }
        
        private void NextMusic(string last)
        {
            string name;            
            do
            {
                // Rerolls until the name differs from the one passed in; the first call passes an
                // empty string, so any pick is accepted.
                name = "music_ur" + Utils.GetRandomInt(1, 4);
            } while (name == last);
            // NextMusic is passed to PlayMusic as its own callback, so GameSound can chain into
            // another pick.
            GameSound.PlayMusic(name, NextMusic);
        }
        
        public override void Pause()
        {
            // Sound is cleaned up before the settings are saved and before the base pause.
            GameSound.Clean();
            this.DoPause();                       
            base.Pause();
        }

        public override void Resume()
        {
            // The base view resumes first, and then the settings are reloaded.
            base.Resume();
            this.DoResume();
        }

        private void SurfaceChanged()
		{            
		    var width = this.Resources.DisplayMetrics.WidthPixels;
		    var height = this.Resources.DisplayMetrics.HeightPixels;

		    // The larger dimension goes first, so a 720×1280 portrait report becomes Init(1280,
		    // 720).
		    GL.Init(Math.Max(width, height), Math.Min(width, height));
		}
      
		protected override void CreateFrameBuffer()
		{
			// Tries the default graphics mode, then a mode with every value zero and false, and
			// throws if both fail. SurfaceChanged runs only after a successful creation.
			try
			{
				Log.Verbose("GLCube", "Loading with default settings");
			
				base.CreateFrameBuffer();
                this.SurfaceChanged();
				return;
			}
			catch (Exception ex)
			{
				Log.Verbose("GLCube", "{0}", ex);
			}
			
			// if that fails try with low mode
			try
			{
				Log.Verbose("GLCube", "Loading with custom Android settings (low mode)");
				GraphicsMode = new AndroidGraphicsMode(0, 0, 0, 0, 0, false);
				base.CreateFrameBuffer();
                this.SurfaceChanged();
				return;
			}
			catch (Exception ex)
			{
				Log.Verbose("GLCube", "{0}", ex);
			}
			
	        // show error
	        throw new Exception("Can't load egl, aborting");			
		}
		
        public override bool OnTouchEvent(MotionEvent e)
        {
            // Coordinates are truncated to ints. Down sets start, Up or Cancel sets end, and a
            // move sets neither. The pointer index is always 0.
            int px = (int)e.GetX(), py = (int)e.GetY();
            bool start = e.Action == MotionEventActions.Down;
            bool end = e.Action == MotionEventActions.Cancel || e.Action == MotionEventActions.Up;

            if (m_game != null) m_game.OnTouch(px, py, start, end, 0);
            // Always reports the event as handled, even before the game exists.
            return true;
        }

        public override bool OnKeyDown(Keycode keyCode, KeyEvent e)
        {
            // Menu maps to 1, Back to 2, and any other key to 0. When the game does not handle the
            // code, the key goes to the base handler.
            int code = 0;
            if (keyCode == Keycode.Menu) code = 1;
            if (keyCode == Keycode.Back) code = 2;

            if (m_game != null && m_game.OnKey(code, false))
            {
                return true;
            }

            return base.OnKeyDown(keyCode, e);
        }

		protected override void OnRenderFrame (FrameEventArgs e)
		{
			base.OnRenderFrame (e);

            // Frames rendered before the game exists are skipped.
            if (m_game == null)
            {
                return;
            }

			var canvas = GL.Instance;

			canvas.ClearColor ();
			canvas.glClear (GL.GL_COLOR_BUFFER_BIT | GL.GL_DEPTH_BUFFER_BIT);
            if (m_game.OnDraw(this))
            {
                SwapBuffers();
            }
            // ur_settings acts as a one-shot flag: it is removed before OptionsActivity starts, so
            // one request opens one activity.
            if (m_player.Data.ContainsKey("ur_settings"))
            {
                m_player.Data.Remove("ur_settings");
                ShowSettings();
            }
        }
	}
}
