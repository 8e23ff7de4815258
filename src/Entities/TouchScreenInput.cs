/*
 * Turns touches, and some key releases, into player input for an owning living entity: its desired
 * location, its facing, jump and action flags, an action point and a zoom level. The touch
 * handlers sit on the owner's node, and the ControllerType option picks between Standard
 * tap-to-act handling and two on-screen D-pads. Activity is scheduled every frame. It clears the
 * D-pad action when the right pad is near its centre, applies any nonzero keyboard zoom and
 * refreshes D-pad visibility. Errors in the touch handlers are logged; errors in Activity are
 * shown.
 */
using System;
using System.Collections.Generic;
using CocosSharp;
using Microsoft.Xna.Framework;
using Minecolony.Entities;
using Minecolony.Entities.Controller;
using Minecolony.Entities.UI;
using Minecolony.Utils;

namespace Minecolony.Entities
{
	public class TouchScreenInput : CCNode
	{
		private CCEventListenerTouchAllAtOnce touchListener;
		private LivingEntity owner;
		/// <summary>
		/// Starts as Dig. The toggle button flips it, and Place makes touches set ActionPoint to
		/// the raw touch location.
		/// </summary>
		public ActionTypes CurrentAction;

		[NonSerialized]
		ImageButton changeAction;

		[NonSerialized]
		public DPad DPadLeft, DPadRight;
		double zooming;


		/// <summary>
		/// Set on a tap above the owner; this class never clears it.
		/// </summary>
		public bool WasJumpPressed { get; set; }
		/// <summary>
		/// In Standard mode it is cleared when touches end. In DPad mode Activity clears it once
		/// the right pad is back near its centre.
		/// </summary>
		public bool WasActionPressed { get; set; }

		/// <summary>
		/// Reset to the origin when a tapped target is out of reach or the right pad is released.
		/// </summary>
		public CCPoint ActionPoint { get; private set; }

		public InventoryItem DigInventoryItem { get; private set; }
		public InventoryItem PlaceInventoryItem { get; private set; }

		/// <summary>
		/// Both zoom paths clamp this to the range GConst.MinZoom to GConst.MaxZoom.
		/// </summary>
		public float CurrentZoom = GConst.InitialZoom;
		/// <summary>
		/// Set only by PinchZoom, to the zoom value just before a pinch changes it.
		/// </summary>
		public float PreviousZoom;
		private float lastActionTime;

		public CCLayer GameplayLayer { get; set; }

		public TouchScreenInput (LivingEntity owner)
		{
			CurrentAction = ActionTypes.Dig;
			this.owner = owner;
			// This listener sits on the owner's node; the field keeps it for Dispose to remove.
			touchListener = new CCEventListenerTouchAllAtOnce {OnTouchesMoved = HandleTouchesMoved, OnTouchesBegan = HandleTouchesBegan, OnTouchesEnded = HandleTouchesEnded};
			owner.Node.AddEventListener(touchListener);

			// This listener and the keyboard listener sit on this node, not on the owner's.
			var controllerListener = new CCEventListenerTouchAllAtOnce { OnTouchesBegan = HandleTouchesBeganForController };
			AddEventListener(controllerListener);

			CCEventListenerKeyboard keyboardListener = new CCEventListenerKeyboard();
			keyboardListener.OnKeyPressed = HandleKeyPressed;
			keyboardListener.OnKeyReleased = HandleKeyReleased;
			AddEventListener (keyboardListener);

			changeAction = new ImageButton ("digAction.png", 64, 64, false, true);
			changeAction.Node.PositionX = 520;
			changeAction.Node.PositionY = 280;
			changeAction.Click += ChangeAction_Click;
			AddChild(changeAction.Node);

			DPadLeft = new DPad("dPad.png", 64);
			DPadLeft.KeyboardControlled = false;
			DPadLeft.Node.PositionX = 48;
			DPadLeft.Node.PositionY = 64;
			AddChild(DPadLeft.Node);
			// Both pads are always created; only their visibility follows the controller option,
			// and DetermineDPadVisibility updates it every frame.
			DPadLeft.Node.Visible	 = MC.Curr.Options.ControllerType == ControllerType.DPad;

			DPadRight = new DPad("dPad.png", 64);
			DPadRight.KeyboardControlled = false;
			DPadRight.Node.PositionX = 488;
			DPadRight.Node.PositionY = 64;
			AddChild(DPadRight.Node);
			DPadRight.Node.Visible = MC.Curr.Options.ControllerType == ControllerType.DPad;
			// Runs Activity every frame for as long as this node is scheduled.
			Schedule (Activity);
		}

