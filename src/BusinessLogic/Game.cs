/*
 * Provides an abstract controller that owns the window stack, a top menu panel and a queue of
 * delayed actions, plus an invisible touch-area window. GameController loads main.xml as its first
 * window. Each OnDraw runs Update, which fires expired actions and updates the windows and panel,
 * then draws the windows with the panel on top. Touches go to the panel first, then to windows
 * from the topmost down, stopping at a window that handles the touch, contains the point, or is
 * modal. DummyObject pairs a WindowObject with DummySprite, a sprite that tracks geometry but
 * draws nothing, and forwards touches to its OnTouch event while enabled.
 */
using System;
using System.Collections.Generic;
using DORRATRO.BusinessLogic.MiniGames;
using RunMobile.UI;
using RunMobile.Utility;

namespace DORRATRO.BusinessLogic
{
    /// <summary>
    /// A window with no visual output; its sprite supplies the bounds used for hit testing, and
    /// Draw does nothing.
    /// </summary>
    public class DummyObject : WindowObject 
    {
        /// <summary>
        /// Geometry-only sprite. Animation, fade, tint and draw calls do nothing, and those that
        /// return a duration return 0, so callers waiting on them continue at once.
        /// </summary>
        public class DummySprite : SpriteBase
        {
            #region Static Fields

            /// <summary>
            /// Thresholds for IsChanged. Position and pivot changes must exceed their epsilon,
            /// while scale and rotation changes must reach theirs. Smaller changes are still stored
            /// but do not set the flag: scale 1.0 → 1.005 updates m_scale without marking the
            /// sprite changed.
            /// </summary>
            private static float PositionEpsilon = 1f;
            private static float AngleEpsilon = 0.005f;
            private static float ScaleEpsilon= 0.01f;

            #endregion

            #region Public instance properties

            public override Vector2 Size
            {
                get { return m_size;  }
            }

            /// <summary>
            /// Scaled size: 100×40 at scale 0.5 gives 50×20.
            /// </summary>
            public override Vector2 ActualSize
            {
                get { return m_size * m_scale; }
            }

            /// <summary>
            /// Starts true from the constructor, and nothing in this class clears it.
            /// </summary>
            public override bool IsChanged
            {
                get { return m_changed; }
            }

            public override int Frame
            {
                get
                {
                    return 0;
                }

                set
                {
                }
            }

            public override float Scale
            {
                get
                {
                    return m_scale;
                }

                set
                {
                    // Once the sprite is flagged, the comparison is skipped and the value is
                    // simply stored.
                    if (!m_changed && Math.Abs(m_scale - value) >= ScaleEpsilon)
                    {
                        m_changed = true;
                    }

                    m_scale = value;
                }
            }

            public override Vector2 Position
            {
                get
                {
                    return m_position;
                }

                set
                {
                    if (!m_changed && value.DistanceAvr(m_position) > PositionEpsilon)
                    {
                        m_changed = true;
                    }

                    m_position.X = value.X;
                    m_position.Y = value.Y;
                }
            }

            public override Vector2 PivotShift
            {
                get
                {
                    return m_pivotShift;
                }

                set
                {
                    // Takes fractions of Size but stores pixels: (0.5, 0.5) on a 100×40 sprite
                    // stores (50, 20), and the getter returns pixels. The change test compares
                    // that pixel distance against ScaleEpsilon.
                    value *= this.Size;

                    if (!m_changed && value.DistanceAvr(m_pivotShift) > ScaleEpsilon)
                    {
                        m_changed = true;
                    }

                    m_pivotShift.X = value.X;
                    m_pivotShift.Y = value.Y;
                }
            }

            public override float Rotation
            {
                get
                {
                    return m_rotation;
                }

                set
                {
                    if (!m_changed && Math.Abs(m_rotation - value) >= AngleEpsilon)
                    {
                        m_changed = true;
                    }

                    m_rotation = value;
                }
            }

            public override float Percent
            {
                get
                {
                    return 0;
                }

                set
                {
                }
            }

            public override Vector2 CollisionPoint
            {
                // The scene point at fraction (0, 0) of the sprite, computed through GetPoint.
                get { return this.GetPoint(0, 0); }
            }

