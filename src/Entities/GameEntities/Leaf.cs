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
	public class Leaf : PhysicsEntity
	{
		public Leaf() : base()
		{
		}

		public override bool Initialize()
		{
			if (base.Initialize())
			{
				Caption = "Leafs";
				PlacedBlockType = Blocks.Void;
				// Leaves are solid while they lie as items in the world.
				IsSolid = true;
				// This falling acceleration of -50 is ten times gentler than the chicken's -500,
				// so leaves drift down.
				FallingAcceleration = -50;

				LoadAnimations("Content/Animations/entitiesanimations.achx");
				// Chickens look for Leaf entities to peck and then remove.
				var animation = animations.Find(item => item.Name == "Leaf");
				CurrentAnimation = animation;

				Node.ZOrder = 9999999;
				Node.Scale = 0.8f;
				return true;
			}
			return false;
		}
	}
}
