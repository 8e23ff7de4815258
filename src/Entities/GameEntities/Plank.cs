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
	public class Plank : PhysicsEntity
	{
		public Plank() : base()
		{
		}

		public override bool Initialize()
		{
			if (base.Initialize())
			{
				TransformedEntityType = typeof(CoalIngot).ToString();
				TransformEnergyLevel = 10;
				IsPlaceable = true;
				Caption = "Plank";
				PlacedBlockType = Blocks.Plank;
				IsSolid = true;

				LoadAnimations("Content/Animations/entitiesanimations.achx");
				var animation = animations.Find(item => item.Name == "Plank");
				CurrentAnimation = animation;

				Node.ZOrder = 9999999;
				Node.Scale = 0.8f;
				return true;
			}
			return false;
		}
	}
}