		    public override object Tag 
            {
                get
                {
                    return m_tag;
                }

                set
                {
                    m_tag = value;
                }
            }
            #endregion
            #region Private instance member variables

            /// <summary>
            /// Текущая позиция по Х
            /// </summary>
            private Vector2 m_position;

            /// <summary>
            /// Размер ресурса
            /// </summary>
            private Vector2 m_size;

            /// <summary>
            /// Сдвиг центра объекта относительно точки на которую он натягивается
            /// </summary>
            private Vector2 m_pivotShift;

            /// <summary>
            /// Dirty flag read through IsChanged; the property setters set it, and nothing here
            /// resets it.
            /// </summary>
            private bool m_changed;

            private float m_rotation;

            private float m_scale;

            private object m_tag;

            #endregion
            public DummySprite(Vector2 position, Vector2 size)
            {
                m_position = position;
                m_size = size;
                m_scale = 1.0f;
                m_rotation = 0;
                m_pivotShift = new Vector2(0.0f, 0.0f);
                m_changed = true;
            }

            public override bool HitTest(float px, float py)
            {
                // The box origin is the position minus the scaled pivot shift, and its size is
                // ActualSize. Position (200, 100), pivot (50, 20), scale 2 and size (100, 40) give
                // a box at (100, 60) measuring 200×80.
                float x = m_position.X - m_pivotShift.X * m_scale;
                float y = m_position.Y - m_pivotShift.Y * m_scale;

                var rect = new RectangleF(x, y, ActualSize.X, ActualSize.Y);
                return rect.Contains(px, py);
            }

            /// <summary>
            /// Возвращает координаты проекции точки на спрайте в координаты глобальной гифровой сцены.
            /// </summary>
            /// <param name="percentX">Точка спрайта по Х (значение в процентах от 0 до 1)</param>
            /// <param name="percentY">Точка спрайта по У (значение в процентах от 0 до 1)</param>
            public override Vector2 GetPoint(float percentX, float percentY)
            {
                // Using the HitTest example, fractions (1, 1) give x = 200 − (50 − 100)·2 = 300
                // and y = 100 − (20 − 40)·2 = 140, the far corner of that box.
                float x = m_position.X - (m_pivotShift.X -  m_size.X * percentX) * m_scale;
                float y = m_position.Y - (m_pivotShift.Y -  m_size.Y * percentY) * m_scale;

                return new Vector2(x, y);
            }

            /// <summary>
            /// Задает состояние спрайта, в котором он находится в режиме простоя
            /// </summary>
            public override void SetIdleAnimation(int id)
            {               
            }

            /// <summary>
            /// Запускает анимацию
            /// </summary>
            /// <returns>Возвращает продолжительность анимации в мс</returns>
            public override int PlayAnimation(int id)
            {                
                return 0;
            }

            /// <summary>
            /// Отрисовывает спрайт. Вызывать только из метода Draw() объекта GameController
            /// </summary>
            public override void Draw(object canvas)
            {                
            }

            /// <summary>
            /// Скрытие спрайта.
            /// </summary>
            /// <param name="time">Время скрытия</param>
            /// <returns>Время, через которое скрытие завершится</returns>
            public override int Fade(int time)
            {                
                return 0;
            }

            /// <summary>
            /// Появление спрайта.
            /// </summary>
            /// <param name="time">Время скрытия</param>
            /// <returns>Время, через которое появление завершится</returns>
            public override int FadeIn(int time)
            {                
                return 0;
            }

            public override void ColorTint(int color)
            {                
            }

		    public override void Blink(int time)
            {                
            }

            /// <summary> 
            /// Explicit release 
            /// </summary> 
            public override void Release()
            {                
            }

            /// <summary>
            /// Обноваление спрайта
            /// </summary>
            public override void Update()
            {                
            }

            /// <summary>
            /// Пауза по обновлению
            /// </summary>
            public override void Pause()
            {                
            }


            /// <summary>
            /// Возобновление обновления
            /// </summary>
            public override void Resume()
            {                
            }

        }

        #region Instance member variables

        private bool m_enabled;

