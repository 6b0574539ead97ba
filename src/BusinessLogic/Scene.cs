/*
 * Builds the game scene window. LoadScene registers the atlases and sprite templates it needs and
 * creates a full-screen Scene with the background sprite. The first Draw then inserts an Ur window
 * into the controller's window list.
 */
using RunMobile.UI;
using RunMobile.Utility;
using DORRATRO.BusinessLogic.MiniGames;

namespace DORRATRO.BusinessLogic
{
	public class Scene : Window
	{

		private readonly PlayerBase m_player;

		private bool m_inited;

		public Scene(GameController controller, PlayerBase player, SpriteBase sprite, bool drawButtons, bool fullScreen) 
			: base(controller, sprite, drawButtons, fullScreen)
		{
			m_player = player;
		}

		public static Scene LoadScene(GameController controller, string file, PlayerBase player)
		{
			controller.RegisterSpriteAtlas("ur_scene", 0);

			controller.RegisterSpriteAtlas("ur_main", 0);

			string lang = "en";

			// The rules atlas follows the player's "lang" entry, defaulting to English.
			if (player.Data.ContainsKey("lang"))
			{
				lang = player.Data["lang"].ToString();
			}

			controller.RegisterSpriteAtlas("ur_rules_" + lang + "_short", 0);
			
			controller.RegisterSpriteTemplate("ur_dice", 1f, 0, 0, 0);
			// Each template must be registered before its animation is attached. The dice
			// animation has 6 frames at speed 15; the others use speed 0 and a centred pivot.
			controller.RegisterSpriteAnimation("ur_dice", 0, "ur_main", "ur_dice", 6, 15f, 0f, 0f);

			controller.RegisterSpriteTemplate("ur_piece", 1f, 0, 0, 0);
			controller.RegisterSpriteAnimation("ur_piece", 0, "ur_main", "ur_piece", 4, 0f, 0.5f, 0.5f);

			controller.RegisterSpriteTemplate("ur_count", 1f, 0, 0, 0);
			controller.RegisterSpriteAnimation("ur_count", 0, "ur_main", "ur_count", 5, 0f, 0.5f, 0.5f);

			controller.RegisterSpriteTemplate("button_eyes", 1f, 0, 0, 0);
			controller.RegisterSpriteAnimation("button_eyes", 0, "ur_main", "ur_eyes", 6, 0f, 0.5f, 0.5f);

			return new Scene(controller, player, controller.CreateSprite("background", new Vector2(0, 0)), false, true);
		}

		#region implemented abstract members of BaseObject
		public override void Draw (object canvas)
		{
			if(!m_inited)
			{
				// Done once, on the first draw, at index 1 of the window list.
				Controller.Windows.Insert(1, new Ur((GameController)Controller, m_player, new Vector2(0f, 0f)));
				
				m_inited = true;
			}

			base.Draw (canvas);
		}

		public override bool Update ()
		{
			if(!base.Update())
			{
				return false;
			}

			return true;
		}
		#endregion
	}
}
