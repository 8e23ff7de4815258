using System;
using CocosSharp;
using Minecolony.Entities;
using Minecolony.Utils;

namespace Minecolony.Shared.Entities
{
	/// <summary>
	/// A small square that flies off with physics, turns from StartColor to EndColor over its life
	/// and is removed when the life ends, or on landing when DiesOnFloor.
	/// </summary>
	public class Particle : PhysicsEntity
	{
		public CCColor3B StartColor;
		public CCColor3B EndColor;
		public CCColor3B Color;
		public float CurrentLife;
		public float InitialLife;
		public float Strength = 1;
		public new bool ApplyLight = true;
		public bool DiesOnFloor;

		/// <summary>Opacity lost per second.</summary>
		public float Fade;

		public override bool Initialize()
		{
			if (base.Initialize())
			{
				// A one pixel piece of the sheet's plain region, scaled to the particle's size.
				Sprite.TextureRectInPixels = new CCRect(1024f, 0f, 1f, 1f);
				return true;
			}
			return false;
		}

		public override void PerformActivity(float seconds)
		{
			base.PerformActivity(seconds);
			if (!GameController.Scene.GamePlaying || ToRemove)
			{
				return;
			}

			CurrentLife += seconds;
			var light = MC.Curr.World.GetLightAt(Node.Position);
			if (light != null)
			{
				Sprite.Color = light.GetColorForParticle(this);
			}
			Sprite.Opacity = (byte)Math.Max(0, 255 - Fade * CurrentLife);

			if (CurrentLife >= InitialLife || (DiesOnFloor && IsOnGround))
			{
				ToRemove = true;
				MC.Curr.World.RemoveEntity(this);
			}
		}
	}
}