        /// <summary>
        /// Raised for every touch routed here while the object is enabled; it may have no
        /// subscribers.
        /// </summary>
        public event TouchDelegate OnTouch; 
        #endregion

        #region Public instance properties

        public bool Enabled
        {
            get { return m_enabled; }
            set { m_enabled = value; }
        }
        
        #endregion


        #region Constructors
        /// <summary>
        /// Инициализирует новый экземпляр класса DummyObject
        /// </summary>
        /// <remarks>
        /// Инициализирует экземпляр параметрами по-умолчанию.
        /// </remarks>
        public DummyObject(WindowObject parent, Vector2 position, Vector2 size) : base(parent, new DummySprite(position, size))
        {
            m_enabled = true;
        }

        public override void Draw(object canvas)
        {
            
        }
        #endregion

        /// <summary>
        /// No hit test is done here. While enabled, every touch routed to this object is consumed
        /// and returns true, even with no subscribers. When disabled it returns false, so the
        /// controller keeps looking at lower windows.
        /// </summary>
        public override bool Touch(float x, float y, bool press, bool unpress, int pointer)
        {
            if (m_enabled)
            {
                if (OnTouch != null)
                {
                    OnTouch(x, y, press, unpress, pointer);
                }
                return true;
            }

            return false;
        }
    }

    /// <summary>
    /// Platform subclasses supply the screen metrics, sprite creation and screen effects; this
    /// class handles the update, draw, touch and key routing.
    /// </summary>
    public abstract class GameController : IGameUI, IWindowController
    {
        private bool m_paused;

        /// <summary>
        /// Настройки и аккаунт текущего игрока
        /// </summary>
        private readonly PlayerBase m_player;

        private MenuPanel m_topPanel;

        #region Public instance properties
        public abstract int ScreenWidth
        {
            get;
        }

        public abstract int ScreenHeight
        {
            get;
        }

        public abstract float ScreenScale
        {
            get;
        }

        public abstract bool IsSmallScreen
        {
            get;
        }
                        
        public bool IsFinishedAnimating
        {
            get { return true; }
        }

        public WindowObjectArray Windows
        {
            get { return m_windows; }
        }

        /// <summary>
        /// Space reserved at the top and bottom of the screen; BaseMiniGame subtracts both when
        /// fitting and centering popups.
        /// </summary>
        private int m_topPadding;
        public int TopPadding
        {
            get { return m_topPadding; }
            set { m_topPadding = value; }
        }

        private int m_bottomPadding;
        public int BottomPadding
        {
            get { return m_bottomPadding; }
            set { m_bottomPadding = value; }
        }
        #endregion

        #region Public properties

        /// <summary>
        /// Настройки и аккаунт
        /// </summary>
        public PlayerBase Player
        {
            get { return m_player; }
        }
        #endregion

        #region Private instance member

        /// <summary>
        /// Actions fire on the first Update in which they report expired, in the order they were
        /// added.
        /// </summary>
        private readonly List<ActionBase> m_delayedActions = new List<ActionBase>();

        private readonly WindowObjectArray m_windows = new WindowObjectArray(10);
        #endregion

        /// <summary>
        /// Инициализирует новый экземпляр класса GameController, устанавливая свойства.
        /// </summary>
        public GameController(PlayerBase player)
        {
            // The scene becomes the bottom window. The panel is kept outside Windows, so it is
            // drawn over every window and receives touches before them.
            m_player = player;
            m_paused = false;

            // запускаем сцену из файла
            Windows.Add(Scene.LoadScene(this, "main.xml", m_player));

            m_topPanel = new MenuPanel(this, m_player);
        }

        /// <summary>
        /// Adds delayed action
        /// </summary>
        /// <param name="action">Action</param>
        public void AddAction(ActionBase action)
        {
            m_delayedActions.Add(action);
        }

