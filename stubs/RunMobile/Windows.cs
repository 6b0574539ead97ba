// Stand-in for the RunMobile framework (RunMobile.UI), written from the game's calls: the objects and windows
// that hold sprites, animate, draw and take touches, and the controller interfaces they talk to.
using System;
using System.Collections.Generic;
using RunMobile.Utility;

namespace RunMobile.UI
{
    public delegate void TouchDelegate(float x, float y, bool press, bool unpress, int pointer);

    /// <summary>
    /// The game as the host and the delayed actions see it.
    /// </summary>
    public interface IGameUI
    {
    }

    /// <summary>
    /// The controller as its windows see it.
    /// </summary>
    public interface IWindowController
    {
        int ScreenWidth { get; }

        int ScreenHeight { get; }

        float ScreenScale { get; }

        int TopPadding { get; }

        int BottomPadding { get; }

        WindowObjectArray Windows { get; }
    }

    /// <summary>
    /// An object holding a sprite, with children drawn above it. Position and Scale are local, in the
    /// parent's unscaled sprite space (a top-level object's are the screen's); the sprite is kept in screen
    /// space. An object that is not Controlling swallows every touch.
    /// </summary>
    public class WindowObject
    {
        private readonly WindowObject m_parent;
        private readonly SpriteBase m_sprite;
        private readonly List<WindowObject> m_children = new List<WindowObject>();
        private Vector2 m_position;
        private float m_scale;
        private bool m_removed;

        private Vector2 m_moveFrom;
        private Vector2 m_moveTo;
        private Animation m_move;
        private float m_scaleFrom;
        private float m_scaleTo;
        private Animation m_scaling;

        public WindowObject(WindowObject parent, SpriteBase sprite) : this(parent, sprite, 1f)
        {
        }

        /// <summary>
        /// The object starts where its sprite was created.
        /// </summary>
        public WindowObject(WindowObject parent, SpriteBase sprite, float scale)
        {
            m_parent = parent;
            m_sprite = sprite;
            m_position = sprite.Position;
            m_scale = scale;
            Visible = true;
            Controlling = true;
            Align();
        }

        public WindowObject Parent
        {
            get { return m_parent; }
        }

        public SpriteBase Sprite
        {
            get { return m_sprite; }
        }

        public IList<WindowObject> Children
        {
            get { return m_children; }
        }

        public bool Visible { get; set; }

        public bool Controlling { get; set; }

        internal bool IsRemoved
        {
            get { return m_removed; }
        }

        public Vector2 Position
        {
            get
            {
                return m_position;
            }

            set
            {
                m_position = value;
                Align();
            }
        }

        public float Scale
        {
            get
            {
                return m_scale;
            }

            set
            {
                m_scale = value;
                Align();
            }
        }

        public float Rotation
        {
            get { return m_sprite.Rotation; }
            set { m_sprite.Rotation = value; }
        }

        /// <summary>
        /// Adds a child, or brings one that is already there to the top of the draw order.
        /// </summary>
        public void AddChild(WindowObject child)
        {
            m_children.Remove(child);
            m_children.Add(child);
            child.Align();
        }

        /// <summary>
        /// Moves to a local position over time milliseconds of game time, then calls done.
        /// </summary>
        public void Move(Vector2 position, int time, Action done)
        {
            m_moveFrom = m_position;
            m_moveTo = position;
            m_move = new Animation(time, done);
        }

        public void ScaleTo(float scale, int time, Action done)
        {
            m_scaleFrom = m_scale;
            m_scaleTo = scale;
            m_scaling = new Animation(time, done);
        }

        /// <summary>
        /// Marks the object removed; its parent, or the window list, drops it on the next update.
        /// </summary>
        public virtual void Remove()
        {
            m_removed = true;
        }

        public virtual bool Update()
        {
            if (m_move != null)
            {
                Position = m_moveFrom + (m_moveTo - m_moveFrom) * m_move.Progress;
                Animation.Finish(ref m_move);
            }

            if (m_scaling != null)
            {
                Scale = m_scaleFrom + (m_scaleTo - m_scaleFrom) * m_scaling.Progress;
                Animation.Finish(ref m_scaling);
            }

            m_sprite.Update();
            foreach (WindowObject child in m_children.ToArray())
            {
                child.Update();
            }

            m_children.RemoveAll(child => child.m_removed);
            return !m_removed;
        }

