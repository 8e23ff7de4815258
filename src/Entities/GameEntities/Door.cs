using CocosSharp;
using Minecolony.Utils;
using System;

namespace Minecolony.Entities.GameEntities
{
	/// <summary>
	/// This class describes simple blocks of matter, like DirtBlock, that can be taken by the player
	/// and placed somewhere else
	/// </summary>
	[Serializable]
	public class Door : PhysicsEntity
	{
		private ContentRuntime.Animations.Animation doorOpened;
		private ContentRuntime.Animations.Animation doorClosed;
		private DateTime lastTimeToggled = DateTime.Now;
		
		public Door() : base()
		{
			// One hit point, so a single hit removes the door.
			InitialHP = 1;
			HP = InitialHP;

			// Animations are loaded in the constructor, because UpdatePosition compares
			// CurrentAnimation against both door states.
			LoadAnimations("Content/Animations/entitiesanimations.achx");
			doorOpened = animations.Find(item => item.Name == "DoorOpened");
			doorClosed = animations.Find(item => item.Name == "DoorClosed");
			CurrentAnimation = doorOpened;
		}

		public override bool Initialize()
		{
			if (base.Initialize())
			{
				IsAttachable = true;
				// A door can be turned into a coal ingot for 10 energy.
				TransformedEntityType = typeof(CoalIngot).ToString();
				TransformEnergyLevel = 10;
				Caption = "Door";

				Node.ZOrder = 9999999;
				Node.Scale = 1f;
				return true;
			}
			return false;
		}

		internal override bool Attach(Tile tile, Direction direction, bool playSound = true)
		{
			// A door needs an empty tile; a null tile or one already holding entities is refused.
			if (tile != null && tile.Entities.Count == 0) {
				var worldX = tile.worldX;
				var worldY = tile.worldY;

				// Check for solid floor and ceiling for attaching the door
				var floorTile = MC.Curr.World.GetTile(worldX, worldY - 1);
				// The door is two tiles tall. It needs solid ground at y-1, free space at y and
				// y+1, and a solid block at y+2 above it.
				if (floorTile != null && floorTile.IsSolid) {
					var ceilingTile = MC.Curr.World.GetTile(worldX, worldY + 2);
					var upperDoorTile = MC.Curr.World.GetTile(worldX, worldY + 1);
					var tileOnDestination = MC.Curr.World.GetTile(worldX, worldY);
					if (upperDoorTile == null || !upperDoorTile.IsSolid) {
						if (tileOnDestination == null || !tileOnDestination.IsSolid) {
							if (ceilingTile != null && ceilingTile.IsSolid) {
								var door = new Door();
								base.Attach(tile, direction, playSound);

								Direction = direction;
								// Direction must be set before UpdatePosition, which uses it to
								// choose the sprite offset and whether to flip the sprite.
								UpdatePosition();

								// A door always starts open once it is placed.
								Open();
								return true;
							}
						}
					}
				}
			}
			return false;
		}
		
		public override void UpdatePosition()
		{
			// Inventory items and doors without a sprite are not positioned in the world.
			if (IsInventoryItem || Sprite == null)
			{
				return;
			}

			// A closed door shifts 12 px toward its side and an open one 32 px. Facing right adds
			// the offset, facing left subtracts it.
			if (CurrentAnimation == doorClosed)
			{
				if (Direction == Direction.Right)
				{
					SpritePositionX = 12f;
				}
				else {
					SpritePositionX = -12f;
				}
			}
			else if (CurrentAnimation == doorOpened)
			{

				if (Direction == Direction.Right)
				{
					SpritePositionX = 32f;
				}
				else {
					SpritePositionX = -32f;
				}
			}

			if (Direction == Direction.Left)
			{
				// Mirrored whatever it was before, so every call leaves a left-facing sprite
				// mirrored.
				Sprite.ScaleX = -Math.Abs(Sprite.ScaleX);
			}
			
			SpritePositionY = 16f;

			base.UpdatePosition();
		}

		public override void Detatch(Tile tileToDetatch)
		{
			base.Detatch(tileToDetatch);
			// A detached door is opened, which makes it non-solid and rebuilds the chunk
			// colliders.
			Open();
		}

		/// <summary>
		/// Open means that the player or others can go through
		/// </summary>
		public void Open()
		{
			var currentWorld = MC.Curr.World;
			if (currentWorld != null) {
				var chunk = currentWorld.GetChunkAt(LocationX);
				// IsSolid has to change before UpdateCollisions, or the chunk keeps the old
				// collider.
				IsSolid = false;
				if (chunk != null)
				{
					// On next chunk recalculation this door will have inactive collider, so players can pass
					chunk.UpdateCollisions();
				}
				CurrentAnimation = doorOpened;
				UpdatePosition();
				MC.Curr.PlaySound("door-open", 1f);
				// Clearing this flag lets the new door animation play again.
				singleAnimationPerformed = false;
			}
		}

		/// <summary>
		/// Close means that players or others can't go through
		/// </summary>
		public void Close()
		{
			var currentWorld = MC.Curr.World;
			if (currentWorld != null)
			{
				var chunk = currentWorld.GetChunkAt(LocationX);
				IsSolid = true;
				if (chunk != null)
				{
					// The chunk colliders are rebuilt so the now-solid door blocks movement.
					chunk.UpdateCollisions();
				}
				CurrentAnimation = doorClosed;
				UpdatePosition();
				MC.Curr.PlaySound("door-close", 1f);
				singleAnimationPerformed = false;
			}
		}

		/// <summary>
		/// Enables the player to input a key that toggles the open/close state of the door
		/// Toggles the state of the door at most each second
		/// </summary>
		internal void Toggle()
		{
			// Toggles are at least one second apart. Calls within that window are ignored and do
			// not restart the timer.
			if ((DateTime.Now - lastTimeToggled).TotalSeconds > 1)
			{
				lastTimeToggled = DateTime.Now;
				// The state comes from the current animation, so a door in neither animation is
				// not toggled.
				if (CurrentAnimation == doorClosed)
				{
					Open();
				}
				else if (CurrentAnimation == doorOpened)
				{
					Close();
				}
			}
		}
	}
}
