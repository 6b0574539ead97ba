// Stand-in for the RunMobile framework (RunMobile.UI, RunMobile.OpenGL), written from the game's calls: the
// sprite base with its geometry, the atlases and sprite templates read from the app's assets, and the
// sprites made from them. Drawing goes to the stand-in renderer, which draws nothing.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using RunMobile.Utility;

namespace RunMobile.UI
{
    /// <summary>
    /// A sprite placed in screen space: Position is where its pivot sits, PivotShift is set as a fraction of
    /// the size and read in pixels, and Scale multiplies the size.
    /// </summary>
    public abstract class SpriteBase
    {
        private Vector2 m_pivotShift;

        public abstract Vector2 Size { get; }

        public virtual Vector2 ActualSize
        {
            get { return Size * Scale; }
        }

        public virtual bool IsChanged
        {
            get { return true; }
        }

        public abstract int Frame { get; set; }

        public virtual float Scale { get; set; }

        public virtual Vector2 Position { get; set; }

        public virtual Vector2 PivotShift
        {
            get { return m_pivotShift; }
            set { m_pivotShift = value * Size; }
        }

        public virtual float Rotation { get; set; }

        public abstract float Percent { get; set; }

        public virtual Vector2 CollisionPoint
        {
            get { return GetPoint(0, 0); }
        }

        public virtual object Tag { get; set; }

        public virtual bool HitTest(float x, float y)
        {
            Vector2 corner = GetPoint(0, 0);
            return new RectangleF(corner.X, corner.Y, ActualSize.X, ActualSize.Y).Contains(x, y);
        }

        /// <summary>
        /// The screen point at a fraction of the sprite's size from its top-left corner.
        /// </summary>
        public virtual Vector2 GetPoint(float percentX, float percentY)
        {
            return Position - (PivotShift - Size * new Vector2(percentX, percentY)) * Scale;
        }

        public virtual void SetIdleAnimation(int id)
        {
        }

        public virtual int PlayAnimation(int id)
        {
            return 0;
        }

        public abstract void Draw(object canvas);

        /// <summary>
        /// Fades the sprite out; the stand-in renderer shows no alpha, so only the time is given back.
        /// </summary>
        public virtual int Fade(int time)
        {
            return time;
        }

        public virtual int FadeIn(int time)
        {
            return time;
        }

        public virtual void ColorTint(int color)
        {
        }

        public virtual void Blink(int time)
        {
        }

        public virtual void Release()
        {
        }

        public abstract void Update();

        public abstract void Pause();

        public abstract void Resume();
    }
}

namespace RunMobile.OpenGL
{
    /// <summary>
    /// One image of an atlas: the name it was made from (later the texture that holds it) and its size.
    /// </summary>
    public class AtlasSprite
    {
        public string Texture { get; set; }

        public int OriginalWidth { get; set; }

        public int OriginalHeight { get; set; }
    }

    public class SpriteAtlas
    {
        private readonly AtlasSprite[] m_sprites;

        public SpriteAtlas(AtlasSprite[] sprites, int width, int height, float scale)
        {
            m_sprites = sprites;
        }

        /// <summary>
        /// The images, or null when the atlas could not be read.
        /// </summary>
        public AtlasSprite[] Sprites
        {
            get { return m_sprites; }
        }
    }

    /// <summary>
    /// The animations a sprite id is made from, each a run of atlas images with a speed and a pivot.
    /// </summary>
    public class SpriteTemplate
    {
        internal class Animation
        {
            public AtlasSprite[] Frames;
            public float Speed;
            public Vector2 Pivot;
        }

        private readonly Dictionary<int, Animation> m_animations = new Dictionary<int, Animation>();

        public SpriteTemplate(string id, float scale, float collisionX, float collisionY, int detail)
        {
        }

        internal Animation this[int animationId]
        {
            get { return m_animations[animationId]; }
        }

