/*
 * Full-size rules screen built from sprites laid out in two columns of icons and short texts. It
 * is centered in the usable screen area, and any release while it is controlling closes it.
 * Closing fades the sprites and visible children and dims the blackout, then calls the base Remove
 * after AppearDuration.
 */
using System.Collections.Generic;
using RunMobile.UI;
using RunMobile.Utility;
using static DORRATRO.BusinessLogic.DummyObject;


namespace DORRATRO.BusinessLogic.MiniGames
{
    public class RulesShort : BaseMiniGame
    {        
        public RulesShort(GameController controller, PlayerBase player, Vector2 startPosition)
            : base(controller, new DummySprite(
            new Vector2(0, 0),
            new Vector2(2048, 1152)), player, true, false)
        {            
            // Centers horizontally and centers vertically between the top and bottom padding. For
            // example, with ScreenWidth 2048 and Scale 1, x is 0, and with ScreenHeight 1352, both
            // paddings 100 and Scale 1, y is (1352 - 200 - 1152) / 2 + 100 = 100.
            Move(new Vector2((Controller.ScreenWidth - Sprite.Size.X * Scale) / 2, 
                (Controller.ScreenHeight - Controller.BottomPadding - Controller.TopPadding - Sprite.Size.Y * Scale) / 2 + Controller.TopPadding), AppearDuration, null);

            // The board is drawn at scale 1.5 and rotated -90 around its center, because its pivot
            // is shifted to 0.5, 0.5.
            WindowObject board = new WindowObject(this, controller.CreateSprite("rules_board", new Vector2(690, -110)), 1.5f);
            board.Sprite.PivotShift = new Vector2(0.5f, 0.5f);
            board.Rotation = -90;
            AddChild(board);

            AddChild(new WindowObject(this, controller.CreateSprite("short_intro", new Vector2(25, 390))));
            
            AddChild(new WindowObject(this, controller.CreateSprite("rules_rose", new Vector2(120, 560))));
            AddChild(new WindowObject(this, controller.CreateSprite("rules_five", new Vector2(120, 740))));
            AddChild(new WindowObject(this, controller.CreateSprite("rules_transform", new Vector2(120, 920))));
            
            AddChild(new WindowObject(this, controller.CreateSprite("short_rose", new Vector2(250, 570))));
            AddChild(new WindowObject(this, controller.CreateSprite("short_five", new Vector2(250, 776))));
            AddChild(new WindowObject(this, controller.CreateSprite("short_transform", new Vector2(250, 930))));
            
            AddChild(new WindowObject(this, controller.CreateSprite("rules_eyes", new Vector2(1020, 560))));
            AddChild(new WindowObject(this, controller.CreateSprite("rules_oasis", new Vector2(1020, 740))));
            AddChild(new WindowObject(this, controller.CreateSprite("rules_exit", new Vector2(1020, 920))));
            
            AddChild(new WindowObject(this, controller.CreateSprite("short_eyes", new Vector2(1150, 570))));
            AddChild(new WindowObject(this, controller.CreateSprite("short_oasis", new Vector2(1150, 756))));
            AddChild(new WindowObject(this, controller.CreateSprite("short_exit", new Vector2(1150, 930))));
        }

        public override bool Touch(float x, float y, bool press, bool unpress, int pointer)
        {
            // A release anywhere closes the screen, with no hit test. Remove clears Controlling,
            // so later releases do not trigger it again.
            if (Controlling)
            {
                if (unpress)
                {
                    Remove();
                }
            }

            return base.Touch(x, y, press, unpress, pointer);
        }

        /// <summary>
        /// The real removal is delayed by AppearDuration, while the fades take three quarters of
        /// it. For example, with AppearDuration 400 the fades take 300 and the removal happens at
        /// 400.
        /// </summary>
        public override void Remove()
        {
            Controlling = false;
            ((GameController)Controller).AddAction(new SimpleAction(base.Remove, AppearDuration));

            Sprite.Fade(AppearDuration * 3 / 4);
            foreach (WindowObject child in Children)
            {
                if (child != null && child.Visible)
                {
                    child.Sprite.Fade(AppearDuration * 3 / 4);
                }
            }
            Blackout(0, 150);
        }

    }
}
