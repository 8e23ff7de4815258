/*
 * Runs a horizontally scrolling inventory bar for one game entity: it stacks items by type name,
 * rebuilds their on-screen slots and handles taps and swipes to select, use, drop or craft.
 * AddItem, RemoveItem and SelectItem only set flags through UpdateInventory(bool, bool). The
 * per-frame Activity callback picks those flags up at most about once a second and runs the slot
 * rebuild on a thread-pool thread under MC.LockObj. When ShowInv is false the list still tracks
 * stacks and counts, but no UI is built or shown.
 */
using CocosSharp;
using System.Collections.Generic;
using Minecolony.Entities.GameEntities;
using System.Reflection;
using Minecolony.Entities.GameEntities.Tools;
using System.Threading;
using System;
using System.Linq;
using System.Runtime.Remoting;
using Minecolony.Utils;
using Minecolony.Entities.UI;

namespace Minecolony.Entities
{
	/// <summary>
	/// Display objects are marked NonSerialized, so after deserialization Initialize must run again
	/// to rebuild the listener, caption label and slot nodes.
	/// </summary>
	[Serializable]
	public class Inventory
	{
		public bool ShowInv;
		[NonSerialized]
		CCNode node;
		/// <summary>
		/// Lazily recreates the root node, which also covers a deserialized instance where the
		/// field comes back null.
		/// </summary>
		public CCNode Node {
			get {
				if (node == null) {
					node = new CCNode();
				}
				return  node;
			}
		}

		[NonSerialized]
		CCEventListenerTouchAllAtOnce touchListener;
		[NonSerialized]
		CCLabel lblItemCaption;
		[NonSerialized]
		public CCNode ItemsNode;
		/// <summary>
		/// Seconds left before the item caption is hidden; a tap sets it to one second.
		/// </summary>
		float fadeOutTimer = 5;
		int CurrentlySelectedIndex = -1;
		float scrollSpeed = 0;
		public GameEntity Owner;
		public float UsedInventoryTimeout;
		public CraftingUI CraftingUI;
		public StoveUI StoveUI;

		public List<InventoryItem> Items;
		/// <summary>
		/// Starts above the one-second threshold, so the first rebuild request runs on the first
		/// tick instead of waiting.
		/// </summary>
		float updateInventoryTimer = 2f;
		bool updateInventory = false;
		bool reloadInventory = false;
		bool recreateInventory = false;

		public InventoryItem CurrentItem {
			get {
				lock (MC.LockObj) {
					return Items.FirstOrDefault(x => x.IsSelected);
				}
			}
		}

		public Inventory(GameEntity owner)
		{
			Owner = owner;
			lock (MC.LockObj) {
				Items = new List<InventoryItem>();
			}
		}

		public void Initialize()
		{
			if (ShowInv) {
				lblItemCaption = MC.Curr.GetLabel("", 30);
				lblItemCaption.IsAntialiased = true;

				touchListener = new CCEventListenerTouchAllAtOnce();
				touchListener.OnTouchesBegan = HandleTouchesBegan;
				touchListener.OnTouchesMoved = HandleTouchesMoved;
				// Node is read here before the field is used directly below, which guarantees the
				// node exists by then.
				Node.AddEventListener(touchListener);

				ItemsNode = new CCNode();
				node.AddChild(ItemsNode);
				// Creating the crafting menu first lets its tool be inserted at index 0 before the
				// slots are laid out.
				CreateCraftingMenu();
				CreateStoveMenu();
			}

			lock (MC.LockObj) {
				foreach (var i in Items) {
					i.Initialize();
				}
			}

			if (ShowInv) {
				ShowInventory();
				Node.Schedule(Activity);

				// Index 0 is normally the crafting tool, so the first ordinary item, if there is
				// one, starts selected without the double-tap action.
				if (Items.Count > 1) {
					SelectItem(Items[1], false);
				}
			}
		}

		private void CreateCraftingMenu()
		{
			if (ShowInv) {
				CraftingUI = new CraftingUI(this);
				CraftingUI.Node.PositionY -= 274;
				Node.AddChild(CraftingUI.Node);
				CraftingUI.Node.Visible = false;

				if (!Items.Any(x => x.Entity is CraftingTool)) {
					AddItem(new CraftingTool(), 1, 0);
				}
			}
		}

		private void CreateStoveMenu()
		{
			if (ShowInv) {
				StoveUI = new StoveUI(this);
				StoveUI.Node.PositionY -= 274;
				Node.AddChild(StoveUI.Node);
				StoveUI.Node.Visible = false;
			}
		}

		public void ShowInventory()
		{
			if (ShowInv) {
				Node.Visible = true;
				ItemsNode.PositionY = 0f;
				ItemsNode.Visible = true;
			}
		}

