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
	public class GoldBlock : PhysicsEntity
	{
		public GoldBlock() : base()
		{
		}

		public override bool Initialize()
		{
			// The setup is skipped and false is returned when the base entity fails to initialize.
			if (base.Initialize())
			{
				IsPlaceable = true;
				Caption = "Gold block";
				// When placed, this item becomes a Gold terrain block.
				PlacedBlockType = Blocks.Gold;
				IsSolid = true;

				LoadAnimations("Content/Animations/entitiesanimations.achx");
				var animation = animations.Find(item => item.Name == "GoldBlock");

				// The high Z order draws the block above most scene nodes.
				Node.ZOrder = 9999999;
				CurrentAnimation = animation;
				// A 0.8 scale draws the item smaller than a full tile.
				Node.Scale = 0.8f;
				return true;
			}
			return false;
		}
	}
}
