/*
 * End-of-game panel offering a restart and a cycling AI selector. It fades in three win or lose
 * glyphs one after another. Each glyph starts hidden, and a delayed controller action makes it
 * visible and fades it in over 500, at 1000, 1500 and 2000. Closing the panel always sets
 * "ur_restart" and saves the selected AI into Player.Data.
 */
using System.Collections.Generic;
using RunMobile.UI;
using RunMobile.Utility;
using static DORRATRO.BusinessLogic.DummyObject;


namespace DORRATRO.BusinessLogic.MiniGames
{
    public class GameOver : BaseMiniGame
    {
        private ButtonObject m_restartButton;
        private ButtonObject m_aiButton;
        private WindowObject m_glyph_1;
        private WindowObject m_glyph_2;
        private WindowObject m_glyph_3;

        public GameOver(GameController controller, PlayerBase player, Vector2 startPosition, bool win)
            : base(controller, controller.CreateSprite("options_frame", new Vector2(0, 0)), player, true, true)
        {            
            m_restartButton = new ButtonObject(this, controller.CreateSprite("button_restart", new Vector2(176, 724)));
            m_restartButton.Sprite.PivotShift = new Vector2(0.5f, 0.5f);
            m_restartButton.OnPress += HandleRestart;
            AddChild(m_restartButton);

            m_aiButton = new ButtonObject(this, controller.CreateSprite("button_eyes", new Vector2(176, 532)));
            m_aiButton.OnPress += HandleAI;

            // The AI choice defaults to 0 when "ur_ai" is absent. The stored value -1 is shown as
            // frame 5, and Remove maps frame 5 back to -1.
            int aiIndex = 0;
            if (Player.Data.ContainsKey("ur_ai"))
            {
                aiIndex = (int)Player.Data["ur_ai"];
            }

            m_aiButton.Sprite.Frame = aiIndex != -1 ? aiIndex : 5;
            AddChild(m_aiButton);

            m_glyph_1 = new WindowObject(this, controller.CreateSprite(win ? "ur_win_1" : "ur_lose_1", new Vector2(122, 80)));
            m_glyph_1.Visible = false;
            controller.AddAction(new SimpleAction(() =>
                {
                    m_glyph_1.Visible = true;
                    m_glyph_1.Sprite.FadeIn(500);
                }, 1000));
            AddChild(m_glyph_1);

            m_glyph_2 = new WindowObject(this, controller.CreateSprite(win ? "ur_win_2" : "ur_lose_2", new Vector2(122, 200)));
            m_glyph_2.Visible = false;
            controller.AddAction(new SimpleAction(() =>
                {
                    m_glyph_2.Visible = true;
                    m_glyph_2.Sprite.FadeIn(500);
                }, 1500));
            AddChild(m_glyph_2);

            m_glyph_3 = new WindowObject(this, controller.CreateSprite(win ? "ur_win_3" : "ur_lose_3", new Vector2(122, 320)));
            m_glyph_3.Visible = false;
            controller.AddAction(new SimpleAction(() =>
                {

                    m_glyph_3.Visible = true;
                    m_glyph_3.Sprite.FadeIn(500);
                }, 2000));
            AddChild(m_glyph_3);
        }

        /// <summary>
        /// Unlike Options, this always requests a restart, even when the AI choice is unchanged.
        /// </summary>
        public override void Remove()
        {
            int newIndex = m_aiButton.Sprite.Frame;
            if (newIndex == 5)
            {
                newIndex = -1;
            }

            Player.Data["ur_restart"] = true;
            Player.Data["ur_ai"] = newIndex;

            base.Remove();
        }

        void HandleAI(ButtonObject obj)
        {
            // Moves to the next frame and wraps with modulo 5, so frame 4 goes to 0.
            obj.Sprite.Frame = (obj.Sprite.Frame + 1) % 5;
        }

        void HandleRestart(ButtonObject obj)
        {
            Player.Data["ur_restart"] = true;
            Remove();
        }
    }
}