        public virtual void Draw(object canvas)
        {
            if (Visible)
            {
                m_sprite.Draw(canvas);
                foreach (WindowObject child in m_children.ToArray())
                {
                    child.Draw(canvas);
                }
            }
        }

        /// <summary>
        /// Offers a touch, in screen coordinates, to the visible children from the top down.
        /// </summary>
        public virtual bool Touch(float x, float y, bool press, bool unpress, int pointer)
        {
            if (!Controlling)
            {
                return true;
            }

            WindowObject[] children = m_children.ToArray();
            for (int i = children.Length - 1; i >= 0; i--)
            {
                if (children[i].Visible && children[i].Touch(x, y, press, unpress, pointer))
                {
                    return true;
                }
            }

            return false;
        }

        private void Align()
        {
            if (m_parent == null)
            {
                m_sprite.Position = m_position;
                m_sprite.Scale = m_scale;
            }
            else
            {
                m_sprite.Position = m_parent.m_sprite.GetPoint(0, 0) + m_position * m_parent.m_sprite.Scale;
                m_sprite.Scale = m_parent.m_sprite.Scale * m_scale;
            }

            foreach (WindowObject child in m_children)
            {
                child.Align();
            }
        }
    }

    /// <summary>
    /// A change over game time, with the call to make when it is done.
    /// </summary>
    internal class Animation
    {
        private readonly long m_start;
        private readonly int m_time;
        private readonly Action m_done;

        public Animation(int time, Action done)
        {
            m_start = GameTime.Now;
            m_time = time;
            m_done = done;
        }

        /// <summary>
        /// The share of the time gone, from 0 to 1.
        /// </summary>
        public float Progress
        {
            get { return m_time <= 0 ? 1 : Math.Min(1, (GameTime.Now - m_start) / (float)m_time); }
        }

        /// <summary>
        /// Ends an animation whose time is up and makes its call; the call may start another.
        /// </summary>
        public static void Finish(ref Animation animation)
        {
            Animation ended = animation;
            if (ended.Progress >= 1)
            {
                animation = null;
                if (ended.m_done != null)
                {
                    ended.m_done();
                }
            }
        }
    }

    /// <summary>
    /// A top-level object of the controller. One that is not full screen is a modal pop-up, which closes on
    /// a tap outside it.
    /// </summary>
    public class Window : WindowObject
    {
        private readonly IWindowController m_controller;
        private readonly bool m_modal;

        public Window(IWindowController controller, SpriteBase sprite, bool drawButtons, bool fullScreen) : base(null, sprite)
        {
            m_controller = controller;
            m_modal = !fullScreen;
        }

        public IWindowController Controller
        {
            get { return m_controller; }
        }

        public bool Modal
        {
            get { return m_modal; }
        }
    }

    /// <summary>
    /// The controller's windows, bottom first. Windows may be added and inserted while the list updates and
    /// draws; removed ones are dropped on update.
    /// </summary>
    public class WindowObjectArray
    {
        private readonly List<WindowObject> m_list;

        public WindowObjectArray(int capacity)
        {
            m_list = new List<WindowObject>(capacity);
        }

        public int Count
        {
            get { return m_list.Count; }
        }

        public WindowObject this[int index]
        {
            get { return m_list[index]; }
        }

        public IEnumerable<WindowObject> List
        {
            get { return m_list; }
        }

        public void Add(WindowObject window)
        {
            m_list.Add(window);
        }

        public void Insert(int index, WindowObject window)
        {
            m_list.Insert(index, window);
        }

        public bool Update()
        {
            bool updated = false;
            foreach (WindowObject window in m_list.ToArray())
            {
                updated |= !window.IsRemoved && window.Update();
            }

            m_list.RemoveAll(window => window.IsRemoved);
            return updated;
        }

        public void Draw(object canvas)
        {
            foreach (WindowObject window in m_list.ToArray())
            {
                window.Draw(canvas);
            }
        }
    }
}
