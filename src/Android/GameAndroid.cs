/*
 * Android-side game controller that reads screen size from the GL singleton, keeps sprite
 * templates keyed by id, and applies a timed splash tint before each frame is drawn. Templates
 * come from RegisterSpriteTemplate, or from RegisterSpriteAtlas, which makes one per atlas entry.
 * RegisterSpriteAnimation, CreateSprite and LoadSpriteData look a template up by id and only log a
 * message if it was not registered first. Splash sets a time window that OnDraw checks on every
 * frame.
 */
using System;
using System.Collections.Generic;
using RunMobile.OpenGL;
using RunMobile.UI;
using RunMobile.Utility;
using DORRATRO.BusinessLogic;
using Vector2 = RunMobile.Utility.Vector2;

namespace DORRATRO.Android
{
	public class GameAndroid : GameController
	{
		#region Members
		private int m_splashColor;
		
		private long m_splashStart;
		
		private long m_splashEnd; 

		private bool m_smallScreen;
		#endregion

		#region Properties
		public override int ScreenWidth
		{
			get
			{
				return GL.Instance.Width;
			}
		}

		public override int ScreenHeight
		{
			get
			{
				return GL.Instance.Height;
			}
		}

		public override float ScreenScale
		{
			get
			{
				// Scale relative to a 2048-pixel-wide layout, e.g. a 1024-wide screen gives 0.5.
				return GL.Instance.Width / 2048.0f;
			}
		}

		public override bool IsSmallScreen
		{
			get
			{
				return m_smallScreen;
			}
		}
		#endregion

		#region Fields
		private readonly Dictionary<string, SpriteTemplate> m_spriteTemplates = new Dictionary<string, SpriteTemplate>();
		private readonly Dictionary<string, bool> m_spriteAtlases = new Dictionary<string, bool>();
		#endregion

		public GameAndroid(PlayerBase player, bool smallScreen) : base(player)
		{
			m_smallScreen = smallScreen;
		}

		#region Implementing abstract methods
		public override bool OnDraw (object context)
		{
			if(GameTime.Now < m_splashEnd)
			{
				// Fraction of the splash still left, running from 1 at the start down to 0 at the
				// end.
				float timeAtPoint = (float)(m_splashEnd - GameTime.Now) / (m_splashEnd - m_splashStart);
				// 1 - |2t - 1| rises from 0 to 1 at the midpoint and back to 0, so the tint fades
				// in and out; a colour alpha of 255 at t = 0.25 gives 127.
				int alpha = (int)((((m_splashColor & 0xff000000) >> 24) * (1.0f - Math.Abs((timeAtPoint * 2.0f) - 1.0f))));

				// Red, green and blue are premultiplied by alpha/255 before the tint is applied.
				GL.Instance.SetGlobalTint(((m_splashColor & 0xff0000) >> 16) * alpha / 255,((m_splashColor & 0xff00) >> 8) * alpha / 255, (m_splashColor & 0xff) * alpha / 255, alpha, true);
			}
			else
			{
				GL.Instance.SetGlobalTint(255,255,255,255, false);
			}

			return base.OnDraw (context);
		}

		public override void DrawBlackout (float alpha)
		{
			GL gl = GL.Instance;

			gl.glColor4f(0f,0f,0f,alpha);

			// Four corners ordered for a triangle strip covering the whole screen.
			float[] vertices = { 0f, GL.Instance.Height, GL.Instance.Width, GL.Instance.Height, 
				0f, 0f, GL.Instance.Width, 0f };

			// Texturing is turned off so the quad shows the flat colour, then turned back on so
			// later textured draws are not affected.
			gl.glDisable(GL.GL_TEXTURE_2D);
			gl.glEnableClientState(GL.GL_VERTEX_ARRAY);
			gl.glVertexPointer(2, GL.GL_FLOAT, 0, vertices);
			gl.glDrawArrays(GL.GL_TRIANGLE_STRIP, 0, 4);
			gl.glEnable(GL.GL_TEXTURE_2D);
		}

		public override void UpdateUI()
		{
		}

		public override SpriteBase CreateSprite(string id, Vector2 position)
		{
			SpriteTemplate spriteTemplate;
			
			if(!m_spriteTemplates.TryGetValue(id, out spriteTemplate))
			{
				LogMessage("Asked to register animation for invalid sprite id " + id);
				return null;
			}

			spriteTemplate.Load();
			
			return new Sprite(spriteTemplate, position);
		}

		public override void RegisterSpriteTemplate(string id, float scale, float collisionX, float collisionY, int detail)
		{
			// Replaces any template with the same id, dropping animations attached to the old one.
			m_spriteTemplates[id] = new SpriteTemplate(id, scale, collisionX, collisionY, detail);
		}

		public override void RegisterSpriteAnimation (string id, int animationId, string resourceId, string binResourceId, int frames, float speed, float pivotX, float pivotY)
		{
			SpriteTemplate spriteTemplate;
			
			if(!m_spriteTemplates.TryGetValue(id, out spriteTemplate))
			{
				LogMessage("Asked to register animation for invalid sprite id " + id);
				return;
			}
						
			spriteTemplate.RegisterAnimation(animationId,resourceId, "assets/" + binResourceId, frames, speed, pivotX, pivotY);
		}

		public override void RegisterSpriteAtlas(string binResourceId, int detail)
		{
			// Each atlas is parsed only once; it is recorded below only after a successful parse,
			// so a failed one is parsed again on the next call.
			if(m_spriteAtlases.ContainsKey(binResourceId))
			{
				return;
			}

			SpriteAtlas sa = SpriteTemplate.ParseBinary("assets/" + binResourceId + ".bin");
			
			if(sa.Sprites == null)
			{
				LogError("Asked to register invalid sprite atlas " + binResourceId);
				return;
			}
			
			for(int i = 0; i < sa.Sprites.Length; i++)
			{
				string id = sa.Sprites[i].Texture;
				// The entry's Texture field holds the sprite id on input; it is replaced with the
				// atlas name before the entry is wrapped below.
				sa.Sprites[i].Texture = binResourceId;
				RegisterSpriteTemplate(id, 1.0f, 0.0f, 0.0f, detail);
				
				SpriteTemplate st = m_spriteTemplates[id];
				
				// Each template gets animation 0 as a one-entry atlas sized to the entry's
				// original width and height.
				st.RegisterAnimation(0, new SpriteAtlas(new[] { sa.Sprites[i] }, 
				                                        sa.Sprites[i].OriginalWidth, 
				                                        sa.Sprites[i].OriginalHeight, 
				                                        1.0f), 0.0f, 0.0f, 0.0f);
			}
			
			m_spriteAtlases[binResourceId] = true;
		}

		public override void LoadSpriteData(string id)
		{
			SpriteTemplate template;
			
			if(!m_spriteTemplates.TryGetValue(id, out template))
			{
				LogMessage("Asked to load invalid sprite id " + id);
				return;
			}
			
			template.Load();
		}

		public override void ReleaseSpriteData(string id)
		{
		}

		public override void Splash(long color, int duration)
		{
			// The cast keeps the low 32 bits, which OnDraw reads as alpha, red, green and blue
			// from high byte to low.
			m_splashColor = (int)color;

			m_splashStart = GameTime.Now;

			m_splashEnd = GameTime.Now + duration;
		}
		
		public override void Shake(float xvalue, float yvalue, int time)
		{
		}
		#endregion
	}
}