		public void HideInventory()
		{
			if (ShowInv) {
				// Slides the bar 150 units down instead of hiding it; ShowInventory moves it back
				// to 0.
				ItemsNode.PositionY = -150f;
			}
		}

		void HandleTouchesMoved(List<CCTouch> touches, CCEvent touchEvent)
		{
			if (ShowInv) {
				try {
					// Only touches in the bottom 140 screen pixels belong to the bar; the
					// horizontal drag becomes the scroll speed, and a downward swipe of more than
					// 5 units reveals the bar.
					if (touches.Count > 0 && touches[0].LocationOnScreen.Y < 140) {
						var delta = touches[0].Delta;
						scrollSpeed = delta.X;
						UsedInventoryTimeout = 0f;

						if (delta.Y < -5) {
							MC.Curr.Tutorial.CompleteStep(TutorialStepName.Inventory);
							ShowInventory();
						}
					}
				} catch (Exception ex) {
					MC.Curr.LogException(ex);
				}
			}
		}

		/// <summary>
		/// Scheduled every frame once Initialize runs with ShowInv set: it drains pending rebuild
		/// requests, ages the caption timer, applies scroll momentum and culls slots.
		/// </summary>
		void Activity(float seconds)
		{
			try {
				UpdateInventory(seconds);
				UsedInventoryTimeout += seconds;

				if (fadeOutTimer > 0) {
					fadeOutTimer -= seconds;
					if (fadeOutTimer < 0) {
						FadeoutCaption();
					}
				}

				ScrollInventory();
				DetermineVisibleItems();
			} catch (Exception ex) {
				MC.Curr.LogException(ex);
			}
		}

		private void ScrollInventory()
		{
			if (Math.Abs(scrollSpeed) > 0) {
				// Slots are 100 units apart with about three visible, so with 7 items the bar can
				// move left until PositionX reaches -400.
				float maxScrollLength = (Items.Count - 3) * 100;
				if (ItemsNode.PositionX > -maxScrollLength && scrollSpeed < 0) {
					ItemsNode.PositionX += scrollSpeed;
				} else if (ItemsNode.PositionX < 0 && scrollSpeed > 0) {
					ItemsNode.PositionX += scrollSpeed;
				}

				// Momentum decays by 10 percent per frame, so a drag speed of 20 becomes 18, then
				// 16.2.
				scrollSpeed *= 0.9f;
			}
		}

		private void DetermineVisibleItems()
		{
			if (ShowInv) {
				lock (MC.LockObj) {
					foreach (var i in Items) {
						if (i != null && i.Entity != null) {
							// Slots whose world X lies beyond 480 are hidden, along with their
							// entity.
							if (i.Entity.Node.PositionX + ItemsNode.PositionWorldspace.X > 480) {
								i.Node.Visible = false;
								i.Entity.Node.Visible = false;
							} else {
								i.Node.Visible = true;
								i.Entity.Node.Visible = true;
							}
						}
					}
				}
			}
		}

		void FadeoutCaption()
		{
			if (ShowInv) {
				if (lblItemCaption != null) {
					lblItemCaption.Visible = false;
				}
			}
		}

		internal void SelectItem(InventoryItem item, bool dropIfDoubleSelect = true)
		{
			if (ShowInv) {
				// Tapping the already selected item consumes one if it can be used on the player,
				// and drops it otherwise.
				if (dropIfDoubleSelect && item.IsSelected) {
					if (item.Entity.CanUse) {
						RemoveItem(item.Entity);
						item.Entity.Use(MC.Curr.World.Player);
						MC.Curr.World.PlayerUI.UpdatePlayerHP();
					} else {
						DropItem(item);
					}
				}
			}

			// Selection still changes when ShowInv is false, so the current item stays meaningful
			// without a UI.
			CurrentlySelectedIndex = item.Index;
			UnselectAll();
			item.IsSelected = true;
			UpdateInventory(false, true);
			if (ShowInv) {
				ShowInventory();
			}
		}

		private void DropItem(InventoryItem item)
		{
			RemoveItem(item.Entity);
			// The dropped entity is a fresh instance made from the stored type name, not the
			// slot's display entity.
			var ge = (GameEntity)Activator.CreateInstance(Assembly.GetExecutingAssembly().GetName().Name, item.ItemType).Unwrap();
			ge.IsInitialized = false;
			ge.Initialize();
			ge.Drop();

			var x = Owner.LocationX;
			var y = Owner.LocationY;

			if (ShowInv) {
				MC.Curr.PlaySound("attaching");
			}
			MC.Curr.World.AddEntity(ge, x, y);
		}

