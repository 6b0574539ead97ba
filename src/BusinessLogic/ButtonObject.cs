/*
 * A touchable window object that, on release, shrinks slightly, springs back, and then raises
 * OnPress. Touch starts the shrink, and ButtonPressed runs when the shrink finishes to restore the
 * scale and fire the event. m_scaling blocks a second trigger until the whole animation has ended.
 */
using System;
using RunMobile.UI;
using RunMobile.Utility;


namespace DORRATRO.BusinessLogic
{
    public class ButtonObject : WindowObject
    {
        public event Action<ButtonObject> OnPress;

        private bool m_enabled;
        public bool Enabled
        {
            set
            {
                m_enabled = value;
            }
            get
            {
                return m_enabled;
            }
        }

        public ButtonObject(WindowObject parent, SpriteBase sprite)
            : base(parent, sprite)
        {
            m_enabled = true;
        }

        /// <summary>
        /// Any touch that lands on the sprite of an enabled button is consumed, but only a release
        /// starts the press animation. For example, at Scale 1 it shrinks to 0.95 over 100.
        /// </summary>
        override public bool Touch(float x, float y, bool press, bool unpress, int pointer)
        {
            if (m_enabled && Sprite.HitTest(x, y))
            {
                if (unpress)
                { 
                    if (!m_scaling)
                    {
                        m_scaling = true;
                        // The scale is saved before shrinking so ButtonPressed can restore it
                        // exactly.
                        m_actualScale = Scale;

                        ScaleTo(m_actualScale * 0.95f, 100, ButtonPressed);

                        return true;
                    }
                }
                return true;
            }
            return false;
        }

        float m_actualScale;
        bool m_scaling;
        private void ButtonPressed()
        {
            ScaleTo(m_actualScale, 100, () =>
                {
                    m_scaling = false;

                    if (OnPress != null)
                    {
                        OnPress(this);
                    }
                });
        }
    }
}