        /// <summary>
        /// Registers the first frames of the atlas file binResourceId + ".bin", drawn from the texture
        /// resourceId; speed is in frames a second.
        /// </summary>
        public void RegisterAnimation(int animationId, string resourceId, string binResourceId, int frames, float speed, float pivotX, float pivotY)
        {
            AtlasSprite[] sprites = ParseBinary(binResourceId + ".bin").Sprites.Take(frames).ToArray();
            foreach (AtlasSprite sprite in sprites)
            {
                sprite.Texture = resourceId;
            }

            RegisterAnimation(animationId, new SpriteAtlas(sprites, 0, 0, 1f), speed, pivotX, pivotY);
        }

        public void RegisterAnimation(int animationId, SpriteAtlas atlas, float speed, float pivotX, float pivotY)
        {
            m_animations[animationId] = new Animation { Frames = atlas.Sprites, Speed = speed, Pivot = new Vector2(pivotX, pivotY) };
        }

        public void Load()
        {
            foreach (Animation animation in m_animations.Values)
            {
                foreach (AtlasSprite frame in animation.Frames)
                {
                    TextureManager.Load(frame.Texture);
                }
            }
        }

        /// <summary>
        /// Reads an atlas file from the app's folder. The layout, little-endian: an int32 count, then for each
        /// image its name (a length-prefixed UTF-8 string), its width and its height (int32 each). A missing or
        /// short file gives an atlas whose Sprites is null.
        /// </summary>
        public static SpriteAtlas ParseBinary(string file)
        {
            try
            {
                using (var reader = new BinaryReader(File.OpenRead(Path.Combine(AppContext.BaseDirectory, file))))
                {
                    var sprites = new AtlasSprite[reader.ReadInt32()];
                    for (int i = 0; i < sprites.Length; i++)
                    {
                        sprites[i] = new AtlasSprite { Texture = reader.ReadString(), OriginalWidth = reader.ReadInt32(), OriginalHeight = reader.ReadInt32() };
                    }

                    return new SpriteAtlas(sprites, 0, 0, 1f);
                }
            }
            catch (IOException)
            {
                return new SpriteAtlas(null, 0, 0, 1f);
            }
        }
    }

    /// <summary>
    /// A sprite made from animation 0 of a template. An animation with a speed steps through its frames on
    /// game time until paused; Percent is the place in the animation as a fraction of its frames.
    /// </summary>
    public class Sprite : RunMobile.UI.SpriteBase
    {
        private readonly SpriteTemplate.Animation m_animation;
        private int m_frame;
        private int m_startFrame;
        private long m_startTime;
        private bool m_paused;

        public Sprite(SpriteTemplate template, Vector2 position)
        {
            m_animation = template[0];
            Scale = 1f;
            Position = position;
            PivotShift = m_animation.Pivot;
            m_startTime = GameTime.Now;
        }

        public override Vector2 Size
        {
            get { return new Vector2(m_animation.Frames[m_frame].OriginalWidth, m_animation.Frames[m_frame].OriginalHeight); }
        }

        public override int Frame
        {
            get
            {
                return m_frame;
            }

            set
            {
                // Counts round the frames both ways, so -1 is the last frame.
                int frames = m_animation.Frames.Length;
                m_frame = m_startFrame = (value % frames + frames) % frames;
                m_startTime = GameTime.Now;
            }
        }

        public override float Percent
        {
            get { return (float)m_frame / m_animation.Frames.Length; }
            set { Frame = (int)(value * m_animation.Frames.Length); }
        }

        public override void Draw(object canvas)
        {
            // Binds the texture again after the GL context was lost.
            TextureManager.Load(m_animation.Frames[m_frame].Texture);
        }

        public override void Update()
        {
            if (!m_paused && m_animation.Speed > 0)
            {
                m_frame = (m_startFrame + (int)((GameTime.Now - m_startTime) * m_animation.Speed / 1000)) % m_animation.Frames.Length;
            }
        }

        public override void Pause()
        {
            m_paused = true;
        }

        public override void Resume()
        {
            m_paused = false;
            Frame = m_frame;
        }
    }
}
