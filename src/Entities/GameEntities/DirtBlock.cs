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
	public class DirtBlock : PhysicsEntity
	{
		public DirtBlock() : base()
		{
		}

		/// <summary>
		/// Runs the setup only after the base entity has initialized; a false from the base is
		/// passed on and the block keeps none of its placement settings.
		/// </summary>
		public override bool Initialize()
		{
			if (base.Initialize())
			{
				IsPlaceable = true;
				Caption = "Dirt";
				PlacedBlockType = Blocks.Dirt;
				IsSolid = true;

				LoadAnimations("Content/Animations/entitiesanimations.achx");
				// Find returns null when no animation is named "DirtBlock", leaving the block with
				// no current animation.
				var animation = animations.Find(item => item.Name == "DirtBlock");
				CurrentAnimation = animation;

				// A very high Z order keeps the block drawn above most other nodes.
				Node.ZOrder = 9999999;
				Node.Scale = 0.8f;
				return true;
			}
			return false;
		}
	}
}