		private void HandleTouchesEnded (List<CCTouch> touches, CCEvent e)
		{
			if (MC.Curr.Options.ControllerType == ControllerType.Standard) {
				WasActionPressed = false;
			}
		}

		private void ChangeAction_Click (object sender, EventArgs e)
		{
			ChangeAction ();
		}


		/// <summary>
		/// Clears the owner's desired location so a pending move does not carry over into the new
		/// mode, then swaps the button sprite and redraws it.
		/// </summary>
		private void ChangeAction ()
		{
			owner.ResetDesiredLocation ();
			if (CurrentAction == ActionTypes.Dig) {
				CurrentAction = ActionTypes.Place;
				changeAction.SpriteFileName = "placeAction.png";
				changeAction.Draw ();
			} else {
				CurrentAction = ActionTypes.Dig;
				changeAction.SpriteFileName = "digAction.png";
				changeAction.Draw ();
			}
		}

		public void Activity (float seconds)
		{
			try {
				lastActionTime += seconds;
				if (MC.Curr.Options.ControllerType == ControllerType.DPad) {
					// For example, ratios of 20 and -10 both lie under 25, so the action ends and
					// the point returns to the origin.
					if (Math.Abs (DPadRight.HorizontalRatio) < 25 && Math.Abs (DPadRight.VerticalRatio) < 25) {
						ActionPoint = new CCPoint (0, 0);
						WasActionPressed = false;
					}
				}

				if (zooming != 0) {
					ZoomBy (zooming);
				}

				DetermineDPadVisibility();
			} catch (Exception e) {
				MC.Curr.ShowException (e);
			}
		}

		private void DetermineDPadVisibility ()
		{
			// D-pads show only in DPad mode and are hidden while the crafting or stove window is
			// open.
			var showDpads = MC.Curr.Options.ControllerType == ControllerType.DPad && !MC.Curr.World.Inventory.CraftingUI.Node.Visible && !MC.Curr.World.Inventory.StoveUI.Node.Visible;
			DPadLeft.Node.Visible = showDpads;
			DPadRight.Node.Visible = showDpads;
		}



		private void HandleTouchesBegan (List<CCTouch> touches, CCEvent touchEvent)
		{
			try {
				// Ignores the touch while crafting or stove UI is open, while the inventory
				// timeout is below 1, or when the first touch lies at screen X above 1000 and Y
				// below 160.
				if (MC.Curr.World.Inventory.CraftingUI.Node.Visible || MC.Curr.World.Inventory.StoveUI.Node.Visible || MC.Curr.World.Inventory.UsedInventoryTimeout < 1 ||  (touches[0].LocationOnScreen.X > 1000 && touches [0].LocationOnScreen.Y < 160)) {
					return;
				}


				if (MC.Curr.Options.ControllerType == ControllerType.Standard) {
					owner.DesiredLocation = touches[0].Location;

					if (touches[0].Location.X > owner.Node.Position.X) {
						owner.CurrentFacingDir = Direction.Right;
					} else {
						owner.CurrentFacingDir = Direction.Left;
					}
					// A jump needs WasActionPressed to be false from the previous touch, a target
					// above the owner by more than MinJumpDistance, and no destroyable tile at
					// that spot.
					if (owner.DesiredLocationSet ()) {
						var dy = owner.DesiredLocation.Y - owner.Node.Position.Y;
						var dx = owner.DesiredLocation.X - owner.Node.Position.X;
						if (WasActionPressed == false) {
						if (owner.DesiredLocation.Y > owner.Node.PositionY && Math.Abs (dy) > GConst.MinJumpDistance) {
							var loc = new Location (owner.DesiredLocation);
							var tile = MC.Curr.World.GetTile (loc.X, loc.Y);
							if (tile == null || (tile != null && !tile.IsDestroyable)) {
								WasJumpPressed = true;
								MC.Curr.Tutorial.CompleteStep (TutorialStepName.Jumping);
							}
						}

						}
						// Both axes must be within ActionMaxRange. For example, dx 10 and dy 200
						// fails when the range is smaller than 200, and the action clears.
						if (Math.Abs (dy) < GConst.ActionMaxRange && Math.Abs (dx) < GConst.ActionMaxRange) {
							ActionPoint = owner.DesiredLocation;
							WasActionPressed = true;
							var loc = new Location (ActionPoint);
							var tile = MC.Curr.World.GetTile (loc.X, loc.Y);
							var positionAbove = new CCPoint (owner.Node.Position.X, owner.Node.Position.Y + GConst.TileHeight);
							// Reach is tested from the owner's position and from one tile above
							// it. When neither reaches, the point resets but WasActionPressed
							// stays true.
							if (owner.CanReach (owner.Node.Position, loc) || owner.CanReach (positionAbove, loc)) {
								if (tile != null) {
									tile.Highlight ();
								}

							} else {
								ActionPoint = new CCPoint (0, 0);
							}

						} else {
							WasActionPressed = false;
						}

					}
				}
				if (MC.Curr.Options.ControllerType == ControllerType.DPad) {
					if (DPadRight.IsHolding || CurrentAction == ActionTypes.Place) {
						WasActionPressed = true;
						SetActionPoint ();
					}

				}
				// In Place mode this overrides whatever point was chosen above, for either
				// controller type.
				if (CurrentAction == ActionTypes.Place) {
					ActionPoint = touches[0].Location;
				}
			} catch (Exception e) {
				MC.Curr.LogException (e);
			}
		}



