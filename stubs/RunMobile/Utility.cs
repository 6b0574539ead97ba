// Stand-in for the RunMobile framework (RunMobile.Utility), written from the game's calls: the vector and
// rectangle types, the frame clock, random numbers and the delayed actions.
using System;
using System.Diagnostics;
using RunMobile.UI;

namespace RunMobile.Utility
{
    /// <summary>
    /// A point, size or scale factor pair in pixels.
    /// </summary>
    public struct Vector2
    {
        public float X;
        public float Y;

        public Vector2(float x, float y)
        {
            X = x;
            Y = y;
        }

        public static Vector2 operator +(Vector2 a, Vector2 b)
        {
            return new Vector2(a.X + b.X, a.Y + b.Y);
        }

        public static Vector2 operator -(Vector2 a, Vector2 b)
        {
            return new Vector2(a.X - b.X, a.Y - b.Y);
        }

        /// <summary>
        /// Multiplies each axis by the same axis of the other vector.
        /// </summary>
        public static Vector2 operator *(Vector2 a, Vector2 b)
        {
            return new Vector2(a.X * b.X, a.Y * b.Y);
        }

        public static Vector2 operator *(Vector2 a, float factor)
        {
            return new Vector2(a.X * factor, a.Y * factor);
        }

        public float Distance(Vector2 other)
        {
            return (float)Math.Sqrt((X - other.X) * (X - other.X) + (Y - other.Y) * (Y - other.Y));
        }

        /// <summary>
        /// The mean of the distances along each axis: a cheap measure of how far a point has moved.
        /// </summary>
        public float DistanceAvr(Vector2 other)
        {
            return (Math.Abs(X - other.X) + Math.Abs(Y - other.Y)) / 2;
        }
    }

    public struct RectangleF
    {
        private readonly float m_x;
        private readonly float m_y;
        private readonly float m_width;
        private readonly float m_height;

        public RectangleF(float x, float y, float width, float height)
        {
            m_x = x;
            m_y = y;
            m_width = width;
            m_height = height;
        }

        public bool Contains(float x, float y)
        {
            return x >= m_x && x < m_x + m_width && y >= m_y && y < m_y + m_height;
        }
    }

    /// <summary>
    /// Game time in milliseconds. It moves only in UpdateNow, which the controller calls once a frame.
    /// </summary>
    public static class GameTime
    {
        private static readonly Stopwatch s_clock = Stopwatch.StartNew();
        private static long s_now;

        public static long Now
        {
            get { return s_now; }
        }

        public static void UpdateNow()
        {
            s_now = s_clock.ElapsedMilliseconds;
        }
    }

    public static class Utils
    {
        private static readonly Random s_random = new Random();

        /// <summary>
        /// A random number from min up to, but not including, max.
        /// </summary>
        public static int GetRandomInt(int min, int max)
        {
            return s_random.Next(min, max);
        }
    }

    /// <summary>
    /// A call that is due once game time reaches the time the action was made plus its delay.
    /// </summary>
    public abstract class ActionBase
    {
        private readonly long m_due;

        protected ActionBase(int delay)
        {
            m_due = GameTime.Now + delay;
        }

        public bool IsExpired()
        {
            return GameTime.Now >= m_due;
        }

        public abstract void Run(IGameUI game);
    }

    public class SimpleAction : ActionBase
    {
        private readonly Action m_action;

        public SimpleAction(Action action, int delay) : base(delay)
        {
            m_action = action;
        }

        public override void Run(IGameUI game)
        {
            m_action();
        }
    }

    public class ComplexAction<T> : ActionBase
    {
        private readonly Action<T> m_action;
        private readonly T m_value;

        public ComplexAction(Action<T> action, T value, int delay) : base(delay)
        {
            m_action = action;
            m_value = value;
        }

        public override void Run(IGameUI game)
        {
            m_action(m_value);
        }
    }

    public class ComplexAction3<T1, T2, T3> : ActionBase
    {
        private readonly Action<T1, T2, T3> m_action;
        private readonly T1 m_value1;
        private readonly T2 m_value2;
        private readonly T3 m_value3;

        public ComplexAction3(Action<T1, T2, T3> action, T1 value1, T2 value2, T3 value3, int delay) : base(delay)
        {
            m_action = action;
            m_value1 = value1;
            m_value2 = value2;
            m_value3 = value3;
        }

        public override void Run(IGameUI game)
        {
            m_action(m_value1, m_value2, m_value3);
        }
    }
}
