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
	public class IronNugget : PhysicsEntity
	{
		public IronNugget() : base()
		{
		}

		public override bool Initialize()
		{
			if (base.Initialize())
			{
				Caption = "Iron nugget";
				// Void means a nugget cannot become a terrain block.
				PlacedBlockType = Blocks.Void;
				// Smelting a nugget gives an iron ingot for 25 energy. The type is stored by its
				// full name string.
				TransformedEntityType = typeof(IronIngot).ToString();
				TransformEnergyLevel = 25;
				IsSolid = true;

				LoadAnimations("Content/Animations/entitiesanimations.achx");
				// If no animation is named "IronNugget", CurrentAnimation is left null.
				var animation = animations.Find(item => item.Name == "IronNugget");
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