        /// <summary>
        /// Обновляет состояние элемента
        /// </summary>
        /// <returns>Если вернул false, то выполнение рендеринга будет отменено</returns>
        private bool Update()
        {
            // While paused, no actions fire and no windows update.
            if (m_paused)
            {
                return false;
            }

            // Refreshes GameTime before the expiry checks and window updates read GameTime.Now.
            GameTime.UpdateNow();           

            // Removal is deferred until after the loop so that indices do not shift mid-scan. Each
            // stored index is reduced by the number of removals already recorded, because every
            // earlier RemoveAt moves later items down by one. Expired items at 1 and 3 are stored
            // as 1 and 2. The loop rereads Count, so actions added by Run during the scan are also
            // checked this frame.
            List<int> toRemove = null;
            // process delayed actions
            for (int i = 0; i < m_delayedActions.Count; i++)
            {
                var action = m_delayedActions[i];
                if (action.IsExpired())
                {
                    action.Run(this);
                    if (toRemove == null)
                    {
                        toRemove = new List<int>();
                    }
                    toRemove.Add(i - toRemove.Count);
                }
            }
            if (toRemove != null)
            {
                foreach (var index in toRemove)
                {
                    m_delayedActions.RemoveAt(index);
                }
            }            

            // update windows and remove all removed items
            var updated = Windows.Update();
            // The non-short-circuit |= means the panel updates even when the windows already
            // reported a change.
            updated |= m_topPanel.Update();

            if (updated)
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Рисует элемент
        /// </summary>        
        public virtual bool OnDraw(object canvas)
        {
            // Update's result is ignored and true is always returned, so the caller swaps buffers
            // every frame.
            this.Update();

            Windows.Draw(canvas);
            m_topPanel.Draw(canvas);

            return true;
        }

        public bool OnTouch(float x, float y, bool press, bool unpress, int pointer)
        {
            if (m_topPanel.Touch(x, y, press, unpress, pointer))
            {
                return true;
            }

            // Walks from the topmost window down. A window that handles the touch ends the search
            // with true. A point inside a window's sprite stops the search with false, so the
            // windows beneath never see it. A modal window also stops the search, and is removed
            // when the player has no current item. The cast requires every window reached here to
            // be a Window.
            for (int i = Windows.Count - 1; i >= 0; i--)
            {
                if (Windows[i].Touch(x, y, press, unpress, pointer))
                {
                    return true;
                }

                if (Windows[i].Sprite.HitTest(x, y))
                {                    
                    break;
                }

                if (((Window)Windows[i]).Modal)
                {
                    // close modal if user clicked outside window                    
                    if (m_player.CurrentItem == null)
                    {
                        Windows[i].Remove();
                    }
                    break;
                }
            }

            return false;
        }

        public bool OnKey(int code, bool up)
        {
            // Back closes only the topmost Options or RulesShort window per press. When there is
            // none, it returns false so the platform default can apply.
            if (code == 2)
            {
                for (int i = Windows.Count - 1; i >= 0; i--)
                {
                    if (Windows[i] is Options || Windows[i] is RulesShort)
                    {
                        Windows[i].Remove();
                        return true;
                    }
                }
            }

            // Menu is always reported as handled; the up argument is not read.
            if (code == 1)
            {
                m_topPanel.MenuPressed(null);
                return true;
            }

            return false;
        }

        public void OnGameOver(bool win)
        {            
        }
        
        public int OnEvent(string eventId)
        {
            return 0;
        }

        #region IWindowController
        public abstract void DrawBlackout(float alpha);

        public abstract void UpdateUI();

        public void LogMessage(string message)
        {
            // Messages go to standard output and errors to standard error.
            Console.Out.WriteLine(message);
        }

        public void LogError(string error)
        {
            Console.Error.WriteLine(error);
        }

        public abstract SpriteBase CreateSprite(string id, Vector2 position);

        public abstract void RegisterSpriteTemplate(string id, float scale, float collisionX, float collisionY, int detail);

        public abstract void RegisterSpriteAnimation(string id, int animationId, string resourceId, string binResourceId, int frames,
            float speed, float pivotX, float pivotY);

        public abstract void RegisterSpriteAtlas(string resourceId, int detail);

        public abstract void LoadSpriteData(string id);

        public abstract void ReleaseSpriteData(string id);

        public abstract void Splash(long color, int time);

        public abstract void Shake(float xvalue, float yvalue, int time);

        #endregion
    }
}
