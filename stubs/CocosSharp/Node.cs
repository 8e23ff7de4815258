// Stand-in for the CocosSharp engine's node tree, scheduler, actions and event listeners (not the
// real engine). Nothing is drawn; the tree, positions, scheduling and touch delivery are real.
using System;
using System.Collections.Generic;

namespace CocosSharp
{
	public class CCNode : IDisposable
	{
		public const int TagInvalid = -1;

		readonly List<CCNode> children = new List<CCNode>();
		readonly List<CCAction> actions = new List<CCAction>();
		CCPoint position;
		CCSize contentSize;

		public CCNode()
		{
			Tag = TagInvalid;
			Visible = true;
			ScaleX = 1;
			ScaleY = 1;
			Opacity = 255;
			Color = CCColor3B.White;
		}

		public CCNode(CCSize contentSize) : this()
		{
			ContentSize = contentSize;
		}

		#region Tree

		public CCNode Parent { get; private set; }
		public List<CCNode> Children { get { return children; } }
		public int ChildrenCount { get { return children.Count; } }
		public int Tag { get; set; }
		public string Name { get; set; }
		public int ZOrder { get; set; }

		public void AddChild(CCNode child)
		{
			AddChild(child, child.ZOrder, child.Tag);
		}

		public void AddChild(CCNode child, int zOrder)
		{
			AddChild(child, zOrder, child.Tag);
		}

		/// <summary>
		/// A child keeps its place in an earlier parent's list, as the engine's release build does;
		/// its Parent becomes this node. Adding a child that is already here only re-sorts it.
		/// </summary>
		public virtual void AddChild(CCNode child, int zOrder, int tag)
		{
			if (child == null || child == this)
			{
				return;
			}
			children.Remove(child);
			child.ZOrder = zOrder;
			child.Tag = tag;
			child.Parent = this;
			// Kept sorted by z-order, later additions after equal ones (the drawing order).
			int i = children.Count;
			while (i > 0 && children[i - 1].ZOrder > zOrder)
			{
				i--;
			}
			children.Insert(i, child);
		}

		public void RemoveChild(CCNode child, bool cleanup = true)
		{
			if (child != null && children.Remove(child))
			{
				if (child.Parent == this)
				{
					child.Parent = null;
				}
				if (cleanup)
				{
					child.Cleanup();
				}
			}
		}

		public void RemoveAllChildren(bool cleanup = true)
		{
			foreach (var child in children.ToArray())
			{
				RemoveChild(child, cleanup);
			}
		}

		public void RemoveFromParent(bool cleanup = true)
		{
			if (Parent != null)
			{
				Parent.RemoveChild(this, cleanup);
			}
		}

		public virtual void Cleanup()
		{
			StopAllActions();
			UnscheduleAll();
			foreach (var child in children.ToArray())
			{
				child.Cleanup();
			}
		}

		public void Dispose()
		{
			Dispose(true);
			GC.SuppressFinalize(this);
		}

		protected virtual void Dispose(bool disposing)
		{
			if (disposing)
			{
				Cleanup();
				CCEventDispatcher.RemoveAll(this);
			}
		}

		/// <summary>The scene at the root of this node's tree, if any.</summary>
		public CCScene Scene
		{
			get
			{
				CCNode n = this;
				while (n.Parent != null)
				{
					n = n.Parent;
				}
				return n as CCScene;
			}
		}

		/// <summary>The nearest layer above (or at) this node.</summary>
		public CCLayer Layer
		{
			get
			{
				for (CCNode n = this; n != null; n = n.Parent)
				{
					if (n is CCLayer)
					{
						return (CCLayer)n;
					}
				}
				return null;
			}
		}

		/// <summary>
		/// This does nothing here. In CocosSharp, Visit draws the node and visits its children.
		/// </summary>
		public virtual void Visit()
		{
		}

		#endregion

		#region Geometry

		public virtual CCPoint Position { get { return position; } set { position = value; } }
		public float PositionX { get { return Position.X; } set { Position = new CCPoint(value, Position.Y); } }
		public float PositionY { get { return Position.Y; } set { Position = new CCPoint(Position.X, value); } }
		public float ScaleX { get; set; }
		public float ScaleY { get; set; }
		public float Scale { get { return ScaleX; } set { ScaleX = value; ScaleY = value; } }
		public float Rotation { get; set; }
		public CCPoint AnchorPoint { get; set; }
		public bool IgnoreAnchorPointForPosition { get; set; }
		public virtual CCSize ContentSize { get { return contentSize; } set { contentSize = value; } }
		public bool Visible { get; set; }
		public virtual byte Opacity { get; set; }
		public virtual CCColor3B Color { get; set; }

		CCPoint AnchorInPoints
		{
			get
			{
				return IgnoreAnchorPointForPosition ? CCPoint.Zero
					: new CCPoint(AnchorPoint.X * ContentSize.Width, AnchorPoint.Y * ContentSize.Height);
			}
		}

		/// <summary>Turns a point of this node's own space into its parent's space.</summary>
		public CCPoint ConvertToParentspace(CCPoint p)
		{
			var a = AnchorInPoints;
			// This conversion ignores Rotation, unlike CocosSharp, whose node transform also
			// rotates the point.
			return new CCPoint(Position.X + (p.X - a.X) * ScaleX, Position.Y + (p.Y - a.Y) * ScaleY);
		}

