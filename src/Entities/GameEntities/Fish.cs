/*
 * Runs a swimming animal that roams between water tiles and flees the player.
 * Fish_LookForDestination samples random nearby tiles for water, PerformActivity switches between
 * normal and fleeing speed by player distance before running base behavior, and AssignAnimation
 * picks the clip from horizontal velocity.
 */
using CocosSharp;
using Minecolony.Utils;
using System;
using static Minecolony.Utils.MC;

namespace Minecolony.Entities.GameEntities
{
	[Serializable]
	public class Fish : FriendlyNPC
	{
		#region Initialization
		public Fish() : base()
		{
			ApplyFallDamage = false;
			IdleSoundFrequency = 5;
			IdleSoundProbability = 5;
			IdleSoundTimer = IdleSoundFrequency;
			deathSound = "";
			CurrentHoldingItemInHand = new CobbleStone();
			InitialHP = CocosSharp.CCRandom.GetRandomInt(2, 3);
			HP = InitialHP;
			CanSwim = true;
		}

		public override bool Initialize()
		{
			if (base.Initialize())
			{
				IsAnimal = true;
				MaxSpeed = 70f;

				Node.Scale = 1.5f;

				LoadAnimations("Content/Animations/fishanimations.achx");
				walkLeftAnimation = animations.Find(item => item.Name == "WalkLeft");
				walkRightAnimation = animations.Find(item => item.Name == "WalkRight");
				// The swim clips reuse the walk frames.
				swimLeftAnimation = animations.Find(item => item.Name == "WalkLeft");
				swimRightAnimation = animations.Find(item => item.Name == "WalkRight");

				LookForDestination += Fish_LookForDestination;

				return true;
			}
			return false;
		}
		#endregion

		#region General Behavior

		private void Fish_LookForDestination(object sender, EventArgs e)
		{
			// Tries up to ten random offsets, up to 10 columns and 4 rows away; the first water
			// tile wins, and if none is found no destination is set this time.
			for (int attempt = 0; attempt < 10; attempt++)
			{
				int locX = LocationX + CCRandom.GetRandomInt(-10, 10);
				int locY = LocationY + CCRandom.GetRandomInt(-4, 4);

				Tile tile = MC.Curr.World.GetTileAt(locX, locY);
				if (tile != null && tile.TileType == Blocks.Water)
				{
					GoToPoint(locX, locY, true);
					return;
				}
			}
		}

		public override void PerformActivity(float seconds)
		{
			try
			{
				var distanceToPlayer = CCPoint.Distance(Center, MC.Curr.World.Player.Center);

				if (distanceToPlayer < GConst.AnimalActiveRange)
				{
					// Fleeing starts once per approach: within 64 units the fish doubles its speed
					// to 140, drops its path and heads three tiles away from the player, e.g. a
					// player to the right sends it to LocationX - 3. It ends only at 64 or more.
					if (Math.Abs(distanceToPlayer) < 64 && Fleeing == false)
					{
						Fleeing = true;
						MaxSpeed = 140;
						CurrentPath = null;

						if (MC.Curr.World.Player.Center.X - Center.X > 0)
						{
							GoToPoint(LocationX - 3, LocationY, true);
						}
						else
						{
							GoToPoint(LocationX + 3, LocationY, true);
						}
					}
					else if (Math.Abs(distanceToPlayer) >= 64)
					{
						Fleeing = false;
						MaxSpeed = 70f;
					}
					base.PerformActivity(seconds);
				}
			}
			catch (Exception ex)
			{
				MC.Curr.LogException(ex);
			}
		}

		#endregion

		#region Animation handling

		public override void AssignAnimation(float seconds)
		{
			// Below 4 units of horizontal speed the last swim clip stays.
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
	}
}
