/*
 * Attachable job item that frees itself once its occupier has died: Initialize schedules Activity
 * on the node, which every five seconds clears the occupancy when OccupiedBy has no HP left.
 */
using Minecolony.Entities;
using Minecolony.Utils;
using System;

namespace Minecolony.Entities.GameEntities
{
	[Serializable]
	public class LumberjackFrame : PhysicsEntity
	{
		private float checkOccupiedCitizenTimer;

		public LumberjackFrame() : base()
		{
			InitialHP = 1;
			HP = InitialHP;
			// Clips load here rather than in Initialize, so the frame has its animation before
			// initialization.
			LoadAnimations("Content/Animations/entitiesanimations.achx");
			var animation = animations.Find(item => item.Name == "LumberjackFrame");
			CurrentAnimation = animation;
			
		}

		public override bool Initialize()
		{
			if (base.Initialize())
			{
				IsAttachable = true;
				IsJobItem = true;
				Caption = "Lumberjack frame";
				
				Node.ZOrder = 9999999;
				Node.Scale = 1f;
				Node.Schedule(Activity);

				return true;
			}
			return false;
		}

		private void Activity(float seconds)
		{
			try
			{
				checkOccupiedCitizenTimer += seconds;
				if (checkOccupiedCitizenTimer > 5)
				{
					checkOccupiedCitizenTimer = 0f;
					// A null OccupiedBy is left as it is.
					if (IsOccupied && OccupiedBy != null && OccupiedBy.HP <= 0)
					{
						// Means that the occupier is dead, so this is no longer occupied
						IsOccupied = false;
						OccupiedBy = null;
					}
				}
			}
			catch (Exception ex)
			{
				MC.Curr.ShowException(ex);
			}
		}

	}

}
