/*
 * Draws a square menu button in the bottom-left corner that toggles the options overlay. Pressing
 * it closes an open Options, RulesShort or GameOver window, or opens a new Options window if none
 * is open.
 */
using System.Collections.Generic;
using RunMobile.UI;
using RunMobile.Utility;
using static DORRATRO.BusinessLogic.DummyObject;
using DORRATRO.BusinessLogic.MiniGames;


namespace DORRATRO.BusinessLogic
{
    public class MenuPanel : Window
    {
        private const float PanelSize = 114;

        private ButtonObject m_button;
        private PlayerBase m_player;

        public MenuPanel(GameController controller, PlayerBase player)
            : base(controller, new DummySprite(
            new Vector2(0, 0),
            new Vector2(PanelSize, PanelSize)), false, true)
        {
            // With ScreenScale 1, Scale is 1.5, so the 114-unit panel covers 171 pixels and sits
            // at ScreenHeight - 171, flush with the bottom edge.
            Scale = Controller.ScreenScale * 1.5f;
            
            m_player = player;

            Position = new Vector2(0, Controller.ScreenHeight - PanelSize * Scale);
            
            m_button = new ButtonObject(this, controller.CreateSprite("ur_button", new Vector2(57, 57)));
            m_button.Sprite.PivotShift = new Vector2(0.5f, 0.5f);
            m_button.OnPress += MenuPressed;
            AddChild(m_button);
        }

        public void MenuPressed(ButtonObject sender)
        {
            GameSound.PlaySound("tock");
            
            Window window = null;
            // Only the first matching window in the list is removed.
            foreach (Window w in Controller.Windows.List)
            {
                if (w is Options || w is RulesShort || w is GameOver)
                {
                    window = w;
                    break;
                }
            }

            // The new Options window is added through a controller action with delay 0 instead of
            // being added directly here.
            if (window == null)
            {
                ((GameController)Controller).AddAction(new SimpleAction(() =>
                    {
                        Controller.Windows.Add(new Options((GameController)Controller, m_player, m_button.Sprite.Position));
                    }, 0));
            }
            else
            {
                window.Remove();
            }
        }
    }
}
