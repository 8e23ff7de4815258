/*
 * Runs a wandering, leaf-eating animal that can lay eggs. Initialize picks a color variant, loads
 * its clips and hooks Chicken_LookForDestination, which heads for takeable Leaf entities through
 * SearchForLeafes and wanders otherwise. PerformActivity ends each pecking spell after three
 * seconds, removing the pecked leaf, and may drop an Egg. AssignAnimation shares the isPecking
 * flag with that logic, so a peck pose can also start on its own while idle.
 */
using CocosSharp;
using Minecolony.Utils;
using System;
using static Minecolony.Utils.MC;

namespace Minecolony.Entities.GameEntities
{
	[Serializable]
	public class Chicken : FriendlyNPC
	{
		/// <summary>
		/// Stays null until Initialize rolls a variant; a value already set is kept, so the color
		/// is chosen once.
		/// </summary>
		private ChickenType? Type = null;
		protected ContentRuntime.Animations.Animation peckLeftAnimation;
		protected ContentRuntime.Animations.Animation peckRightAnimation;
		private bool isPecking = false;
		private float timeSinceIdleAnimationChange;
		private GameEntity peckingEntity;
		private float peckingTimer;
		/// <summary>
		/// Starts above the 60-second egg cooldown so a new chicken can lay right away.
		/// </summary>
		private float timeSinceLastEgg = 61;

		#region Initialization
		public Chicken() : base()
		{
			ApplyFallDamage = false;
			IdleSoundFrequency = 5;
			IdleSoundProbability = 5;
			IdleSoundTimer = IdleSoundFrequency;
			deathSound = "316921__sound-author-one__chicken-alarm-call-full-with-occasional-bird-sound";
			CurrentHoldingItemInHand = new CobbleStone();
			InitialHP = CocosSharp.CCRandom.GetRandomInt(2, 3);
			HP = InitialHP;
		}

		public override bool Initialize()
		{
			if (base.Initialize())
			{
				IdleSound.Add("233093__sound-author-two__chicken-buck-96khz");
				IdleSound.Add("chickenidle2");

				JumpVelocity = 250;
				FallingAcceleration = -500f;
				IsAnimal = true;
				MaxSpeed = 70f;

				if (Type == null)
				{
					// About three in four chickens come out white, the rest black.
					if (CCRandom.GetRandomInt(0, 100) < 75)
					{
						Type = ChickenType.White;
					}
					else
					{
						Type = ChickenType.Black;
					}
				}

				if (Type == ChickenType.Black)
				{
					LoadAnimations("Content/Animations/chickenanimations.achx");
				}
				else if (Type == ChickenType.White)
				{
					LoadAnimations("Content/Animations/whitechickenanimations.achx");
				}
				walkLeftAnimation = animations.Find(item => item.Name == "WalkLeft");
				walkRightAnimation = animations.Find(item => item.Name == "WalkRight");
				peckLeftAnimation = animations.Find(item => item.Name == "PeckLeft");
				peckRightAnimation = animations.Find(item => item.Name == "PeckRight");
				idleLeftAnimation = animations.Find(item => item.Name == "IdleLeft");
				idleRightAnimation = animations.Find(item => item.Name == "IdleRight");

				LookForDestination += Chicken_LookForDestination;

				return true;
			}
			return false;
		}
		#endregion

		#region General Behavior

		/// <summary>
		/// Leaves take priority: wandering is used only when no takeable Leaf exists anywhere in
		/// the world.
		/// </summary>
		private void Chicken_LookForDestination(object sender, EventArgs e)
		{
			if (!SearchForLeafes())
			{
				WanderAround();
			}
		}