		void HandleTouchesBegan(List<CCTouch> touches, CCEvent touchEvent)
		{
			if (ShowInv) {
				try {
					if (touches.Count > 0 && touches[0].LocationOnScreen.Y < 140) {
						UsedInventoryTimeout = 0f;
						var caption = "";
						var touch = touches[0];
						foreach (var item in Items) {
							if (item.Entity != null && item.Entity.Sprite != null) {
								var itemBoundingBox = item.Entity.Sprite.BoundingBoxTransformedToParent;  
								// Moves the sprite's parent-space box by the entity node offset
								// and then by the bar's world position; the size comes from the
								// world box so scaling is included.
								itemBoundingBox.Origin = itemBoundingBox.Origin + item.Entity.Node.Position;
								itemBoundingBox.Origin = itemBoundingBox.Origin + ItemsNode.PositionWorldspace;
								itemBoundingBox.Size = item.Entity.Sprite.BoundingBoxTransformedToWorld.Size;
								if (itemBoundingBox.ContainsPoint(touch.Location)) {
									MC.Curr.World.Player.ResetDesiredLocation();
									if (item.Entity is CraftingTool) {
										ToggleCraftingMenu();
										break;
									} else {
										SelectItem(item);
										caption = item.Entity.Caption;
										// Places the caption under the tapped slot, using the same
										// 100-unit spacing as the layout.
										lblItemCaption.PositionX = item.Index * 100;
										lblItemCaption.PositionY = -50;
										break;
									}
								}
							}
						}
						// A tap that misses every item still shows an empty caption and restarts
						// the one-second fade.
						lblItemCaption.Text = caption;
						lblItemCaption.Visible = true;
						fadeOutTimer = 1;
					}
				} catch (Exception ex) {
					MC.Curr.LogException(ex);
				}
			}
		}

		private void ToggleCraftingMenu()
		{
			if (ShowInv) {
				CraftingUI.Node.Visible = !CraftingUI.Node.Visible;
				if (CraftingUI.Node.Visible) {
					// Clean runs only when the menu opens.
					CraftingUI.Clean();
				}
			}
		}

		public void ShowStoveMenu(Stove stove)
		{
			if (ShowInv) {
				StoveUI.Node.Visible = true;
				StoveUI.Stove = stove;
				if (StoveUI.Node.Visible) {
					StoveUI.Clean();
				}
				StoveUI.UpdateStove();
			}
		}

		void UnselectAll()
		{
			foreach (var i in Items) {
				i.IsSelected = false;
			}
		}

		public InventoryItem AddItem(GameEntity entity, int count = 1, int index = -1)
		{
			if (count == 0)
				count = 1;
			// Stacks match on the full type name string, so one entry per entity class; the entity
			// passed in is not stored, and the rebuild creates a display instance.
			var itm = Items.FirstOrDefault(x => x.ItemType == entity.GetType().ToString());
			if (itm != null) {
				itm.Count += count;
				if (ShowInv) {
					itm.UpdateLabel();
				}
			} else {
				itm = new InventoryItem();
				itm.ItemType = entity.GetType().ToString();
				itm.Count = count;
				lock (MC.LockObj) {
					if (index > -1) {
						// The index is only honoured for new stacks; an existing stack keeps its
						// place.
						Items.Insert(index, itm);
					} else {
						Items.Add(itm);
					}
				}
			}

			if (ShowInv) {
				UpdateInventory(false, true);
				ShowInventory();
			}

			return itm;
		}

		public int RemoveItem(GameEntity entity, int count = 1)
		{
			// Returns the remaining count, or 0 if no stack matched; a stack of 1 reduced by 2
			// reaches -1, is removed, and is reported as 0.
			var itm = Items.FirstOrDefault(x => x.ItemType == entity.GetType().ToString());
			if (itm != null) {
				itm.Count -= count;
				if (itm.Count <= 0) {
					lock (MC.LockObj) {
						Items.Remove(itm);
					}
					CurrentlySelectedIndex = -1;
					UpdateInventory(true, true);
					itm.Count = 0;
				}
				if (ShowInv) {
					itm.UpdateLabel();
				}
			}
			UpdateInventory(false, true);

			if (itm == null) {
				return 0;
			}

			return itm.Count;
		}

		public void UseCurrentItem()
		{
			InventoryItem itm = CurrentItem;

			if (itm != null && itm.Entity != null && itm.Entity is Tool) {
				var t = (Tool)itm.Entity;
				// When Use returns true, one is consumed: a larger stack hands out a fresh tool by
				// resetting its uses, and a last tool is removed from the world.
				if (t.Use()) {
					if (itm.Count > 1) {
						t.CurrentNumberOfUses = t.MaxNumberOfUses;
					} else {
						MC.Curr.World.RemoveEntity(t);
					}
					RemoveItem(itm.Entity);
				}
				UpdateInventory(false, true);
			}
		}