		/// <summary>
		/// For example, VerticalRatio 80 gives the row above and HorizontalRatio 0 gives the tile
		/// to the right. Vertical ratios from -66 to 66 keep the owner's row.
		/// </summary>
		private void SetActionPoint ()
		{
			float x = 0;
			float y = 0;
			if (DPadRight.VerticalRatio > 66) {
				y = owner.Node.PositionY + GConst.TileHeight;
			} else if (DPadRight.VerticalRatio < -66) {
				y = owner.Node.PositionY - GConst.TileHeight;
			} else {
				y = owner.Node.PositionY;
			}

			if (DPadRight.HorizontalRatio < 0) {
				x = owner.Node.PositionX - GConst.TileWidth;
			} else {
				x = owner.Node.PositionX + GConst.TileWidth;
			}
			ActionPoint = new CCPoint (x, y);
		}

		private void PinchZoom (List<CCTouch> touches)
		{
			if (touches.Count == 2) {
				PreviousZoom = CurrentZoom;
				CCTouch touch1 = touches [0];
				CCTouch touch2 = touches [1];
				CCPoint firstLocation = touch1.LocationOnScreen;
				CCPoint secondLocation = touch2.LocationOnScreen;

				CCPoint prevFirstLocation = touch1.PreviousLocationOnScreen;
				CCPoint prevSecondLocation = touch2.PreviousLocationOnScreen;


				// Distance between the two fingers now and one move earlier.
				double dist = (Math.Sqrt (Math.Pow (firstLocation.X - secondLocation.X, 2) + Math.Pow (firstLocation.Y - secondLocation.Y, 2)));
				double prevDist = Math.Sqrt (Math.Pow (prevFirstLocation.X - prevSecondLocation.X, 2) + Math.Pow (prevFirstLocation.Y - prevSecondLocation.Y, 2));
				// For example, fingers going from 200 to 180 apart give a delta of 20 and add 25
				// to CurrentZoom. Spreading them apart gives a negative delta.
				double delta = prevDist - dist;

				if (delta > 0) {
					MC.Curr.Tutorial.CompleteStep (TutorialStepName.Zooming);
					CurrentZoom += (float)(delta * 1.25f);
				} else {
					MC.Curr.Tutorial.CompleteStep (TutorialStepName.Zooming);
					CurrentZoom += (float)(delta * 1.25f);
				}

				if (CurrentZoom < GConst.MinZoom) {
					CurrentZoom = GConst.MinZoom;
				}

				if (CurrentZoom > GConst.MaxZoom) {
					CurrentZoom = GConst.MaxZoom;
				}
				// The camera is recentred after every zoom change so the new zoom takes effect
				// around the player.
				GameController.Scene.CenterCameraAroundPlayer ();
			}
		}
		/// <summary>
		/// Each call adds 1.25 times the factor to CurrentZoom and clamps it. Activity calls it
		/// every frame while zooming is nonzero.
		/// </summary>
		private void ZoomBy (double zoomFactor)
		{
			MC.Curr.Tutorial.CompleteStep (TutorialStepName.Zooming);
			CurrentZoom += (float)(zoomFactor * 1.25f);

			if (CurrentZoom < GConst.MinZoom) {
				CurrentZoom = GConst.MinZoom;
			}

			if (CurrentZoom > GConst.MaxZoom) {
				CurrentZoom = GConst.MaxZoom;
			}
			Minecolony.GameController.Scene.CenterCameraAroundPlayer ();
		}

