// Stand-in for the CocosSharp engine's value types and enums (not the real engine): only what
// the game calls, with the engine's names.
using System;

namespace CocosSharp
{
	[Serializable]
	public struct CCPoint
	{
		public float X;
		public float Y;

		public static readonly CCPoint Zero = new CCPoint(0, 0);
		public static readonly CCPoint AnchorMiddle = new CCPoint(0.5f, 0.5f);
		public static readonly CCPoint AnchorLowerLeft = new CCPoint(0, 0);

		public CCPoint(float x, float y)
		{
			X = x;
			Y = y;
		}

		public float Length { get { return (float)Math.Sqrt(X * X + Y * Y); } }

		public void Normalize()
		{
			var length = Length;
			if (length != 0)
			{
				X /= length;
				Y /= length;
			}
		}

		public static float Distance(CCPoint a, CCPoint b)
		{
			return (a - b).Length;
		}

		public static float Dot(CCPoint a, CCPoint b)
		{
			return a.X * b.X + a.Y * b.Y;
		}

		public static CCPoint operator +(CCPoint a, CCPoint b) { return new CCPoint(a.X + b.X, a.Y + b.Y); }
		public static CCPoint operator -(CCPoint a, CCPoint b) { return new CCPoint(a.X - b.X, a.Y - b.Y); }
		public static CCPoint operator -(CCPoint a) { return new CCPoint(-a.X, -a.Y); }
		public static CCPoint operator *(CCPoint a, float f) { return new CCPoint(a.X * f, a.Y * f); }
		public static CCPoint operator *(float f, CCPoint a) { return new CCPoint(a.X * f, a.Y * f); }
		public static CCPoint operator /(CCPoint a, float f) { return new CCPoint(a.X / f, a.Y / f); }
		public static bool operator ==(CCPoint a, CCPoint b) { return a.X == b.X && a.Y == b.Y; }
		public static bool operator !=(CCPoint a, CCPoint b) { return !(a == b); }
		public override bool Equals(object obj) { return obj is CCPoint && (CCPoint)obj == this; }
		public override int GetHashCode() { return X.GetHashCode() ^ (Y.GetHashCode() << 7); }
		public override string ToString() { return "(" + X + ", " + Y + ")"; }
	}

	[Serializable]
	public struct CCVector2
	{
		public float X;
		public float Y;

		public static readonly CCVector2 Zero = new CCVector2(0, 0);

		public CCVector2(float x, float y)
		{
			X = x;
			Y = y;
		}

		public float Length() { return (float)Math.Sqrt(X * X + Y * Y); }

		public static CCVector2 operator +(CCVector2 a, CCVector2 b) { return new CCVector2(a.X + b.X, a.Y + b.Y); }
		public static CCVector2 operator -(CCVector2 a, CCVector2 b) { return new CCVector2(a.X - b.X, a.Y - b.Y); }
		public static CCVector2 operator *(CCVector2 a, float f) { return new CCVector2(a.X * f, a.Y * f); }
		public static bool operator ==(CCVector2 a, CCVector2 b) { return a.X == b.X && a.Y == b.Y; }
		public static bool operator !=(CCVector2 a, CCVector2 b) { return !(a == b); }
		public override bool Equals(object obj) { return obj is CCVector2 && (CCVector2)obj == this; }
		public override int GetHashCode() { return X.GetHashCode() ^ (Y.GetHashCode() << 7); }
		public static implicit operator CCPoint(CCVector2 v) { return new CCPoint(v.X, v.Y); }
		public static implicit operator CCVector2(CCPoint p) { return new CCVector2(p.X, p.Y); }
	}

	[Serializable]
	public struct CCSize
	{
		public float Width;
		public float Height;

		public CCSize(float width, float height)
		{
			Width = width;
			Height = height;
		}

		public CCPoint Center { get { return new CCPoint(Width / 2, Height / 2); } }

		public static CCSize operator *(CCSize s, float f) { return new CCSize(s.Width * f, s.Height * f); }
		public static bool operator ==(CCSize a, CCSize b) { return a.Width == b.Width && a.Height == b.Height; }
		public static bool operator !=(CCSize a, CCSize b) { return !(a == b); }
		public override bool Equals(object obj) { return obj is CCSize && (CCSize)obj == this; }
		public override int GetHashCode() { return Width.GetHashCode() ^ (Height.GetHashCode() << 7); }
	}

	[Serializable]
	public struct CCSizeI
	{
		public int Width;
		public int Height;

		public CCSizeI(int width, int height)
		{
			Width = width;
			Height = height;
		}
	}

	[Serializable]
	public struct CCRect
	{
		public CCPoint Origin;
		public CCSize Size;

		public CCRect(float x, float y, float width, float height)
		{
			Origin = new CCPoint(x, y);
			Size = new CCSize(width, height);
		}

		public float MinX { get { return Origin.X; } }
		public float MinY { get { return Origin.Y; } }
		public float MaxX { get { return Origin.X + Size.Width; } }
		public float MaxY { get { return Origin.Y + Size.Height; } }
		public CCPoint Center { get { return new CCPoint(Origin.X + Size.Width / 2, Origin.Y + Size.Height / 2); } }
		public CCPoint LowerLeft { get { return Origin; } }
		public CCPoint UpperRight { get { return new CCPoint(MaxX, MaxY); } }

