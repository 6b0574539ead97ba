using System;
using System.Collections.Generic;
using System.Linq;
using DORRATRO.Android;
using DORRATRO.BusinessLogic;
using DORRATRO.BusinessLogic.MiniGames;
using RunMobile.UI;
using RunMobile.Utility;
using Xunit;
using static DORRATRO.Tests.Driver;

namespace DORRATRO.Tests
{
    /// <summary>
    /// Jobs 2 and 3: the dice, moves and their rules, and the computer player; the player's items.
    /// </summary>
    public class PlayTests
    {
        private static readonly string[] s_moveSounds = { "push_short", "push_double", "push_medium", "push_long" };

        [Fact]
        public void WhiteOpensByTappingAHomePieceThatWalksTheRoll()
        {
            GameAndroid game = Game(Player(-1, -1, string.Empty));
            Assert.True(AwaitTurn(game));
            Assert.Equal("roll", GameSound.LastSound);
            int roll = Roll(Board(game), true);

            // The first white home slot, below the board.
            Tap(game, Board(game).Position + new Vector2(82 + 29, 680) * Board(game).Scale);
            Assert.False(Board(game).Controlling);
            string moved = WhitePath[roll - 1] + ",2," + (roll - 1);
            Assert.True(Until(() => Save(game).Contains(moved), 3000, game));
            Assert.Equal(s_moveSounds[roll - 1], GameSound.LastSound);

            // A roll of four lands on the rose of white's home row: white moves again.
            Assert.Equal(roll == 4, AwaitTurn(game));
        }

        [Theory]
        [InlineData("capture", "12,0,8", 8, false, "24,0,-1")]
        [InlineData("rose again", "", 7, true, "11,2,7")]
        [InlineData("oasis stacks", "13,0,9", 9, false, "13,0,9|13,2,9")]
        [InlineData("eyes stack one colour", "14,2,10", 10, false, "14,2,10|14,2,10")]
        [InlineData("flip past turn 13", "", 13, false, "15,3,13")]
        public void ALegalMoveLandsByTheRule(string rule, string other, int target, bool whiteAgain, string expected)
        {
            GameAndroid game = TapThePieceThatReaches(target, other.Split('|', StringSplitOptions.RemoveEmptyEntries));
            Assert.True(Until(() => Save(game).Contains(expected) && !Save(game).EndsWith("|5,1"), 3000, game), rule + ": " + Save(game));
            Assert.Equal(whiteAgain, AwaitTurn(game));
        }

        [Theory]
        [InlineData("own piece on a plain cell", "9,2,5", 5)]
        [InlineData("other colour on eyes", "14,0,10", 10)]
        [InlineData("flipped piece on the exit cell", "8,1,22", 4)]
        [InlineData("capture across legs", "12,1,18", 8)]
        public void AnIllegalMoveIsRefused(string rule, string blocker, int target)
        {
            GameAndroid game = TapThePieceThatReaches(target, blocker);
            Wait(300, game);
            Assert.True(Board(game).Controlling, rule);
        }

        [Fact]
        public void TheExactRollBearsTheLastPieceOffAndEndsTheGameALongerRollPasses()
        {
            // White's last piece stands one to four steps from leaving; many games, so that some roll it off.
            var games = Enumerable.Range(0, 24).Select(i => Game(Player(0, -1, Saved(new[] { 22 - i % 4 })))).ToArray();
            Wait(900, games);
            int[] rolls = games.Select(g => Roll(Board(g), true)).ToArray();
            for (int i = 0; i < games.Length; i++)
            {
                int needed = 1 + i % 4;
                Assert.Equal(rolls[i] <= needed, Board(games[i]).Controlling);
                if (rolls[i] <= needed)
                {
                    Tap(games[i], Cell(Board(games[i]), WhitePath[23 - needed]));
                }
            }

            // Black's counter shows once the turn is black's.
            var ended = new HashSet<GameAndroid>();
            Func<GameAndroid, bool> over = g => Panel<GameOver>(g) != null || Board(g).Children[8].Visible;
            Assert.True(Until(() => { ended.UnionWith(games.Where(over)); return ended.Count == games.Length; }, 4000, games));
            var won = games.Where((g, i) => rolls[i] == 1 + i % 4).ToArray();
            Assert.NotEmpty(won);
            Assert.All(won, g => Assert.NotNull(Panel<GameOver>(g)));
            Assert.All(won, g => Assert.Equal(string.Empty, Save(g)));
            for (int i = 0; i < games.Length; i++)
            {
                if (rolls[i] > 1 + i % 4)
                {
                    // The piece stayed and the turn number moved on.
                    Assert.Equal(Saved(new[] { 22 - i % 4 }).Replace("|5,1", "|6,0"), Save(games[i]));
                }
            }

            // The panel shows its three glyphs in turn; its level button and restart start a new game.
            GameAndroid game = won[0];
            GameOver panel = Panel<GameOver>(game);
            Ur board = Board(game);
            Assert.True(Until(() => panel.Children.Skip(2).All(glyph => glyph.Visible), 2500, game));
            Tap(game, Centre(panel.Children[1]));
            Assert.True(Until(() => panel.Children[1].Sprite.Frame == 1, 500, game));
            Tap(game, Centre(panel.Children[0]));
            Assert.True(Until(() => Panel<GameOver>(game) == null && Board(game) != board, 1500, game));
            Assert.Equal(1, game.Player.Data["ur_ai"]);
            Assert.False(game.Player.Data.ContainsKey("ur_win"));
        }

        [Fact]
        public void TwoComputersPlayEachOtherAtEachLevel()
        {
            // White, to move, can reach the rose of the shared lane with any roll; its move is saved as turn 6.
            var games = Enumerable.Range(0, 5).Select(level => Game(Player(level, level, Saved(new[] { 3, 4, 5, 6 })))).ToArray();
            var firstMoves = new Dictionary<GameAndroid, string>();
            Assert.True(Until(() =>
            {
                foreach (GameAndroid g in games.Where(g => !firstMoves.ContainsKey(g) && Save(g).Split('|').Last().StartsWith("6,")))
                {
                    firstMoves[g] = Save(g);
                }

                return firstMoves.Count == games.Length;
            }, 8000, games));

            // Level 1 moves its leading piece; from level 2 on the computer takes the rose.
            Assert.DoesNotContain("10,2,6", firstMoves[games[1]]);
            Assert.All(games.Skip(2), g => Assert.Contains("11,2,7", firstMoves[g]));

            // Then the computer brings black's piece out of its home at each level.
            Assert.True(Until(() => games.All(g => !Save(g).Contains("30,0,-1")), 15000, games));
        }

        [Fact]
        public void ThePlayerAddsAndRemovesItemsWithNoOneListening()
        {
            var player = new PlayerBase();
            player.AddItem("rose", 0, 0);
            player.RemoveItem("rose");
        }
    }
}
