/*
 * Exercises the in-game panels and drawing on games the Driver builds directly, without the
 * Android layer. Taps and keys go straight to OnTouch and OnKey, and frames come from Driver.Until
 * and Wait. Key code 1 is Menu and 2 is Back. Options are opened with Driver.OpenOptions, which
 * returns only once the panel stands still, so button centres are read from settled sprites.
 */
using System.Linq;
using DORRATRO.Android;
using DORRATRO.BusinessLogic;
using DORRATRO.BusinessLogic.MiniGames;
using RunMobile.OpenGL;
using RunMobile.UI;
using RunMobile.Utility;
using Xunit;
using static DORRATRO.Tests.Driver;

namespace DORRATRO.Tests
{
    /// <summary>
    /// Jobs 6, 7, 8 and 11: the in-game menu, the options and rules panels, and drawing.
    /// </summary>
    public class PanelTests
    {
        // The corner button: the menu panel is scaled 1.5 on this screen and sits at the bottom left.
        private static readonly Vector2 s_corner = new Vector2(57 * 1.5f, 1152 - 57 * 1.5f);

        [Fact]
        public void TheCornerButtonAndMenuKeyToggleTheOptionsAndATapOutsideOrBackClosesThem()
        {
            GameAndroid game = Game(Player(-1, -1, string.Empty));
            // The first frames let the game build its board and windows before the first tap.
            Wait(300, game);

            Tap(game, s_corner);
            Assert.True(Until(() => Panel<Options>(game) != null, 500, game));
            Assert.Equal("tock", GameSound.LastSound);
            // The wait lets the panel finish appearing before the second tap on the corner closes
            // it.
            Wait(BaseMiniGame.AppearDuration, game);
            Tap(game, s_corner);
            Assert.True(Until(() => Panel<Options>(game) == null, 800, game));

            OpenOptions(game);
            Assert.True(game.OnKey(1, false));
            Assert.True(Until(() => Panel<Options>(game) == null, 800, game));

            OpenOptions(game);
            // Point (100, 100) lies outside the panel, and a pop-up closes on a tap outside it.
            Tap(game, new Vector2(100, 100));
            Assert.True(Until(() => Panel<Options>(game) == null, 800, game));

            OpenOptions(game);
            Assert.True(game.OnKey(2, false));
            Assert.True(Until(() => Panel<Options>(game) == null, 800, game));
            // Once nothing is open, Back goes unhandled.
            Assert.False(game.OnKey(2, false));
        }

        [Fact]
        public void TheOptionsPanelSetsTheComputerLevelRestartsAndAsksForTheSettings()
        {
            GameAndroid game = Game(Player(-1, -1, Saved(new[] { 3 })));
            Wait(50, game);
            Ur board = Board(game);

            // Buttons: restart, rules, settings, computer level; a human black side shows the last frame.
            ButtonObject[] buttons = OpenOptions(game).Children.OfType<ButtonObject>().ToArray();
            // Buttons are taken in the order they were added. With black human, the level button
            // starts on frame 5, and one tap moves it to frame 1.
            Assert.Equal(5, buttons[3].Sprite.Frame);
            Tap(game, Centre(buttons[3]));
            Assert.True(Until(() => buttons[3].Sprite.Frame == 1, 500, game));
            Tap(game, Centre(buttons[0]));
            // Restart builds a new board, closes the panel and empties the save; the level stored
            // is then 1.
            Assert.True(Until(() => Board(game) != board && Panel<Options>(game) == null && Save(game).Length == 0, 1500, game));
            Assert.Equal(1, game.Player.Data["ur_ai"]);

            buttons = OpenOptions(game).Children.OfType<ButtonObject>().ToArray();
            Tap(game, Centre(buttons[3]));
            Tap(game, Centre(buttons[2]));
            // The settings request shows as an "ur_settings" key in the player data, and the panel
            // closes.
            Assert.True(Until(() => game.Player.Data.ContainsKey("ur_settings") && Panel<Options>(game) == null, 1500, game));
            Assert.Equal(1, game.Player.Data["ur_ai"]);
        }

        [Fact]
        public void TheRulesOpenFromTheOptionsAndCloseOnARelease()
        {
            GameAndroid game = Game(Player(-1, -1, string.Empty));
            Wait(50, game);

            Tap(game, Centre(OpenOptions(game).Children.OfType<ButtonObject>().ElementAt(1)));
            Assert.True(Until(() => Panel<RulesShort>(game) != null && Panel<Options>(game) == null, 1000, game));
            // A press alone, even held past the appear time, leaves the rules open; only the
            // release closes them.
            game.OnTouch(1000, 500, true, false, 0);
            Wait(BaseMiniGame.AppearDuration + 50, game);
            Assert.NotNull(Panel<RulesShort>(game));
            game.OnTouch(1000, 500, false, true, 0);
            Assert.True(Until(() => Panel<RulesShort>(game) == null, 800, game));

            // Back closes them too.
            Tap(game, Centre(OpenOptions(game).Children.OfType<ButtonObject>().ElementAt(1)));
            Assert.True(Until(() => Panel<RulesShort>(game) != null, 1000, game));
            Assert.True(game.OnKey(2, false));
            Assert.True(Until(() => Panel<RulesShort>(game) == null, 800, game));
        }

        [Fact]
        public void SpritesComeFromTheAtlasesAndTheSplashAndBlackoutTintTheScreen()
        {
            GameAndroid game = Game(Player(-1, -1, string.Empty));
            SpriteBase piece = game.CreateSprite("ur_piece", new Vector2(100, 100));
            // A 58 x 58 sprite created at (100, 100) has its top-left at (71, 71), 29 less on each
            // axis, so creation places the sprite's centre.
            Assert.Equal(new Vector2(58, 58), piece.Size);
            Assert.Equal(new Vector2(71, 71), piece.GetPoint(0, 0));
            Assert.Equal(new Vector2(1332, 800), game.CreateSprite("ur_back_new", new Vector2(0, 0)).Size);
            // An unknown sprite name gives null, not an empty sprite.
            Assert.Null(game.CreateSprite("ur_missing", new Vector2(0, 0)));

            // A half-transparent red splash rises and falls over 300 ms, then the tint is off.
            game.Splash(0x80FF0000, 300);
            Assert.True(Until(() => GL.Instance.TintEnabled && GL.Instance.Tint[0] > 32 && GL.Instance.Tint[1] == 0, 300, game));
            Assert.True(Until(() => !GL.Instance.TintEnabled, 500, game));
            // Once off, the tint is back to opaque white.
            Assert.Equal(new[] { 255, 255, 255, 255 }, GL.Instance.Tint);

            // The screen darkens by half behind a panel, and clears as it closes.
            OpenOptions(game);
            // With the panel settled, the dimming colour's alpha is 0.5.
            Assert.Equal(0.5f, GL.Instance.Color[3], 3);
            game.OnKey(2, false);
            Assert.True(Until(() => Panel<Options>(game) == null, 800, game));
            Assert.Equal(0f, GL.Instance.Color[3], 3);
        }
    }
}
