// Stand-in for the CocosSharp engine's view, director, scenes, layers, cameras and input events
// (not the real engine). The host calls Tick and SendTouches; nothing is rendered.
using System;
using System.Collections.Generic;

namespace CocosSharp
{
	/// <summary>The Android view the game draws into.</summary>
	public class CCGameView : Android.Views.View
	{
		public CCGameView(Android.Content.Context context) : base(context)
		{
			Director = new CCDirector(this);
			ViewSize = new CCSizeI(1280, 720);
			DesignResolution = new CCSizeI(600, 360);
		}

		public CCDirector Director { get; private set; }
		public CCSizeI DesignResolution { get; set; }
		public CCViewResolutionPolicy ResolutionPolicy { get; set; }

		/// <summary>The device pixels of the view.</summary>
		public CCSizeI ViewSize { get; set; }

		public event EventHandler ViewCreated;

		/// <summary>Called by the host once the view exists, as Android does.</summary>
		public void RaiseViewCreated()
		{
			var handler = ViewCreated;
			if (handler != null)
			{
				handler(this, EventArgs.Empty);
			}
		}

		/// <summary>One frame: runs the scheduled callbacks of the running scene.</summary>
		public void Tick(float seconds)
		{
			Director.Tick(seconds);
		}

		/// <summary>The visible design size for the policy (FixedHeight keeps the height).</summary>
		public CCSize VisibleDesignSize
		{
			get
			{
				float w = DesignResolution.Width, h = DesignResolution.Height;
				if (ResolutionPolicy == CCViewResolutionPolicy.FixedHeight)
				{
					w = ViewSize.Width * h / ViewSize.Height;
				}
				else if (ResolutionPolicy == CCViewResolutionPolicy.FixedWidth)
				{
					h = ViewSize.Height * w / ViewSize.Width;
				}
				return new CCSize(w, h);
			}
		}

		/// <summary>Delivers touches in device pixels (origin top-left) to the running scene.</summary>
		public void SendTouches(CCTouchPhase phase, List<CCTouch> touches)
		{
			if (Director.RunningScene != null)
			{
				CCEventDispatcher.DispatchTouches(Director.RunningScene, phase, touches);
			}
		}

	}

	public class CCDirector
	{
		public CCDirector(CCGameView view)
		{
			GameView = view;
		}

		public CCGameView GameView { get; private set; }
		public CCScene RunningScene { get; private set; }

		public void RunWithScene(CCScene scene)
		{
			RunningScene = scene;
			scene.Director = this;
		}

		public void Tick(float seconds)
		{
			CCAudioEngine.SharedEngine.Advance(seconds);
			if (RunningScene != null)
			{
				CCScheduler.Update(RunningScene, seconds);
			}
		}
	}

	public class CCScene : CCNode
	{
		public CCScene(CCGameView gameView)
		{
			GameView = gameView;
			Director = gameView != null ? gameView.Director : null;
			IgnoreAnchorPointForPosition = true;
		}

		public CCGameView GameView { get; private set; }
		public CCDirector Director { get; internal set; }
	}

	public class CCLayer : CCNode
	{
		public static CCCameraProjection DefaultCameraProjection { get; set; }

		CCCamera camera;

		public CCLayer()
		{
			IgnoreAnchorPointForPosition = true;
		}

		public CCLayer(CCSize visibleBoundsDimensions) : this()
		{
			ContentSize = visibleBoundsDimensions;
		}

		/// <summary>The layer's own camera, or a default one that shows the whole visible design area.</summary>
		public new CCCamera Camera
		{
			get
			{
				if (camera == null)
				{
					var size = VisibleSize;
					return new CCCamera(size, new CCPoint(size.Width / 2, size.Height / 2));
				}
				return camera;
			}
			set { camera = value; }
		}

		CCGameView View
		{
			get
			{
				var scene = Scene;
				return scene != null ? scene.GameView : null;
			}
		}

		CCSize VisibleSize
		{
			get
			{
				var view = View;
				return view != null ? view.VisibleDesignSize : new CCSize(640, 360);
			}
		}

		CCSizeI ScreenSize
		{
			get
			{
				var view = View;
				return view != null ? view.ViewSize : new CCSizeI(1280, 720);
			}
		}

		public override CCSize ContentSize
		{
			get
			{
				var size = base.ContentSize;
				return size == new CCSize() ? VisibleSize : size;
			}
			set { base.ContentSize = value; }
		}

		public CCRect VisibleBoundsWorldspace
		{
			get
			{
				var cam = Camera;
				var size = cam.OrthographicViewSizeWorldspace;
				return new CCRect(cam.CenterInWorldspace.X - size.Width / 2, cam.CenterInWorldspace.Y - size.Height / 2, size.Width, size.Height);
			}
		}

		/// <summary>Device pixels (origin top-left) to this layer's space through its camera.</summary>
		public CCPoint ScreenToWorldspace(CCPoint screen)
		{
			var bounds = VisibleBoundsWorldspace;
			var px = ScreenSize;
			return new CCPoint(bounds.MinX + screen.X * bounds.Size.Width / px.Width,
				bounds.MinY + (px.Height - screen.Y) * bounds.Size.Height / px.Height);
		}

