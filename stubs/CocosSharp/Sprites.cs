// Stand-in for the CocosSharp engine's sprites, labels, textures, drawing, particles and menus (not
// the real engine). They keep what they are given; nothing is drawn and no art is loaded.
using System;
using System.Collections.Generic;
using System.IO;
using System.Text.RegularExpressions;
using System.Xml.Linq;

namespace CocosSharp
{
	public class CCTexture2D
	{
		public static bool DefaultIsAntialiased { get; set; }

		public CCTexture2D(string name)
		{
			Name = name;
			IsAntialiased = DefaultIsAntialiased;
		}

		public string Name { get; private set; }
		public bool IsAntialiased { get; set; }
	}

	public class CCSpriteFrame
	{
		public CCSpriteFrame(CCTexture2D texture, CCRect rectInPixels)
		{
			Texture = texture;
			TextureRectInPixels = rectInPixels;
		}

		public CCSpriteFrame(CCTexture2D texture, CCRect rectInPixels, string textureFilename) : this(texture, rectInPixels)
		{
			TextureFilename = textureFilename;
		}

		public CCTexture2D Texture { get; private set; }
		public CCRect TextureRectInPixels { get; set; }
		public CCSize ContentSize { get { return TextureRectInPixels.Size; } }
		public string TextureFilename { get; set; }
	}

	/// <summary>
	/// The frames of a sprite sheet, named as in its plist (the frames dictionary of a
	/// TexturePacker plist), read from the content folder under the app's assets.
	/// </summary>
	public class CCSpriteSheet
	{
		public static string ContentRoot = Path.Combine(AppContext.BaseDirectory, "Assets", "Content");

		public CCSpriteSheet(string plistFileName, string textureFileName)
		{
			Texture = new CCTexture2D(textureFileName);
			Frames = new List<CCSpriteFrame>();
			var doc = XDocument.Load(Path.Combine(ContentRoot, plistFileName));
			var root = doc.Root.Element("dict");
			var framesDict = ValueOf(root, "frames");
			if (framesDict == null)
			{
				return;
			}
			foreach (var key in framesDict.Elements("key"))
			{
				var frameDict = (XElement)key.NextNode;
				var rectText = ValueOf(frameDict, "frame") ?? ValueOf(frameDict, "textureRect");
				var numbers = Regex.Matches(rectText.Value, @"-?\d+(\.\d+)?");
				var rect = new CCRect(float.Parse(numbers[0].Value), float.Parse(numbers[1].Value),
					float.Parse(numbers[2].Value), float.Parse(numbers[3].Value));
				Frames.Add(new CCSpriteFrame(Texture, rect, key.Value));
			}
		}

		static XElement ValueOf(XElement dict, string name)
		{
			foreach (var key in dict.Elements("key"))
			{
				if (key.Value == name)
				{
					return key.NextNode as XElement;
				}
			}
			return null;
		}

		public CCTexture2D Texture { get; private set; }
		public List<CCSpriteFrame> Frames { get; private set; }
	}

	public class CCSprite : CCNode
	{
		public static bool DefaultHalfTexelOffset { get; set; }

		CCRect textureRect;
		readonly string fileName;

		public CCSprite()
		{
			AnchorPoint = CCPoint.AnchorMiddle;
		}

		public CCSprite(string fileName) : this()
		{
			this.fileName = fileName;
			Texture = new CCTexture2D(fileName);
		}

		public CCSprite(CCTexture2D texture) : this()
		{
			Texture = texture;
		}

		public CCSprite(CCSpriteFrame frame) : this()
		{
			SpriteFrame = frame;
		}

		public CCTexture2D Texture { get; set; }
		public CCBlendFunc BlendFunc { get; set; }
		public bool IsAntialiased { get; set; }
		public bool FlipX { get; set; }
		public bool FlipY { get; set; }

		CCSpriteFrame spriteFrame;

		/// <summary>A frame of the sprite's texture and its current rectangle, as the engine gives.</summary>
		public CCSpriteFrame SpriteFrame
		{
			get { return new CCSpriteFrame(Texture, TextureRectInPixels, FrameName); }
			set
			{
				spriteFrame = value;
				if (value != null)
				{
					Texture = value.Texture;
					TextureRectInPixels = value.TextureRectInPixels;
				}
			}
		}

		public CCRect TextureRectInPixels
		{
			get { return textureRect; }
			set
			{
				textureRect = value;
				ContentSize = value.Size;
			}
		}

		/// <summary>The frame's or image file's name; null for a sprite made from a texture region.</summary>
		public string FrameName { get { return spriteFrame != null ? spriteFrame.TextureFilename : fileName; } }
	}

	public class CCLabel : CCNode
	{
		/// <summary>
		/// The font name and size are ignored, so ContentSize stays zero. In CocosSharp, the label
		/// takes its size from its rendered text.
		/// </summary>
		public CCLabel(string text, string fontName, float fontSize)
		{
			Text = text;
			AnchorPoint = CCPoint.AnchorMiddle;
		}

		public string Text { get; set; }
		public bool IsAntialiased { get; set; }
		public CCTextAlignment HorizontalAlignment { get; set; }
		public CCLabelLineBreak LineBreak { get; set; }
		public CCSize Dimensions { get; set; }
	}