		/// <summary>A point of this node's space in the space of its layer (its world).</summary>
		public CCPoint ConvertToWorldspace(CCPoint p)
		{
			for (CCNode n = this; n != null && !(n is CCLayer); n = n.Parent)
			{
				p = n.ConvertToParentspace(p);
			}
			return p;
		}

		public CCPoint PositionWorldspace
		{
			get { return Parent == null ? Position : Parent.ConvertToWorldspace(Position); }
		}

		public CCRect BoundingBox
		{
			get
			{
				var a = AnchorInPoints;
				return new CCRect(Position.X - a.X * ScaleX, Position.Y - a.Y * ScaleY,
					ContentSize.Width * ScaleX, ContentSize.Height * ScaleY);
			}
		}

		/// <summary>
		/// This is the same box as BoundingBox, with no rotation applied, unlike CocosSharp, which
		/// transforms the box into the parent's space.
		/// </summary>
		public CCRect BoundingBoxTransformedToParent { get { return BoundingBox; } }

		public CCRect BoundingBoxTransformedToWorld
		{
			get
			{
				var lowerLeft = ConvertToWorldspace(CCPoint.Zero);
				var upperRight = ConvertToWorldspace(new CCPoint(ContentSize.Width, ContentSize.Height));
				return new CCRect(Math.Min(lowerLeft.X, upperRight.X), Math.Min(lowerLeft.Y, upperRight.Y),
					Math.Abs(upperRight.X - lowerLeft.X), Math.Abs(upperRight.Y - lowerLeft.Y));
			}
		}

		public CCCamera Camera
		{
			get
			{
				var layer = Layer;
				return layer != null ? layer.Camera : null;
			}
			set
			{
				var layer = Layer;
				if (layer != null)
				{
					layer.Camera = value;
				}
			}
		}

		#endregion

		#region Scheduling and actions

		public void Schedule(Action<float> selector)
		{
			Schedule(selector, 0);
		}

		/// <summary>Scheduling a callback again only updates its interval.</summary>
		public void Schedule(Action<float> selector, float interval)
		{
			CCScheduler.Schedule(this, selector, interval);
		}

		public void Unschedule(Action<float> selector)
		{
			CCScheduler.Unschedule(this, selector);
		}

		public void UnscheduleAll()
		{
			CCScheduler.UnscheduleAll(this);
		}

		public void RunAction(CCAction action)
		{
			if (action != null)
			{
				// The action is only stored and never stepped, so it has no effect on the node,
				// unlike CocosSharp, which runs it every frame.
				actions.Add(action);
			}
		}

		public void StopAllActions()
		{
			actions.Clear();
		}

		public int NumberOfRunningActions { get { return actions.Count; } }

		#endregion

		#region Events

		public void AddEventListener(CCEventListener listener)
		{
			CCEventDispatcher.Add(this, listener);
		}

		public void RemoveEventListener(CCEventListener listener)
		{
			CCEventDispatcher.Remove(listener);
		}

		public void RemoveAllListeners()
		{
			CCEventDispatcher.RemoveAll(this);
		}

		#endregion
	}

	/// <summary>Runs the scheduled callbacks of the nodes that are in the running scene.</summary>
	public static class CCScheduler
	{
		class Entry
		{
			public CCNode Node;
			public Action<float> Selector;
			public float Interval;
			public float Elapsed;
		}

		static readonly List<Entry> entries = new List<Entry>();

		internal static void Schedule(CCNode node, Action<float> selector, float interval)
		{
			lock (entries)
			{
				var e = entries.Find(x => x.Node == node && x.Selector.Equals(selector));
				if (e != null)
				{
					e.Interval = interval;
					return;
				}
				entries.Add(new Entry { Node = node, Selector = selector, Interval = interval });
			}
		}

		internal static void Unschedule(CCNode node, Action<float> selector)
		{
			lock (entries)
			{
				entries.RemoveAll(x => x.Node == node && x.Selector.Equals(selector));
			}
		}

		internal static void UnscheduleAll(CCNode node)
		{
			lock (entries)
			{
				entries.RemoveAll(x => x.Node == node);
			}
		}

		internal static void Update(CCScene runningScene, float dt)
		{
			Entry[] snapshot;
			lock (entries)
			{
				snapshot = entries.ToArray();
			}
			foreach (var e in snapshot)
			{
				if (e.Node.Scene != runningScene)
				{
					continue;
				}
				if (e.Interval <= 0)
				{
					e.Selector(dt);
					continue;
				}
				e.Elapsed += dt;
				if (e.Elapsed >= e.Interval)
				{
					var elapsed = e.Elapsed;
					e.Elapsed = 0;
					e.Selector(elapsed);
				}
			}
		}
	}

	public abstract class CCAction
	{
	}

	public class CCAnimate : CCAction
	{
		/// <summary>
		/// The animation is ignored here. In CocosSharp this action changes the sprite's frames
		/// over time.
		/// </summary>
		public CCAnimate(CCAnimation animation)
		{
		}
	}

	public class CCRepeatForever : CCAction
	{
		/// <summary>
		/// The wrapped action is ignored here. In CocosSharp it is repeated without end.
		/// </summary>
		public CCRepeatForever(CCAction action)
		{
		}
	}

	public class CCAnimation
	{
		public List<CCSpriteFrame> Frames { get; } = new List<CCSpriteFrame>();
		public float DelayPerUnit { get; set; }

		public void AddSpriteFrame(CCSpriteFrame frame)
		{
			Frames.Add(frame);
		}
	}
}