		/// <summary>This layer's space to device pixels (origin top-left) through its camera.</summary>
		public CCPoint WorldToScreenspace(CCPoint world)
		{
			var bounds = VisibleBoundsWorldspace;
			var px = ScreenSize;
			return new CCPoint((world.X - bounds.MinX) * px.Width / bounds.Size.Width,
				px.Height - (world.Y - bounds.MinY) * px.Height / bounds.Size.Height);
		}
	}

	public class CCLayerGradient : CCLayer
	{
		public CCColor3B StartColor { get; set; }
		public CCColor3B EndColor { get; set; }
	}

	/// <summary>An orthographic camera: the centre and size of the visible part of a layer.</summary>
	public class CCCamera
	{
		public CCCamera(CCSize targetVisibleDimensionsWorldspace, CCPoint targetCenterWorldspace)
		{
			OrthographicViewSizeWorldspace = targetVisibleDimensionsWorldspace;
			CenterInWorldspace = targetCenterWorldspace;
		}

		public CCPoint CenterInWorldspace { get; set; }
		public CCSize OrthographicViewSizeWorldspace { get; set; }
	}

	public enum CCTouchPhase { Began, Moved, Ended }

	public class CCTouch
	{
		public CCTouch(int id, CCPoint locationOnScreen, CCPoint previousLocationOnScreen)
		{
			Id = id;
			LocationOnScreen = locationOnScreen;
			PreviousLocationOnScreen = previousLocationOnScreen;
		}

		public int Id { get; private set; }

		/// <summary>Device pixels, origin top-left.</summary>
		public CCPoint LocationOnScreen { get; private set; }
		public CCPoint PreviousLocationOnScreen { get; private set; }

		/// <summary>Design units, y up, in the listening node's layer through that layer's camera.</summary>
		public CCPoint Location { get; internal set; }
		public CCPoint PreviousLocation { get; internal set; }
		public CCPoint Delta { get { return Location - PreviousLocation; } }
	}

	public class CCEvent
	{
	}

	public class CCEventKeyboard : CCEvent
	{
		public CCKeys Keys { get; private set; }
	}

	public abstract class CCEventListener
	{
	}

	public class CCEventListenerTouchAllAtOnce : CCEventListener
	{
		public Action<List<CCTouch>, CCEvent> OnTouchesBegan { get; set; }
		public Action<List<CCTouch>, CCEvent> OnTouchesMoved { get; set; }
		public Action<List<CCTouch>, CCEvent> OnTouchesEnded { get; set; }
	}

	public class CCEventListenerKeyboard : CCEventListener
	{
		public Action<CCEventKeyboard> OnKeyPressed { get; set; }
		public Action<CCEventKeyboard> OnKeyReleased { get; set; }
	}

	/// <summary>Keeps the listeners added to nodes and delivers input to those in the running scene.</summary>
	public static class CCEventDispatcher
	{
		class Entry
		{
			public CCNode Node;
			public CCEventListener Listener;
		}

		static readonly List<Entry> entries = new List<Entry>();

		internal static void Add(CCNode node, CCEventListener listener)
		{
			if (listener == null)
			{
				return;
			}
			lock (entries)
			{
				entries.Add(new Entry { Node = node, Listener = listener });
			}
		}

		internal static void Remove(CCEventListener listener)
		{
			lock (entries)
			{
				entries.RemoveAll(e => e.Listener == listener);
			}
		}

		internal static void RemoveAll(CCNode node)
		{
			lock (entries)
			{
				entries.RemoveAll(e => e.Node == node);
			}
		}

		static Entry[] Snapshot(CCScene scene)
		{
			lock (entries)
			{
				return entries.FindAll(e => e.Node.Scene == scene).ToArray();
			}
		}

		internal static void DispatchTouches(CCScene scene, CCTouchPhase phase, List<CCTouch> screenTouches)
		{
			foreach (var entry in Snapshot(scene))
			{
				var listener = entry.Listener as CCEventListenerTouchAllAtOnce;
				if (listener == null)
				{
					continue;
				}
				Action<List<CCTouch>, CCEvent> handler = null;
				switch (phase)
				{
					case CCTouchPhase.Began: handler = listener.OnTouchesBegan; break;
					case CCTouchPhase.Moved: handler = listener.OnTouchesMoved; break;
					case CCTouchPhase.Ended: handler = listener.OnTouchesEnded; break;
				}
				if (handler == null)
				{
					continue;
				}
				var layer = entry.Node.Layer ?? new CCLayer();
				var touches = new List<CCTouch>();
				foreach (var t in screenTouches)
				{
					touches.Add(new CCTouch(t.Id, t.LocationOnScreen, t.PreviousLocationOnScreen)
					{
						Location = layer.ScreenToWorldspace(t.LocationOnScreen),
						PreviousLocation = layer.ScreenToWorldspace(t.PreviousLocationOnScreen),
					});
				}
				handler(touches, new CCEvent());
			}
		}
	}
}
