using System;
using System.Diagnostics;
using System.Linq;
using System.Threading;
using DORRATRO.Android;
using DORRATRO.BusinessLogic;
using DORRATRO.BusinessLogic.MiniGames;
using RunMobile.OpenGL;
using RunMobile.UI;
using RunMobile.Utility;
using Xunit;

// The game's clock, sound device and renderer are shared by every game in the process.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace DORRATRO.Tests
{
    /// <summary>
    /// Builds games as GLView.OnLoad does after its art check and drives them as GLView does, in real
    /// frames, on a 2048 x 1152 screen.
    /// </summary>
    internal static class Driver
    {
        public static readonly int[] WhitePath = { 19, 18, 17, 16, 8, 9, 10, 11, 12, 13, 14, 22, 23, 15, 7, 6, 14, 13, 12, 11, 10, 9, 8, 38 };

        /// <summary>
        /// A player as GLView.DoResume leaves it; an AI level of -1 is a human side.
        /// </summary>
        public static PlayerBase Player(int black, int white, string game)
        {
            var player = new PlayerBase();
            player.Data["lang"] = "en";
            player.Data["ur_ai"] = black;
            player.Data["ur_ai_white"] = white;
            player.Data["ur_game"] = game;
            player.Data["ur_sound"] = true;
            player.Data["ur_music"] = true;
            player.Data["ur_wide"] = false;
            return player;
        }

        public static GameAndroid Game(PlayerBase player)
        {
            GL.Init(2048, 1152);
            return new GameAndroid(player, false);
        }

        /// <summary>
        /// A saved game with white to move: white pieces given by their turn on white's path (flipped from
        /// turn 13 on), then other records as "cell,type,turn"; black keeps a piece in its last home slot.
        /// </summary>
        public static string Saved(int[] whiteTurns, params string[] others)
        {
            return string.Join("|", whiteTurns.Select(turn => WhitePath[turn] + "," + (turn >= 13 ? 3 : 2) + "," + turn).Concat(others)) + "|30,0,-1|5,1";
        }

        /// <summary>
        /// Renders frames of the games until done holds, for at most timeout milliseconds.
        /// </summary>
        public static bool Until(Func<bool> done, int timeout, params GameController[] games)
        {
            return Until(done, timeout, () =>
            {
                foreach (GameController game in games)
                {
                    game.OnDraw(null);
                }
            });
        }

        /// <summary>
        /// Renders frames with the given call until done holds, for at most timeout milliseconds.
        /// </summary>
        public static bool Until(Func<bool> done, int timeout, Action frame)
        {
            Stopwatch clock = Stopwatch.StartNew();
            while (clock.ElapsedMilliseconds < timeout)
            {
                frame();
                if (done())
                {
                    return true;
                }

                Thread.Sleep(5);
            }

            return false;
        }

        public static void Wait(int time, params GameController[] games)
        {
            Until(() => false, time, games);
        }

        public static Ur Board(GameController game)
        {
            return game.Windows.List.OfType<Ur>().Last();
        }

        public static T Panel<T>(GameController game) where T : WindowObject
        {
            return game.Windows.List.OfType<T>().FirstOrDefault();
        }

        /// <summary>
        /// The roll shown on a side's counter, 0 while it is hidden.
        /// </summary>
        public static int Roll(Ur board, bool white)
        {
            WindowObject count = board.Children[white ? 7 : 9];
            return count.Visible ? count.Sprite.Frame + 1 : 0;
        }

        /// <summary>
        /// Waits for the next turn of a human side; gives back whether it is white's.
        /// </summary>
        public static bool AwaitTurn(GameController game)
        {
            return AwaitTurn(game, () => game.OnDraw(null), 3000);
        }

        /// <summary>
        /// The same with frames rendered by the given call, waiting at most rollTime for the roll.
        /// </summary>
        public static bool AwaitTurn(GameController game, Action frame, int rollTime)
        {
            Assert.True(Until(() => !Board(game).Controlling, 1000, frame));
            Assert.True(Until(() => Board(game).Controlling, rollTime, frame));
            return Roll(Board(game), true) > 0;
        }

        /// <summary>
        /// Starts a saved game where white pieces wait one to four steps before the target turn, so that
        /// whatever white rolls one of them reaches it, and taps that piece.
        /// </summary>
        public static GameAndroid TapThePieceThatReaches(int target, params string[] others)
        {
            GameAndroid game = Game(Player(-1, -1, Saved(new[] { target - 4, target - 3, target - 2, target - 1 }, others)));
            Assert.True(AwaitTurn(game));
            Tap(game, Cell(Board(game), WhitePath[target - Roll(Board(game), true)]));
            return game;
        }

        public static Vector2 Cell(Ur board, int cell)
        {
            return board.Position + new Vector2(84 + cell % 8 * 137 + 60.5f, 200 + cell / 8 * 132 + 60.5f) * board.Scale;
        }

        public static Vector2 Centre(WindowObject item)
        {
            return item.Sprite.GetPoint(0.5f, 0.5f);
        }

        public static void Tap(GameController game, Vector2 point)
        {
            game.OnTouch(point.X, point.Y, true, false, 0);
            game.OnTouch(point.X, point.Y, false, true, 0);
        }

        /// <summary>
        /// Opens the options panel with the Menu key and waits until it stands still.
        /// </summary>
        public static Options OpenOptions(GameController game)
        {
            game.OnKey(1, false);
            Assert.True(Until(() => Panel<Options>(game) != null, 500, game));
            Wait(BaseMiniGame.AppearDuration + 50, game);
            return Panel<Options>(game);
        }

        public static string Save(GameController game)
        {
            return (string)game.Player.Data["ur_game"];
        }
    }
}
