/*
 * Places a non-solid ladder either against a background tile or on the side of a solid tile, and
 * picks a front or side clip to match the mount.
 */
using CocosSharp;
using Microsoft.Xna.Framework;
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
	public class Ladder : PhysicsEntity
	{
		ContentRuntime.Animations.Animation ladderSide;

		public Ladder() : base()
		{
			InitialHP = 1;
			HP = InitialHP;
		}

		public override bool Initialize()
		{
			if (base.Initialize())
			{
				IsAttachable = true;
				Caption = "Ladder";
				PlacedBlockType = Blocks.Void;
				IsSolid = false;

				LoadAnimations("Content/Animations/entitiesanimations.achx");
				var animation = animations.Find(item => item.Name == "Ladder");
				ladderSide = animations.Find(item => item.Name == "LadderSide");
				CurrentAnimation = animation;
				

				// One digit above the 9999999 used by other items, so the ladder draws over them.
				Node.ZOrder = 99999999;
				Node.Scale = 1f;
				return true;
			}
			return false;
		}

		internal override bool Attach(Tile tile, Direction direction, bool playSound = true)
		{
			// Only an empty, attachable tile is accepted. Background tiles force Direction.Center;
			// a solid tile needs a left or right direction, so a centered request there fails.
			if (tile != null && tile.Entities.Count == 0 && tile.IsAttachable)
			{
				if (tile.IsBackground)
				{
					Direction = Direction.Center;
					return base.Attach(tile, playSound);
				}
				else if (tile.IsSolid && direction != Direction.Center)
				{
					base.Attach(tile, direction, playSound);
					return true;
				}
			}
			return false;
		}

		public override void UpdatePosition()
		{
			if (IsInventoryItem || Sprite == null)
			{
				return;
			}

			// Side mounts switch to the side clip shifted 22 units toward that side; a centered
			// ladder keeps its front clip and previous sprite X.
			if (Direction == Direction.Left)
			{
				CurrentAnimation = ladderSide;
				SpritePositionX = -22;
			}
			else if (Direction == Direction.Right)
			{
				CurrentAnimation = ladderSide;
				SpritePositionX = 22;
			}

			Sprite.PositionX = SpritePositionX;
		}
	}
}