		public bool ContainsPoint(CCPoint p)
		{
			return p.X >= MinX && p.X <= MaxX && p.Y >= MinY && p.Y <= MaxY;
		}

		public bool IntersectsRect(CCRect r)
		{
			return !(MaxX < r.MinX || r.MaxX < MinX || MaxY < r.MinY || r.MaxY < MinY);
		}

		public static bool operator ==(CCRect a, CCRect b) { return a.Origin == b.Origin && a.Size == b.Size; }
		public static bool operator !=(CCRect a, CCRect b) { return !(a == b); }
		public override bool Equals(object obj) { return obj is CCRect && (CCRect)obj == this; }
		public override int GetHashCode() { return Origin.GetHashCode() ^ Size.GetHashCode(); }
	}

	/// <summary>Not serializable, as in the engine: saved classes mark such fields NonSerialized.</summary>
	public struct CCColor3B
	{
		public byte R;
		public byte G;
		public byte B;

		public static readonly CCColor3B White = new CCColor3B(255, 255, 255);
		public static readonly CCColor3B Black = new CCColor3B(0, 0, 0);
		public static readonly CCColor3B Red = new CCColor3B(255, 0, 0);
		public static readonly CCColor3B Blue = new CCColor3B(0, 0, 255);
		public static readonly CCColor3B Yellow = new CCColor3B(255, 255, 0);

		public CCColor3B(byte r, byte g, byte b)
		{
			R = r;
			G = g;
			B = b;
		}

		public CCColor3B(CCColor4B c) : this(c.R, c.G, c.B)
		{
		}

		public static bool operator ==(CCColor3B a, CCColor3B b) { return a.R == b.R && a.G == b.G && a.B == b.B; }
		public static bool operator !=(CCColor3B a, CCColor3B b) { return !(a == b); }
		public override bool Equals(object obj) { return obj is CCColor3B && (CCColor3B)obj == this; }
		public override int GetHashCode() { return R | (G << 8) | (B << 16); }
	}

	public struct CCColor4B
	{
		public byte R;
		public byte G;
		public byte B;
		public byte A;

		public static readonly CCColor4B Transparent = new CCColor4B(0, 0, 0, 0);

		public CCColor4B(byte r, byte g, byte b, byte a)
		{
			R = r;
			G = g;
			B = b;
			A = a;
		}

		public CCColor4B(byte r, byte g, byte b) : this(r, g, b, 255)
		{
		}

		public CCColor4B(float r, float g, float b, float a)
			: this((byte)(r * 255), (byte)(g * 255), (byte)(b * 255), (byte)(a * 255))
		{
		}

		public static implicit operator CCColor4B(CCColor3B c) { return new CCColor4B(c.R, c.G, c.B, 255); }
	}

	public struct CCColor4F
	{
		public float R;
		public float G;
		public float B;
		public float A;

		public CCColor4F(float r, float g, float b, float a)
		{
			R = r;
			G = g;
			B = b;
			A = a;
		}

		public static implicit operator CCColor4F(CCColor4B c) { return new CCColor4F(c.R / 255f, c.G / 255f, c.B / 255f, c.A / 255f); }
		public static implicit operator CCColor4F(CCColor3B c) { return new CCColor4F(c.R / 255f, c.G / 255f, c.B / 255f, 1); }
	}

	public struct CCBlendFunc
	{
		/// <summary>
		/// Both values are the default here, so they are equal. In CocosSharp they have different
		/// source factors: One for AlphaBlend and SourceAlpha for NonPremultiplied.
		/// </summary>
		public static readonly CCBlendFunc AlphaBlend = new CCBlendFunc();
		public static readonly CCBlendFunc NonPremultiplied = new CCBlendFunc();
	}

	public static class CCRandom
	{
		static readonly Random random = new Random();

		/// <summary>Both ends inclusive.</summary>
		public static int GetRandomInt(int min, int max)
		{
			lock (random)
			{
				return random.Next(min, max + 1);
			}
		}

		public static float GetRandomFloat(float min, float max)
		{
			lock (random)
			{
				return min + (float)random.NextDouble() * (max - min);
			}
		}
	}

	public static class CCMathHelper
	{
		public static float ToDegrees(float radians) { return radians * 180f / (float)Math.PI; }
		public static float ToRadians(float degrees) { return degrees * (float)Math.PI / 180f; }
	}

	public enum CCTextAlignment { Left, Center, Right }
	public enum CCLabelLineBreak { None, Character, Word }
	public enum CCEmitterMode { Gravity, Radius }
	public enum CCViewResolutionPolicy { ExactFit, NoBorder, ShowAll, FixedHeight, FixedWidth }
	public enum CCCameraProjection { Projection2D, Projection3D }
	public enum CCSurfaceFormat { Color }
	public enum CCDepthFormat { None, Depth16, Depth24 }
	public enum CCKeys { A, D, S, W, Space, Add, Subtract, OemPlus, OemMinus }
}
