using Minecolony.Entities;
using Minecolony.ContentRuntime.Animations;
using Minecolony.Utils;
using System;

namespace Minecolony.Entities.GameEntities
{
	/// <summary>
	/// This class describes simple blocks of matter, like DirtBlock, that can be taken by the player
	/// and placed somewhere else
	/// </summary>
	[Serializable]
	public class TreeSapling : PhysicsEntity
	{
		public TreeSapling() : base()
		{
		}

		public override bool Initialize()
		{
			if (base.Initialize())
			{
				Caption = "Sapling";
				PlacedBlockType = Blocks.TreeSapling;
				IsSolid = true;
				FallingAcceleration = -50;
				IsPlaceable = true;

				LoadAnimations("Content/Animations/entitiesanimations.achx");
				var animation = animations.Find(item => item.Name == "TreeSapling");
				CurrentAnimation = animation;

				Node.ZOrder = 9999999;
				Node.Scale = 0.8f;
				return true;
			}
			return false;
		}
	}
}
