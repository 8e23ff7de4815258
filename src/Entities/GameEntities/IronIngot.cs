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
	public class IronIngot : PhysicsEntity
	{
		public IronIngot() : base()
		{
		}

		public override bool Initialize()
		{
			if (base.Initialize())
			{
				Caption = "Iron ingot";
				// Void means the ingot cannot become a terrain block.
				PlacedBlockType = Blocks.Void;
				// The ingot is still solid while it lies in the world.
				IsSolid = true;

				LoadAnimations("Content/Animations/entitiesanimations.achx");
				// If no animation is named "IronIngot", CurrentAnimation is left null.
				var animation = animations.Find(item => item.Name == "IronIngot");
				CurrentAnimation = animation;

				// The high Z order draws it above most nodes.
				Node.ZOrder = 9999999;
				Node.Scale = 0.8f;
				return true;
			}
			return false;
		}
	}
}