		public override void PerformActivity(float seconds)
		{
			try
			{
				var distance = CCPoint.Distance(Center, MC.Curr.World.Player.Center);
				
				// Base behavior pauses when the player is out of range, but pecking, egg laying
				// and both timers keep running.
				if (distance < GConst.AnimalActiveRange)
				{
					base.PerformActivity(seconds);
				}

				if (isPecking)
				{
					peckingTimer += seconds;
					// Clearing DestinationSet lets the next search pick a new goal; a peck started
					// by AssignAnimation has no leaf to remove.
					if (peckingTimer > 3)
					{
						isPecking = false;
						DestinationSet = false;
						peckingTimer = 0;
						if (peckingEntity != null)
						{
							MC.Curr.World.RemoveEntity(peckingEntity);
							peckingEntity = null;
						}
					}
				}

				// Needs idle, world hour strictly between 5 and 6, over 60 seconds since the last
				// egg, and a 5-in-100 roll on this call.
				if (IsIdle && MC.Curr.World.TimeHour > 5 && MC.Curr.World.TimeHour < 6 && timeSinceLastEgg > 60 && CCRandom.GetRandomInt(0, 100) < 5)
				{
					timeSinceLastEgg = 0;

					Egg egg = new Egg();

					MC.Curr.World.AddEntity(egg, LocationX, LocationY, false, true);
					MC.Curr.PlaySound("mypop", MC.Curr.GetVolumeRelatedToPlayer(Center));
				}

				timeSinceIdleAnimationChange += seconds;
				timeSinceLastEgg += seconds;
			}
			catch (Exception ex)
			{
				MC.Curr.LogException(ex);
			}
		}

		/// <summary>
		/// Returns true if any takeable Leaf exists, even far away. A leaf within 32 units on both
		/// axes is pecked unless pecking is already under way; otherwise, with no destination yet,
		/// the chicken walks to that leaf's column, and DestinationSet keeps later leaves in the
		/// loop from redirecting it.
		/// </summary>
		private bool SearchForLeafes()
		{			
			var result = false;

			foreach (var entity in MC.Curr.World.CurrentEntities)
			{
				if (entity is Leaf && entity.IsTakeable)
				{

					result = true;
					var distanceX = Math.Abs(entity.Node.PositionX - Node.PositionX);
					var distanceY = Math.Abs(entity.Node.PositionY - Node.PositionY);

					if (distanceX < 32 && distanceY < 32)
					{
						if (!isPecking)
						{
							peckingTimer = 0;
							isPecking = true;
							peckingEntity = entity;
						}
					}
					else if(!DestinationSet)
					{
						DestinationSet = true;
						var locX = Location.GetLocX(entity.Node.PositionX);
						GoToPoint(locX, -1, true);
					}
				}
			}
			return result;
		}
		#endregion

		#region Animation handling

		public override void AssignAnimation(float seconds)
		{
			// The ±4 dead zone ignores slight drift; when not idle and inside it, the current clip
			// stays.
			if (VelocityX > 4)
			{
				CurrentAnimation = walkRightAnimation;
				IsLoopingAnimation = true;
			}
			else if (VelocityX < -4)
			{
				CurrentAnimation = walkLeftAnimation;
				IsLoopingAnimation = true;
			}
			else if (IsIdle)
			{
				IsLoopingAnimation = true;

				// Every ten idle seconds a coin flip decides between pecking and standing.
				if (timeSinceIdleAnimationChange > 10)
				{
					timeSinceIdleAnimationChange = 0;
					if (CCRandom.GetRandomInt(0, 100) < 50)
					{
						isPecking = true;
					}
					else {
						isPecking = false;
					}
				}


				if (isPecking)
				{
					if (CurrentFacingDir == Direction.Right)
					{
						CurrentAnimation = peckRightAnimation;
					}
					else {
						CurrentAnimation = peckLeftAnimation;
					}
				}
				else {
					if (CurrentFacingDir == Direction.Right)
					{
						CurrentAnimation = idleRightAnimation;
					}
					else
					{
						CurrentAnimation = idleLeftAnimation;
					}
				}
			}
		}
		#endregion
	}
}
