/*
 * Drives a large boat NPC that rocks on the water. After base behavior, RotateBasedOnWaves reads
 * the water surface three tiles to either side, turns the slope into a target angle and eases the
 * sprite's rotation toward it, mirroring and shrinking the target each time it is passed.
 * PerformWaterSplash throws spray when the boat drops into water.
 */
using CocosSharp;
using Minecolony.Shared.Entities;
using Minecolony.Utils;
using Microsoft.Xna.Framework;
using System;
using static Minecolony.Utils.MC;

namespace Minecolony.Entities.GameEntities
{
	[Serializable]
	public class Ship : FriendlyNPC
	{
		#region Initialization
		public Ship() : base()
		{
			ApplyFallDamage = false;
			IdleSoundFrequency = 5;
			IdleSoundProbability = 5;
			IdleSoundTimer = IdleSoundFrequency;
			deathSound = "";
			CurrentHoldingItemInHand = new CobbleStone();
			InitialHP = 50;
			HP = InitialHP;
			CanSwim = false;
		}

		public override bool Initialize()
		{
			if (base.Initialize())
			{
				// Anchor near the bottom edge, so the 6x scale and rotation pivot there.
				Sprite.AnchorPoint = new CCPoint(0.5f, 0.07f);
				Node.ZOrder = 201;
				IsAnimal = false;
				MaxSpeed = 30f;

				Node.Scale = 6f;


				LoadAnimations("Content/Animations/entitiesanimations.achx");
				walkLeftAnimation = animations.Find(item => item.Name == "ShipLeft");
				walkRightAnimation = animations.Find(item => item.Name == "ShipRight");
				swimLeftAnimation = animations.Find(item => item.Name == "ShipLeft");
				swimRightAnimation = animations.Find(item => item.Name == "ShipRight");

				CurrentAnimation = swimRightAnimation;

				return true;
			}
			return false;
		}
		#endregion

		#region General Behavior

		public float DestRotation { get; private set; }
		private float rotationSpeed;
		private float currRotation;

		public override void PerformActivity(float seconds)
		{
			base.PerformActivity(seconds);
			RotateBasedOnWaves(seconds);
		}

		private void RotateBasedOnWaves(float seconds) {

			if (Node == null) {
				return;
			}
			
			var tileLeft = MC.Curr.World.GetTileAt(LocationX - 3, LocationY + 1);
			var tileRight = MC.Curr.World.GetTileAt(LocationX + 3, LocationY + 1);
			
			if (tileRight != null && tileLeft != null)
			{
				// Surface height: tile position lowered by the unfilled share of 32, e.g.
				// FilledState 0.5 gives PositionY - 16.
				var nextY = tileRight.PositionY - (32f * (1 - tileRight.FilledState));
				var nextX = tileRight.PositionX;
				var prevY = tileLeft.PositionY - (32f * (1 - tileLeft.FilledState));
				var prevX = tileLeft.PositionX;
				var x = nextX - prevX;
				var y = nextY - prevY;
				
				if (!(nextX == prevX && nextY == prevY))
				{
					// The slope between the samples becomes degrees and is negated: x = 192, y =
					// -16 gives atan2 about -4.8°, so DestRotation is about 4.8. A level reading
					// of 0 is ignored and the current rocking goes on.
					float angle = (CCMathHelper.ToDegrees((float)Math.Atan2(y, x)) - 0) * -1;
					if (angle != 0)
					{
						DestRotation = angle;
					}
				}
			}
			var direction = 0;
			if (DestRotation > currRotation)
			{
				// Speed changes by 0.0005 per call, not scaled by seconds, and is capped at
				// ±0.015; it carries momentum, so rotation overshoots before reversing.
				rotationSpeed += 0.0005f;
				direction = 1;
			} else if (DestRotation < currRotation)
			{
				rotationSpeed -= 0.0005f;
				direction = -1;
			}

			if (rotationSpeed > 0.015f) {
				rotationSpeed = 0.015f;
			}
			else if (rotationSpeed < -0.015f)
			{
				rotationSpeed = -0.015f;
			}

			currRotation += rotationSpeed;

			// Once the target is passed it mirrors at 90% size, e.g. 4.8 becomes -4.32, so swings
			// die down until a new wave reading.
			if (direction == 1 && DestRotation <= currRotation)
			{
				DestRotation = -DestRotation * 0.9f;
			}
			if (direction == -1 && DestRotation >= currRotation) {
				DestRotation = -DestRotation * 0.9f;
			}

			Sprite.Rotation = currRotation;
		}
		#endregion

		#region Animation handling

		public override void AssignAnimation(float seconds)
		{
			if (VelocityX > 4)
			{
				CurrentAnimation = swimRightAnimation;
				singleAnimationPerformed = false;
				IsLoopingAnimation = true;
			}
			else if (VelocityX < -4)
			{
				CurrentAnimation = swimLeftAnimation;
				singleAnimationPerformed = false;
				IsLoopingAnimation = true;
			}
		}
		#endregion



		protected override void PerformWaterSplash(float seconds)
		{
			waterSplashTimer += seconds;
			// Spray needs partial immersion, a downward speed over 20, at least 0.5 s since the
			// last splash and no solid foreground tile at LocationY + 1.
			if (!IsFullyInWater && IsInWater && waterSplashTimer > 0.5f && VelocityY < -20)
			{
				waterSplashTimer = 0f;

				var tileUnderneath = MC.Curr.World.GetTileAt(LocationX, LocationY + 1);
				if (tileUnderneath == null || tileUnderneath.IsBackground || !tileUnderneath.IsSolid)
				{
					// VelocityY -100 gives num 50, so 25 to 50 particles launched with vertical
					// speed 60.
					var num = Convert.ToInt32(Math.Abs(VelocityY)) / 2;
					var particles = new Particles(
						Node.Position,
						MC.Curr.World.Sky.SkyColor,
						new CCColor3B(255, 255, 255),
						CCRandom.GetRandomInt(num / 2, num),
						new CCPoint(0, -VelocityY * 0.6f),
						2f,
						4,
						80f,
						1,
						true, 240, "WaterParticle"
					);
					particles.Node.PositionY -= 16f;
					particles.Start();
				}
			}
		}
	}
}
