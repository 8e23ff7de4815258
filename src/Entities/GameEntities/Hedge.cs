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
	public class Hedge : PhysicsEntity
	{
		public Hedge() : base()
		{
		}

		public override bool Initialize()
		{
			if (base.Initialize())
			{
				IsPlaceable = true;
				Caption = "Hedge";
				// When placed, this becomes a Hedge terrain block.
				PlacedBlockType = Blocks.Hedge;
				IsSolid = true;

				LoadAnimations("Content/Animations/entitiesanimations.achx");
				// If no animation is named "Hedge", CurrentAnimation is left null.
				var animation = animations.Find(item => item.Name == "Hedge");

				CurrentAnimation = animation;

				// The high Z order keeps the item drawn above most nodes.
				Node.ZOrder = 9999999;
				Node.Scale = 0.8f;
				return true;
			}
			return false;
		}
	}
}
