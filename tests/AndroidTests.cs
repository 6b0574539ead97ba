/*
 * Drives the Android layer as a device would. Each test writes the shared preferences, starts
 * MainActivity on a device context with a chosen display size and density, and loads its game
 * view. It then renders frames and sends touches and keys through that view until the expected
 * state shows. The preferences are the channel between the tests and the game: their keys set the
 * AI sides, the saved board, sound, music and width. The activity takes them up when a test
 * launches it or calls OnResume. The game is read out of the view by reflection, and the Driver
 * helpers read its board, panels and rolls.
 */
using System;
using System.Linq;
using System.Reflection;
using Android.App;
using Android.Content;
using Android.Preferences;
using Android.Views;
using DORRATRO.Android;
using DORRATRO.BusinessLogic;
using DORRATRO.BusinessLogic.MiniGames;
using OpenTK.Platform.Android;
using RunMobile.OpenGL;
using RunMobile.UI;
using RunMobile.Utility;
using Xunit;
using static DORRATRO.Tests.Driver;

namespace DORRATRO.Tests
{
    /// <summary>
    /// Jobs 1, 5, 6, 9, 10 and 11 through the Android layer, with the test as the host: it launches
    /// MainActivity, brings up its view and renders its frames.
    /// </summary>
    public class AndroidTests
    {
        /// <summary>
        /// One device context serves every test, so its preferences and display metrics carry over
        /// from one test to the next; tests set them with Prefer and Launch before relying on them.
        /// </summary>
        private static readonly Context s_device = new Context();

        private static ISharedPreferences Preferences
        {
            // The file name is the package name plus "_preferences", the name Android gives the
            // default shared preferences. The settings screen's ListPreferences read that file, so
            // they see the values written here.
            get { return s_device.GetSharedPreferences(s_device.PackageName + "_preferences", FileCreationMode.Private); }
        }

        private static void Prefer(string black, string white, string game)
        {
            // Every key is written on each call, so a launch does not depend on what an earlier
            // test left. Commit writes at once, before the activity reads the values.
            Preferences.Edit().PutString("ur_ai", black).PutString("ur_ai_white", white).PutString("ur_game", game)
                .PutBoolean("ur_sound", true).PutBoolean("ur_music", true).PutBoolean("ur_wide", false).Commit();
        }

        private static AndroidGameView Launch(int width, int height, float dpi)
        {
            // The metrics are set before StartActivity so the new activity sees this size. The two
            // dpi values are kept equal.
            s_device.Resources.DisplayMetrics.WidthPixels = width;
            s_device.Resources.DisplayMetrics.HeightPixels = height;
            s_device.Resources.DisplayMetrics.Xdpi = dpi;
            s_device.Resources.DisplayMetrics.Ydpi = dpi;
            s_device.StartActivity(new Intent(s_device, typeof(MainActivity)));
            // The test then does what the GL surface would. It creates the frame buffer and fires
            // OnLoad, which builds the game. Before OnLoad the view has no game, as the touch test
            // below shows.
            var view = (AndroidGameView)MainActivity.Instance.ContentView;
            view.CreateFrameBuffer();
            view.OnLoad(EventArgs.Empty);
            return view;
        }