		private void HandleKeyPressed (CCEventKeyboard keyEvent)
		{
		}

		private void HandleKeyReleased (CCEventKeyboard keyEvent)
		{
			// Releasing a movement key zeroes the left pad axis it drives. A and D both zero the
			// horizontal axis, and Space, W and S zero the vertical one.
			switch (keyEvent.Keys) {
			case CCKeys.A:
				DPadLeft.HorizontalRatio = 0;
				break;
			case CCKeys.D:
				DPadLeft.HorizontalRatio = 0;
				break;
			case CCKeys.Space:
			case CCKeys.W:
				DPadLeft.VerticalRatio = 0;
				break;
			case CCKeys.S:
				DPadLeft.VerticalRatio = 0;
				break;
			case CCKeys.Add:
			case CCKeys.OemPlus:
				zooming = 0;
				break;
			case CCKeys.Subtract:
			case CCKeys.OemMinus:
				zooming = 0;
				break;
			}
		}

		private void HandleTouchesBeganForController (List<CCTouch> touches, CCEvent touchEvent)
		{
			if (!GameController.Scene.GamePlaying)return;
		}

		private void HandleTouchesMoved (List<CCTouch> touches, CCEvent touchEvent)
		{
			if (!GameController.Scene.GamePlaying)return;
			try {
				if (MC.Curr.Options.ControllerType == ControllerType.Standard) {
						PinchZoom (touches);

				} else if (MC.Curr.Options.ControllerType == ControllerType.DPad) {
					// In DPad mode, pinching is ignored while either pad is held, so pad drags do
					// not zoom.
					if (!DPadLeft.IsHolding && !DPadRight.IsHolding) {
						PinchZoom (touches);
					}
				}
				if (MC.Curr.Options.ControllerType == ControllerType.DPad) {
					// Facing follows the pad's horizontal sign, and a ratio of exactly 0 counts as
					// left. A raytraced tile along the pad vector becomes the action point;
					// without one, the adjacent tile from SetActionPoint is used.
					if (Math.Abs (DPadRight.HorizontalRatio) > 25 || Math.Abs (DPadRight.VerticalRatio) > 25) {
						if (DPadRight.HorizontalRatio > 0) {
							owner.CurrentFacingDir = Direction.Right;
						} else {
							owner.CurrentFacingDir = Direction.Left;
						}
						WasActionPressed = true;
						var tile = owner.GetRaytracedTile (new CCPoint (0, 0), DPadRight.Vector);
						if (tile != null) {
								if (tile != null) {
									ActionPoint = tile.Node.Position;
									tile.Highlight();
								}
						} else {
							SetActionPoint ();
						}

					}

				}
				// Same screen guard as in HandleTouchesBegan, applied only after zoom and D-pad
				// handling have run.
				if (MC.Curr.World.Inventory.CraftingUI.Node.Visible || MC.Curr.World.Inventory.StoveUI.Node.Visible || MC.Curr.World.Inventory.UsedInventoryTimeout < 1 || (touches[0].LocationOnScreen.X > 1000 && touches [0].LocationOnScreen.Y < 160)) {
					return;
				}
				if (CurrentAction == ActionTypes.Dig && MC.Curr.Options.ControllerType == ControllerType.Standard) {
					// Dragging moves the target only while no action is pressed, so a drag during
					// digging does not move the owner.
					if (!WasActionPressed) {
						owner.DesiredLocation = touches[0].Location;
					}

					if (touches[0].Location.X > owner.Node.Position.X) {
						owner.CurrentFacingDir = Direction.Right;
					} else {
						owner.CurrentFacingDir = Direction.Left;
					}
				}
			} catch (Exception e) {
				MC.Curr.LogException (e);
			}
		}

		protected override void Dispose (bool disposing)
		{
			base.Dispose (disposing);
			// Removes the listener this object put on the owner's node.
			owner.Node.RemoveEventListener(touchListener);
		}
	}
}
