/*
 * Base for popup windows that grow from a tiny scale, optionally darken the scene behind them, and
 * shrink back out on removal. The constructor fits the full scale between the top and bottom
 * paddings. If no position was set, it places the window centered horizontally at a negative y
 * equal to its scaled height. It then either animates the scale and position or jumps straight to
 * full size. Update advances the blackout level linearly with elapsed GameTime, and Draw paints
 * the blackout before the window. Remove reverses the entry animation and delays the real removal
 * through a controller action.
 */
using DORRATRO.BusinessLogic;
using RunMobile.UI;
using RunMobile.Utility;

namespace DORRATRO.BusinessLogic.MiniGames
{
    public abstract class BaseMiniGame : Window
    {
        /// <summary>
        /// Used for the entry and exit moves and scaling, and for the delay before the final
        /// removal.
        /// </summary>
        public const int AppearDuration = 300;

        #region Private instance member variables

        /// <summary>
        /// Link to your player
        /// </summary>
        private readonly PlayerBase m_player;

        #endregion

        #region Private instance member variables
        /// <summary>
        /// Position before the entry animation; Remove moves the window back here.
        /// </summary>
        private Vector2 m_startPosition;
        
        /// <summary>
        /// Current darkness level; Draw passes it to DrawBlackout.
        /// </summary>
        private float m_blackoutValue;
        /// <summary>
        /// Change per time unit. Blackout(0.5, 150) from 0 gives 0.5/150, so after 60 units the
        /// level is 0.2.
        /// </summary>
        private float m_blackoutVector;
        private int m_blackoutTimeLeft;
        private bool m_useBlackout;
        private bool m_animate;
        /// <summary>
        /// Time of the last Update, used to compute the elapsed step.
        /// </summary>
        private long m_lastUpdate;
        private float m_maxScale;
        #endregion

        #region Public instance properties

        /// <summary>
        /// Player element - use for getting game/etc
        /// </summary>
        public PlayerBase Player
        {
            get { return m_player; }
        }
        #endregion

        /// <summary>
        /// Initializes a new instance of the <see cref="DORRATRO.BusinessLogic.MiniGames.BaseMiniGame"/> class.
        /// </summary>        
        /// <param name="controller">Controller</param>
        /// <param name="sprite">Sprite</param>
        /// <param name="player">Player</param>                
        /// <param name="useBlackOut">Use blackout</param>
        /// <param name="animate">Animate</param>
        protected BaseMiniGame(GameController controller, SpriteBase sprite, PlayerBase player, bool useBlackOut, bool animate)
            : base(controller, sprite, true, false)
        {
            m_player = player;

            // Starts almost invisible so the entry animation grows from near zero.
            Scale = 0.01f;
            m_blackoutValue = 0f;
            m_useBlackout = useBlackOut;
            m_animate = animate;

            // Must follow the m_useBlackout assignment, because Blackout does nothing while that
            // field is false.
            if (useBlackOut)
            {
                Blackout(0.5f, 150);
            }

            m_lastUpdate = GameTime.Now;
            m_maxScale = Controller.ScreenScale;

            // Caps the scale to the free height. With ScreenScale 2, a sprite 400 high and a 720
            // screen with 40 + 40 padding, 800 > 640, so the max scale becomes 1.6.
            if (m_maxScale * this.Sprite.Size.Y > (Controller.ScreenHeight - Controller.TopPadding - Controller.BottomPadding))
            {
                m_maxScale = (Controller.ScreenHeight - Controller.TopPadding - Controller.BottomPadding) / Sprite.Size.Y;
            }

            // (0, 0) is treated as no position given. With a 1280 width, a 500-wide sprite and
            // scale 1.6, x = (1280 − 800)/2 = 240 and y = −640.
            if (Position.X == 0 && Position.Y == 0)
            {
                Position = new Vector2((Controller.ScreenWidth - Sprite.Size.X * m_maxScale) / 2, -Sprite.Size.Y * m_maxScale);
            }
    
            m_startPosition = Position;                        
            
            if (animate)
            {
                sprite.FadeIn(75);
                this.Realign();
                this.ScaleTo(m_maxScale, AppearDuration, null);
            }
            else
            {
                Scale = m_maxScale;
            }
        }
        
        public virtual void Realign()
        {
            // Moves only when the sprite fits at its current Scale, but centers using m_maxScale
            // so the target matches the final size. Continuing the example, y = (720 − 40 − 40 −
            // 640)/2 + 40 = 40.
            if (Sprite.Size.Y * Scale <= Controller.ScreenHeight - Controller.TopPadding - Controller.BottomPadding)
            {
                this.Move(new Vector2((Controller.ScreenWidth - Sprite.Size.X * m_maxScale) / 2,
                                      (Controller.ScreenHeight - Controller.BottomPadding - Controller.TopPadding - Sprite.Size.Y * m_maxScale) / 2 + Controller.TopPadding),
                          AppearDuration, null);
            }
        }

        protected void Blackout(float target, int time)
        {
            if (m_useBlackout)
            {
                // The rate spreads the remaining difference evenly over the given time.
                m_blackoutVector = (target - m_blackoutValue) / time;
                m_blackoutTimeLeft = time;
            }
        }


        /// <summary>
        /// Каждый фрейм
        /// </summary>
        public override bool Update()
        {
            if (!base.Update())
            {
                return false;
            }

            if (m_useBlackout && m_blackoutTimeLeft > 0)
            {
                // The step is clamped to the remaining time so the level lands exactly on the
                // target: with 30 left and 50 elapsed, only 30 is applied.
                int dt = (int)(GameTime.Now - m_lastUpdate);
                if (dt > m_blackoutTimeLeft)
                {
                    dt = m_blackoutTimeLeft;
                }

                m_blackoutTimeLeft -= dt;
                m_blackoutValue += m_blackoutVector * dt;
            }

            // Refreshed even when no blackout is running, so the next blackout does not take one
            // large first step.
            m_lastUpdate = GameTime.Now;

            return true;
        }

        /// <summary> 
        /// Отрисовывает спрайт
        /// </summary>
        /// <param name="canvas">Canvas</param>
        public override void Draw(object canvas)
        {            
            // drawing blackout screen
            if (m_useBlackout)
            {
                ((GameController)Controller).DrawBlackout(m_blackoutValue);
            }

            // Drawn after the blackout so the window appears above the darkened scene.
            base.Draw(canvas);
        }

        /// <summary>
        /// Уничтожает элемент. В случае дочернего справится сам
        /// </summary>
        public override void Remove()
        {            
            // Cleared before either removal path runs.
            Controlling = false;

            // The real base.Remove runs from the controller's action queue once AppearDuration has
            // passed, after the move back, the fades over 225 (300·3/4) and the shrink to 0.01.
            if (m_animate)
            {
                ((GameController)Controller).AddAction(new SimpleAction(base.Remove, AppearDuration));
                this.Move(m_startPosition, AppearDuration, null);
                Sprite.Fade(AppearDuration * 3 / 4);
                foreach (var child in Children)
                {
                    if (child != null && child.Visible)
                    {
                        child.Sprite.Fade(AppearDuration * 3 / 4);
                    }
                }
                this.ScaleTo(0.01f, AppearDuration, null);
            }
            else
            {
                base.Remove();
            }

            // The blackout fades back to 0 over 150 in both paths.
            if (m_useBlackout)
            {
                Blackout(0, 150);
            }
        }
    }
}