        private static GameAndroid GameOf(AndroidGameView view)
        {
            // The view keeps its game in the private field m_game. If that field is renamed,
            // GetField returns null and this line throws.
            return (GameAndroid)view.GetType().GetField("m_game", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(view);
        }

        private static bool Frames(AndroidGameView view, Func<bool> done, int timeout)
        {
            // Frames go through the view's own RenderFrame, so the view's frame handling runs and
            // not just the game's draw.
            return Until(done, timeout, view.RenderFrame);
        }

        /// <summary>
        /// Renders frames until a human side may move.
        /// </summary>
        private static bool AwaitTurn(AndroidGameView view)
        {
            // The Android runs allow 2000 ms for the roll, where Driver's own overload allows
            // 3000.
            return Driver.AwaitTurn(GameOf(view), view.RenderFrame, 2000);
        }

        private static void Touch(AndroidGameView view, Vector2 point)
        {
            // A Down then an Up at the same point make one tap, which the view passes on to the
            // game as a press and a release.
            view.OnTouchEvent(new MotionEvent(MotionEventActions.Down, point.X, point.Y));
            view.OnTouchEvent(new MotionEvent(MotionEventActions.Up, point.X, point.Y));
        }

        [Fact]
        public void TheLauncherStartsTheGameBehindTheArtCheck()
        {
            // Black is computer level 0, white is human, and there is no saved game.
            Prefer("0", "-1", string.Empty);
            AndroidGameView view = Launch(1080, 1920, 440);
            Activity main = MainActivity.Instance;

            // The art is a blank placeholder, so the activity asks to finish; the game is built all the same.
            Assert.True(main.IsFinishing);
            // A 1080 x 1920 portrait display gives the renderer a 1920 x 1080 surface, so the game
            // draws in landscape.
            Assert.Equal(new[] { 1920, 1080 }, new[] { GL.Instance.Width, GL.Instance.Height });
            Assert.False(GameOf(view).IsSmallScreen);
            AwaitTurn(view);
            // Pausing and then stopping the activity stops the music.
            main.OnPause();
            main.OnStop();
            Assert.False(GameSound.IsMusicPlaying);
        }

        [Fact]
        public void PauseSavesTheGameAndTheNextStartOrResumeBringsTheBoardBack()
        {
            const string saved = "2,0,1|6,3,15|12,2,8|16,2,3|25,0,-1|30,0,-1|5,1";
            // Both sides are human, so nothing moves the board on its own before the pause.
            Prefer("-1", "-1", saved);
            AndroidGameView view = Launch(1080, 1920, 440);
            AwaitTurn(view);
            Ur board = Board(GameOf(view));

            // The board writes the save again from its pieces before the roll.
            MainActivity.Instance.OnPause();
            Assert.Equal(saved, Preferences.GetString("ur_game", null));
            // No setting changed, so the resume keeps the very same board object.
            MainActivity.Instance.OnResume();
            Frames(view, () => false, 100);
            Assert.Same(board, Board(GameOf(view)));

            // Left during the extra turn that a rose gives white, the game gives that turn back at the next start.
            Prefer("-1", "-1", Saved(new[] { 3, 4, 5, 6 }));
            view = Launch(1080, 1920, 440);
            Assert.True(AwaitTurn(view));
            board = Board(GameOf(view));
            Touch(view, Cell(board, WhitePath[7 - Roll(board, true)]));
            // Returning true means white moves again, the extra turn.
            Assert.True(AwaitTurn(view));
            MainActivity.Instance.OnPause();
            MainActivity.Instance.OnStop();
            view = Launch(1080, 1920, 440);
            // Stopped and relaunched on that turn, white still holds it.
            Assert.True(AwaitTurn(view));

            // A save that does not parse starts a fresh game, which saves nothing before its first turn.
            Prefer("-1", "-1", "garbage");
            view = Launch(1080, 1920, 440);
            AwaitTurn(view);
            MainActivity.Instance.OnPause();
            // The unparsable save was replaced by an empty one.
            Assert.Equal(string.Empty, Preferences.GetString("ur_game", null));
        }

        [Fact]
        public void TheSettingsScreenNamesEachSideAndItsChangesRestartOrRebuildTheGame()
        {
            Prefer("0", "-1", string.Empty);
            AndroidGameView view = Launch(1080, 1920, 440);
            Activity main = MainActivity.Instance;
            GameAndroid game = GameOf(view);
            AwaitTurn(view);
            Ur board = Board(game);

            // The options panel's settings button opens the settings screen; the game pauses.
            Assert.True(view.OnKeyDown(Keycode.Menu, new KeyEvent()));
            Assert.True(Frames(view, () => Panel<Options>(game) != null, 500));
            // The test waits out the appear animation so that the buttons stand where Centre reads
            // them.
            Frames(view, () => false, BaseMiniGame.AppearDuration + 50);
            Touch(view, Centre(Panel<Options>(game).Children.OfType<ButtonObject>().ElementAt(2)));
            Assert.True(Frames(view, () => Context.Started is OptionsActivity, 1000));
            var settings = (OptionsActivity)Context.Started;

            string[] names = settings.Resources.GetStringArray(Resource.Array.ai_names);
            var black = (ListPreference)settings.PreferenceScreen.FindPreference("ur_ai");
            var white = (ListPreference)settings.PreferenceScreen.FindPreference("ur_ai_white");
            // A summary is the name at the level plus one. Black "0" shows names[1] and human
            // white "-1" shows names[0].
            Assert.Equal(new[] { names[1], names[0] }, new[] { black.Summary, white.Summary });
            Preferences.Edit().PutString("ur_ai_white", "3").Commit();
            // The summary follows a committed change without the screen being reopened: level "3"
            // shows names[4].
            Assert.Equal(names[4], white.Summary);

            // Menu closes the screen; back in the game the changed side restarts it.
            Assert.False(settings.OnKeyUp(Keycode.Menu, new KeyEvent()));
            Assert.True(settings.IsFinishing);
            // Settings pause first and the game resumes after, the order in which returning from
            // the screen arrives.
            settings.OnPause();
            main.OnResume();
            Assert.True(Frames(view, () => Board(game) != board, 500));
            // The player data holds the level as the number 3, not the string "3".
            Assert.Equal(3, game.Player.Data["ur_ai_white"]);

            // Left before the restarted board's first turn, the game saves no board.
            main.OnPause();
            // Pausing here stores an empty save, because the restarted board has not reached a
            // turn.
            Assert.Equal(string.Empty, Preferences.GetString("ur_game", null));
            main.OnResume();

            // A changed width rebuilds the board wider.
            board = Board(game);
            main.OnPause();
            // The change is made between pause and resume, where the settings screen would make
            // it.
            Preferences.Edit().PutBoolean("ur_wide", true).Commit();
            main.OnResume();
            Assert.True(Frames(view, () => Board(game) != board, 500));
            // The wider setting gives the rebuilt board a larger scale.
            Assert.True(Board(game).Scale > board.Scale);
        }

        [Fact]
        public void TouchesAndKeysReachTheGameThroughTheView()
        {
            // A touch or a key before the view has loaded finds no game yet.
            s_device.StartActivity(new Intent(s_device, typeof(MainActivity)));
            // The activity is started without Launch, so OnLoad never ran. The touch must not
            // throw, and Back goes unhandled.
            Touch((AndroidGameView)MainActivity.Instance.ContentView, new Vector2(10, 10));
            Assert.False(MainActivity.Instance.ContentView.OnKeyDown(Keycode.Back, new KeyEvent()));

            Prefer("-1", "-1", string.Empty);
            AndroidGameView view = Launch(1080, 1920, 440);
            GameAndroid game = GameOf(view);
            AwaitTurn(view);

            // The menu panel is scaled 1.5 times the screen scale. Its corner button's centre lies
            // 57 scaled units in from the bottom-left corner.
            float menuScale = game.ScreenScale * 1.5f;
            Touch(view, new Vector2(57 * menuScale, game.ScreenHeight - 57 * menuScale));
            Assert.True(Frames(view, () => Panel<Options>(game) != null, 500));
            Assert.True(view.OnKeyDown(Keycode.Back, new KeyEvent()));
            Assert.True(Frames(view, () => Panel<Options>(game) == null, 800));
            // With no panel open, Back is left unhandled.
            Assert.False(view.OnKeyDown(Keycode.Back, new KeyEvent()));
        }

        [Fact]
        public void MusicRotatesTracksAndTheSwitchesSilenceMusicAndSound()
        {
            Prefer("-1", "-1", string.Empty);
            AndroidGameView view = Launch(1080, 1920, 440);
            Activity main = MainActivity.Instance;
            AwaitTurn(view);

            for (int i = 0; i < 5; i++)
            {
                string track = GameSound.Music;
                Assert.True(GameSound.IsMusicPlaying);
                Assert.Matches("^music_ur[123]$", track);
                // Each completed track is followed by a different one of the three.
                GameSound.MusicCompleted();
                Assert.NotEqual(track, GameSound.Music);
            }

            main.OnPause();
            Preferences.Edit().PutBoolean("ur_music", false).PutBoolean("ur_sound", false).Commit();
            main.OnResume();
            // Music off stops the playing track on resume.
            Assert.False(GameSound.IsMusicPlaying);
            string last = GameSound.LastSound;
            view.OnKeyDown(Keycode.Menu, new KeyEvent());
            Assert.True(Frames(view, () => Panel<Options>(GameOf(view)) != null, 500));
            // With sound off, opening the options plays nothing, so LastSound keeps its old value.
            Assert.Equal(last, GameSound.LastSound);

            main.OnPause();
            Preferences.Edit().PutBoolean("ur_music", true).PutBoolean("ur_sound", true).Commit();
            main.OnResume();
            Assert.True(GameSound.IsMusicPlaying && GameSound.SoundEnabled);
        }

        [Fact]
        public void ASmallDisplayIsDetectedAndALostContextUnbindsTheTextures()
        {
            Prefer("-1", "-1", string.Empty);
            // A 240 x 400 display at 160 dpi counts as a small screen.
            AndroidGameView view = Launch(240, 400, 160);
            Assert.True(GameOf(view).IsSmallScreen);
            Assert.True(Frames(view, () => TextureManager.BoundCount > 0, 200));

            view.OnContextLost(EventArgs.Empty);
            // A lost context unbinds every texture, and the next frames bind them again.
            Assert.Equal(0, TextureManager.BoundCount);
            Assert.True(Frames(view, () => TextureManager.BoundCount > 0, 200));
        }
    }
}