	public class CCDrawNode : CCNode
	{
		public CCBlendFunc BlendFunc { get; set; }

		public void Clear()
		{
		}

		public void DrawRect(CCRect rect, CCColor4B fillColor)
		{
		}

		public void DrawRect(CCRect rect, CCColor4B fillColor, float borderWidth, CCColor4B borderColor)
		{
		}

		public void DrawLine(CCPoint from, CCPoint to, float lineWidth, CCColor4B color)
		{
		}

		public void DrawLine(CCPoint from, CCPoint to, CCColor4B color)
		{
		}

		public void DrawSolidCircle(CCPoint pos, float radius, CCColor4B color)
		{
		}
	}

	public class CCRenderTexture : CCNode
	{
		public CCRenderTexture(CCSize contentSize, CCSize textureSizeInPixels, CCSurfaceFormat colorFormat, CCDepthFormat depthFormat)
		{
			ContentSize = contentSize;
			Texture = new CCTexture2D("rendertexture");
			Sprite = new CCSprite(Texture) { TextureRectInPixels = new CCRect(0, 0, textureSizeInPixels.Width, textureSizeInPixels.Height) };
		}

		public CCTexture2D Texture { get; private set; }
		public CCSprite Sprite { get; private set; }

		public void BeginWithClear(CCColor4B color)
		{
		}

		public void End()
		{
		}
	}

	public class CCParticleSystemQuad : CCNode
	{
		/// <summary>
		/// The emitter mode is ignored and no particles are emitted. In CocosSharp the system
		/// spawns and moves particles each frame.
		/// </summary>
		public CCParticleSystemQuad(CCPoint position, CCEmitterMode mode)
		{
			Position = position;
		}

		public bool AutoRemoveOnFinish { get; set; }
		public float Duration { get; set; }
		public float Life { get; set; }
		public float LifeVar { get; set; }
		public float Speed { get; set; }
		public float SpeedVar { get; set; }
		public float StartSize { get; set; }
		public float EndSize { get; set; }
		public float AngleVar { get; set; }
		public float StartRadius { get; set; }
		public float EndRadius { get; set; }
		public int TotalParticles { get; set; }
		public CCColor4F StartColor { get; set; }
		public CCColor4F EndColor { get; set; }
	}

	public class CCParticleFire : CCParticleSystemQuad
	{
		public CCParticleFire(CCPoint position, CCEmitterMode mode = CCEmitterMode.Gravity) : base(position, mode)
		{
		}
	}

	public class CCParticleSmoke : CCParticleSystemQuad
	{
		public CCParticleSmoke(CCPoint position, CCEmitterMode mode = CCEmitterMode.Gravity) : base(position, mode)
		{
		}
	}

	public class CCParticleExplosion : CCParticleSystemQuad
	{
		public CCParticleExplosion(CCPoint position, CCEmitterMode mode = CCEmitterMode.Gravity) : base(position, mode)
		{
		}
	}

	public class CCMenu : CCNode
	{
		/// <summary>
		/// Items are only added as children. CocosSharp's menu also listens for touches and
		/// activates the touched item.
		/// </summary>
		public CCMenu(params CCNode[] items)
		{
			foreach (var item in items)
			{
				AddChild(item);
			}
		}
	}

	/// <summary>
	/// Keeps what is playing, so a caller can see which track plays; no sound is made. The music
	/// files are not here: each track stands for a silent one of TrackSeconds, which ends unless
	/// it loops.
	/// </summary>
	public class CCAudioEngine
	{
		public static CCAudioEngine SharedEngine { get; } = new CCAudioEngine();

		const float TrackSeconds = 180;
		float played;
		bool looping;

		public string BackgroundMusic { get; private set; }
		public bool BackgroundMusicPaused { get; private set; }
		public float BackgroundMusicVolume { get; set; } = 1;
		public float EffectsVolume { get; set; } = 1;
		/// <summary>Every effect played, in order.</summary>
		public List<string> EffectsPlayed { get; } = new List<string>();

		public bool BackgroundMusicPlaying
		{
			get { return BackgroundMusic != null && !BackgroundMusicPaused; }
		}

		public void PlayBackgroundMusic(string fileName, bool loop = false)
		{
			BackgroundMusic = fileName;
			BackgroundMusicPaused = false;
			played = 0;
			looping = loop;
		}

		/// <summary>The director's frame: the playing track goes on, and ends at its length.</summary>
		internal void Advance(float seconds)
		{
			if (BackgroundMusicPlaying && !looping && (played += seconds) >= TrackSeconds)
			{
				BackgroundMusic = null;
			}
		}

		public void StopBackgroundMusic()
		{
			BackgroundMusic = null;
			BackgroundMusicPaused = false;
		}

		public void PauseBackgroundMusic()
		{
			if (BackgroundMusic != null)
			{
				BackgroundMusicPaused = true;
			}
		}

		public void ResumeBackgroundMusic()
		{
			BackgroundMusicPaused = false;
		}

		public int PlayEffect(string fileName, bool loop = false)
		{
			EffectsPlayed.Add(fileName);
			return EffectsPlayed.Count;
		}
	}
}
