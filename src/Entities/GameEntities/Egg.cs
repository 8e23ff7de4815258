using Minecolony.ContentRuntime.Animations;
using Minecolony.Entities;
using Minecolony.Utils;
using System;

namespace Minecolony.Entities.GameEntities
{
	/// <summary>
	/// This class describes simple blocks of matter, like DirtBlock, that can be taken by the player
	/// and placed somewhere else
	/// </summary>
	[Serializable]
	public class Egg : PhysicsEntity
	{
		public Egg() : base()
		{
		}

		public override bool Initialize()
		{
			if (base.Initialize())
			{
				IsPlaceable = true;
				CanUse = true;
				// Using an egg restores 2 HP.
				UsageRestoresHP = 2;
				Caption = "Egg";
				// A Void block type means the egg places no terrain block.
				PlacedBlockType = Blocks.Void;
				IsSolid = false;

				LoadAnimations("Content/Animations/entitiesanimations.achx");
				var animation = animations.Find(item => item.Name == "Egg");

				Node.ZOrder = 9999999;
				CurrentAnimation = animation;
				// Scale 4 makes the egg much larger than the 0.8 used by other items.
				Node.Scale = 4f;
				return true;
			}
			return false;
		}
	}
}