		/// <summary>
		/// Rebuilds run at most about once a second, however many requests arrive in between.
		/// </summary>
		public void UpdateInventory(float seconds)
		{
			updateInventoryTimer += seconds;
			if (updateInventory && updateInventoryTimer > 1) {
				updateInventoryTimer = 0;
				updateInventory = false;
				UpdateInventory();
			}
		}

		/// <summary>
		/// Only records a request; the last caller's flags win until Activity runs the rebuild.
		/// </summary>
		public void UpdateInventory(bool reload = false, bool recreate = false)
		{
			reloadInventory = reload;
			recreateInventory = recreate;
			updateInventory = true;
		}

		void UpdateInventory()
		{
			// Runs on a thread-pool thread; the item list is read only while MC.LockObj is held.
			ThreadPool.QueueUserWorkItem(o => {
				try {
					if (ShowInv && recreateInventory) {
						ItemsNode.RemoveAllChildren(false);
						lblItemCaption = MC.Curr.GetLabel("", 30);
						lblItemCaption.IsAntialiased = true;
						ItemsNode.AddChild(lblItemCaption);
					}

					var x = 0;
					var y = 0;
					var slotIndex = 0;
					lock (MC.LockObj) {
						foreach (var itm in Items) {
							// Without a recreate request, only items that have no entity yet or
							// sit at X 0 are laid out again.
							if (itm.Entity == null || itm.Entity.Node.PositionX == 0 || recreateInventory) {
								if (itm.Count > 0) {


									if (itm.Entity != null && ShowInv) {
										itm.Entity.Node.RemoveAllChildren();
									}

									if (itm.Entity == null) {
										ObjectHandle handle = Activator.CreateInstance(Assembly.GetExecutingAssembly().GetName().Name, itm.ItemType);
										itm.Entity = (GameEntity)handle.Unwrap();
									}

									itm.Index = slotIndex;
									itm.Entity.IsInventoryItem = true;
									itm.Entity.IsInitialized = false;
									itm.Entity.Initialize();
									itm.Entity.ApplyPhysics = false;
									// Sprites larger than 36 units are centered and scaled to 0.8;
									// smaller ones are enlarged to 1.7.
									if (itm.Entity.Sprite.ContentSize.Width > 36 || itm.Entity.Sprite.ContentSize.Height > 36) {
										itm.Entity.Sprite.AnchorPoint = new CCPoint(.5f, .5f);
										itm.Entity.Sprite.PositionX = 0;
										itm.Entity.Sprite.PositionY = 0;
										itm.Entity.Sprite.Scale = 0.8f;
									} else {
										itm.Entity.Sprite.Scale = 1.7f;
									}

									if (ShowInv) {
										itm.Node.RemoveAllChildren();
										itm.Initialize();
										itm.DrawNode.Clear();
										if (itm.IsSelected) {
											itm.DrawNode.DrawRect(new CCRect(-32, -32, 64, 64), new CCColor4B(10, 10, 10, 60), 2f, new CCColor4B(255, 110, 0, 100));
										} else {
											itm.DrawNode.DrawRect(new CCRect(-32, -32, 64, 64), new CCColor4B(10, 10, 10, 60), 0, new CCColor4B(0, 0, 0, 0));
										}
										ItemsNode.AddChild(itm.Node, 9999);
										itm.Node.PositionX = x;
										itm.Node.PositionY = y;
										itm.UpdateLabel();
										ItemsNode.AddChild(itm.Entity.Node, 99999);
										itm.Entity.Node.PositionX = x;
										itm.Entity.Node.PositionY = y;
										// The count label is scaled by the inverse of the entity
										// node's scale, so it keeps the same on-screen size.
										itm.ItmCountLabel.Scale = 1f / itm.Entity.Node.ScaleX;
										itm.Entity.Node.AddChild(itm.ItmCountLabel, 0);
										if (itm.Entity is Tool) {
											var t = (Tool)itm.Entity;
											if (t.CurrentNumberOfUses < t.MaxNumberOfUses) {
												// The wear bar fills the 64-unit slot by remaining
												// uses; 3 of 12 gives 16 units, which turns it red.
												var width = (float)t.CurrentNumberOfUses / (float)t.MaxNumberOfUses * 64;
												var color = new CCColor4B(0, 200, 0, 150);
												if (width <= 16) {
													color = new CCColor4B(200, 0, 0, 150);
												}
												itm.DrawNode.DrawLine(new CCPoint(-32, -30), new CCPoint(width - 32, -30), 2, color);
											}
										}
										// Slot positions and indices advance only for items drawn
										// in this pass.
										x += 100;
										slotIndex++;
									}
								}
							}
						}
					}
				} catch (Exception ex) {
					MC.Curr.LogException(ex);
				}
			});
		}
	}
}
