/*
 * Options overlay with buttons for restart, rules, settings and AI selection. The AI button's
 * frame mirrors Player.Data "ur_ai", with -1 shown as frame 5. Remove writes the selection back
 * and sets "ur_restart" only if the value changed. The other handlers set flags in Player.Data or
 * open RulesShort, then close the overlay.
 */
using System.Collections.Generic;
using RunMobile.UI;
using RunMobile.Utility;
using static DORRATRO.BusinessLogic.DummyObject;


namespace DORRATRO.BusinessLogic.MiniGames
{
    public class Options : BaseMiniGame
    {
        private ButtonObject m_restartButton;
        private ButtonObject m_rulesButton;
        private ButtonObject m_settingsButton;
        private ButtonObject m_aiButton;

        public Options(GameController controller, PlayerBase player, Vector2 startPosition)
            : base(controller, controller.CreateSprite("options_frame", new Vector2(0, 0)), player, true, true)
        {
            m_restartButton = new ButtonObject(this, controller.CreateSprite("button_restart", new Vector2(176, 532)));
            m_restartButton.Sprite.PivotShift = new Vector2(0.5f, 0.5f);
            m_restartButton.OnPress += HandleRestart;
            AddChild(m_restartButton);

            m_rulesButton = new ButtonObject(this, controller.CreateSprite("button_rules", new Vector2(176, 332)));
            m_rulesButton.Sprite.PivotShift = new Vector2(0.5f, 0.5f);
            m_rulesButton.OnPress += HandleRules;
            AddChild(m_rulesButton);

            m_settingsButton = new ButtonObject(this, controller.CreateSprite("button_roze", new Vector2(176, 724)));
            m_settingsButton.Sprite.PivotShift = new Vector2(0.5f, 0.5f);
            m_settingsButton.OnPress += HandleSettings;
            AddChild(m_settingsButton);

            m_aiButton = new ButtonObject(this, controller.CreateSprite("button_eyes", new Vector2(176, 136)));
            m_aiButton.OnPress += HandleAI;
            
            int aiIndex = 0;
            if (Player.Data.ContainsKey("ur_ai"))
            {
                aiIndex = (int)Player.Data["ur_ai"];
            }

            m_aiButton.Sprite.Frame = aiIndex != -1 ? aiIndex : 5;
            AddChild(m_aiButton);
        }

        /// <summary>
        /// Compares the stored AI value with the button's current value. For example, stored 2 and
        /// frame 3 sets "ur_restart", while stored -1 and frame 5 both mean -1, so no restart is
        /// set.
        /// </summary>
        public override void Remove()
        {
            int aiIndex = 0;
            if (Player.Data.ContainsKey("ur_ai"))
            {
                aiIndex = (int)Player.Data["ur_ai"];
            }

            int newIndex = m_aiButton.Sprite.Frame;
            if (newIndex == 5)
            {
                newIndex = -1;
            }

            if (aiIndex != newIndex)
            {
                Player.Data["ur_restart"] = true;
            }
            Player.Data["ur_ai"] = newIndex;


            base.Remove();
        }

        void HandleSettings(ButtonObject obj)
        {
            GameSound.PlaySound("tock");
            
            // Calls base.Remove directly, skipping this class's Remove. The AI selection is
            // therefore not written back and "ur_restart" is not set; only "ur_settings" is
            // raised.
            base.Remove();
            Player.Data["ur_settings"] = true;
        }

        void HandleAI(ButtonObject obj)
        {
            GameSound.PlaySound("tock");

            obj.Sprite.Frame = (obj.Sprite.Frame + 1) % 5;
        }

        void HandleRestart(ButtonObject obj)
        {
            GameSound.PlaySound("tock");

            Player.Data["ur_restart"] = true;
            Remove();
        }

        void HandleRules(ButtonObject obj)
        {
            GameSound.PlaySound("tock");

            // The rules window is added before this overlay is removed.
            Controller.Windows.Add(new RulesShort((GameController)Controller, Player, obj.Sprite.Position));
            
            int aiIndex = 0;
            if (Player.Data.ContainsKey("ur_ai"))
            {
                aiIndex = (int)Player.Data["ur_ai"];
            }
            // Resets the AI button to the stored value so the Remove below finds no change and
            // does not set "ur_restart".
            m_aiButton.Sprite.Frame = aiIndex != -1 ? aiIndex : 5;

            Remove();
        }
    }
}
