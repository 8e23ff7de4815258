using Minecolony.ContentRuntime.Animations;
using Minecolony.Entities;
using Minecolony.Utils;
using Microsoft.Xna.Framework;
using System;
using CocosSharp;

namespace Minecolony.Entities.GameEntities
{
	/// <summary>
	/// This class describes simple blocks of matter, like DirtBlock, that can be taken by the player
	/// and placed somewhere else
	/// </summary>
	[Serializable]
	public class GoldenNugget : PhysicsEntity
	{
		public GoldenNugget() : base()
		{
		}

		public override bool Initialize()
		{
			if (base.Initialize())
			{
				Caption = "Golden nugget";
				// Smelting a nugget gives a golden ingot for 25 energy. The type is stored by its
				// full name string.
				TransformedEntityType = typeof(GoldenIngot).ToString();
				TransformEnergyLevel = 25;
				// Void means a nugget cannot become a terrain block.
				PlacedBlockType = Blocks.Void;
				IsSolid = true;

				// The nugget gives off a gold-coloured light with intensity 255.
				LightEmitting = new Light(new CCColor3B(255, 216, 0), 255);

				LoadAnimations("Content/Animations/entitiesanimations.achx");
				// If no animation is named "GoldenNugget", CurrentAnimation is left null.
				var animation = animations.Find(item => item.Name == "GoldenNugget");
				CurrentAnimation = animation;

				Node.ZOrder = 9999999;
				Node.Scale = 0.8f;
				return true;
			}
			return false;
		}
	}
}
