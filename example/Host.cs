// Plays Android's part for the app: starts MainActivity, runs frames of 1/60 s of game time,
// sends touches in device pixels (origin top-left) and lists what a person would see.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text;
using System.Xml.Linq;
using Android.Gms.Ads;
using CocosSharp;

namespace Minecolony.Example
{
	public class Host
	{
		public const float FrameSeconds = 1f / 60;

		static Dictionary<(int, int, int, int, bool), string> animationFrames;

		List<CCPoint> lastTouches = new List<CCPoint>();
		// True while the touch that closed an interstitial is down: it is not delivered.
		bool touchSwallowed;

		public MainActivity Activity { get; private set; }
		public CCGameView GameView { get; private set; }
		public int Frames { get; private set; }

		public void Start()
		{
			Activity = new MainActivity();
			Activity.PerformCreate(null);
			Activity.PerformResume();
			GameView = (CCGameView)Activity.FindViewById(Resource.Id.GameView);
			GameView.RaiseViewCreated();
			Frame();
		}

		/// <summary>
		/// When true, a frame takes at least 1/60 s of real time, as on a phone: the game limits
		/// some actions by the clock (an action at most every 375 ms). When false, frames run as
		/// fast as they can.
		/// </summary>
		public bool RealTime { get; set; }

		readonly System.Diagnostics.Stopwatch clock = System.Diagnostics.Stopwatch.StartNew();
		double nextFrameAt;

		public void Frame()
		{
			if (RealTime)
			{
				var now = clock.Elapsed.TotalMilliseconds;
				if (nextFrameAt > now)
				{
					System.Threading.Thread.Sleep((int)Math.Ceiling(nextFrameAt - now));
				}
				nextFrameAt = Math.Max(nextFrameAt, now) + 1000.0 / 60;
			}
			GameView.Tick(FrameSeconds);
			Activity.RunPendingUiActions();
			Frames++;
		}

		/// <summary>
		/// Lets the saves the game queued on the thread pool finish, as a phone keeps the process
		/// alive after the last frame; a save holds MC.LockObj while it writes.
		/// </summary>
		public void Stop()
		{
			do
			{
				System.Threading.Thread.Sleep(50);
			}
			while (System.Threading.ThreadPool.PendingWorkItemCount > 0);
			lock (Minecolony.Utils.MC.LockObj)
			{
			}
		}

		public void Wait(float seconds)
		{
			int frames = (int)Math.Round(seconds * 60, MidpointRounding.AwayFromZero);
			for (int i = 0; i < frames; i++)
			{
				Frame();
			}
		}

		static InterstitialAd Interstitial
		{
			get { return InterstitialAd.LastCreated; }
		}

		public void Press(params (float x, float y)[] points)
		{
			if (Interstitial != null && Interstitial.Showing)
			{
				Interstitial.Close();
				touchSwallowed = true;
			}
			else
			{
				touchSwallowed = false;
				var now = new List<CCPoint>();
				foreach (var p in points)
				{
					now.Add(new CCPoint(p.x, p.y));
				}
				Send(CCTouchPhase.Began, now, now);
			}
			Frame();
		}

		public void Move(params (float x, float y)[] points)
		{
			if (!touchSwallowed)
			{
				var now = new List<CCPoint>();
				foreach (var p in points)
				{
					now.Add(new CCPoint(p.x, p.y));
				}
				var previous = new List<CCPoint>();
				for (int i = 0; i < now.Count; i++)
				{
					previous.Add(i < lastTouches.Count ? lastTouches[i] : now[i]);
				}
				Send(CCTouchPhase.Moved, now, previous);
			}
			Frame();
		}

		public void Release()
		{
			if (!touchSwallowed && lastTouches.Count > 0)
			{
				Send(CCTouchPhase.Ended, lastTouches, lastTouches);
			}
			lastTouches = new List<CCPoint>();
			touchSwallowed = false;
			Frame();
		}

		public void Tap(float x, float y)
		{
			Press((x, y));
			Release();
		}

		void Send(CCTouchPhase phase, List<CCPoint> now, List<CCPoint> previous)
		{
			var touches = new List<CCTouch>();
			for (int i = 0; i < now.Count; i++)
			{
				touches.Add(new CCTouch(i, now[i], previous[i]));
			}
			lastTouches = now;
			GameView.SendTouches(phase, touches);
		}

		public void Back()
		{
			Activity.OnBackPressed();
			Frame();
		}

		public void Pause()
		{
			Activity.PerformPause();
		}

		public void Resume()
		{
			Activity.PerformResume();
			Frame();
		}

		public string Screen()
		{
			var text = new StringBuilder();
			var scene = GameView.Director.RunningScene;
			if (scene != null)
			{
				ListNodes(scene, text);
			}
			var banner = Activity.FindViewById(Resource.Id.adView) as AdView;
			text.Append("banner: ").Append(banner != null && banner.Showing ? "showing" : "hidden").Append('\n');
			var ad = Interstitial;
			text.Append("interstitial: ").Append(ad != null && ad.Showing ? "showing" : "none")
				.Append(" (shown ").Append(ad != null ? ad.ShownCount : 0).Append(")\n");
			var audio = CCAudioEngine.SharedEngine;
			if (audio != null && audio.BackgroundMusic != null)
			{
				text.Append("music: ").Append(audio.BackgroundMusic).Append(audio.BackgroundMusicPaused ? " (paused)" : "").Append('\n');
			}
			else
			{
				text.Append("music: none\n");
			}
			return text.ToString();
		}

		void ListNodes(CCNode node, StringBuilder text)
		{
			if (!node.Visible)
			{
				return;
			}
			var label = node as CCLabel;
			var sprite = node as CCSprite;
			CCPoint at;
			if ((label != null || sprite != null) && OnScreen(node, out at))
			{
				string where = string.Format(CultureInfo.InvariantCulture, " at ({0}, {1})", Math.Round(at.X), Math.Round(at.Y));
				if (label != null)
				{
					string s = (label.Text ?? "").Replace("\n", "\\n");
					text.Append("label \"").Append(s.Length > 60 ? s.Substring(0, 60) : s).Append('"').Append(where).Append('\n');
				}
				else
				{
					text.Append("sprite ").Append(SpriteName(sprite)).Append(where).Append('\n');
				}
			}
			foreach (var child in node.Children.ToArray())
			{
				// A node added to a second parent is listed once, under the parent it has now.
				if (child.Parent == node)
				{
					ListNodes(child, text);
				}
			}
		}

		// The screen position of the node, and whether some of its bounding box is on the screen.
		bool OnScreen(CCNode node, out CCPoint at)
		{
			at = CCPoint.Zero;
			var layer = node.Layer;
			if (layer == null)
			{
				return false;
			}
			at = layer.WorldToScreenspace(node.PositionWorldspace);
			var box = node.BoundingBoxTransformedToWorld;
			var a = layer.WorldToScreenspace(new CCPoint(box.MinX, box.MinY));
			var b = layer.WorldToScreenspace(new CCPoint(box.MaxX, box.MaxY));
			float minX = Math.Min(at.X, Math.Min(a.X, b.X)), maxX = Math.Max(at.X, Math.Max(a.X, b.X));
			float minY = Math.Min(at.Y, Math.Min(a.Y, b.Y)), maxY = Math.Max(at.Y, Math.Max(a.Y, b.Y));
			var size = GameView.ViewSize;
			return maxX >= 0 && minX <= size.Width && maxY >= 0 && minY <= size.Height;
		}

		static string SpriteName(CCSprite sprite)
		{
			if (!string.IsNullOrEmpty(sprite.FrameName))
			{
				return sprite.FrameName;
			}
			var r = sprite.TextureRectInPixels;
			var key = Key(r.MinX, r.MinY, r.Size.Width, r.Size.Height, sprite.FlipX);
			string name;
			if (AnimationFrames().TryGetValue(key, out name))
			{
				return name;
			}
			return string.Format(CultureInfo.InvariantCulture, "texture({0},{1},{2},{3})", key.Item1, key.Item2, key.Item3, key.Item4);
		}

		// A right-facing chain shares its rectangles with its left twin; the flip tells them apart.
		static (int, int, int, int, bool) Key(float x, float y, float w, float h, bool flip)
		{
			return ((int)Math.Round(x), (int)Math.Round(y), (int)Math.Round(w), (int)Math.Round(h), flip);
		}

		// Every frame rectangle and flip of the achx files, to "<file without animations.achx>:<chain>".
		static Dictionary<(int, int, int, int, bool), string> AnimationFrames()
		{
			if (animationFrames != null)
			{
				return animationFrames;
			}
			var frames = new Dictionary<(int, int, int, int, bool), string>();
			string folder = Path.Combine(AppContext.BaseDirectory, "Assets", "Content", "Animations");
			if (Directory.Exists(folder))
			{
				var files = Directory.GetFiles(folder, "*.achx");
				Array.Sort(files, StringComparer.Ordinal);
				foreach (string file in files)
				{
					string prefix = Path.GetFileName(file).Replace("animations.achx", "");
					foreach (var chain in XDocument.Load(file).Root.Elements("AnimationChain"))
					{
						string chainName = prefix + ":" + (string)chain.Element("Name");
						foreach (var frame in chain.Elements("Frame"))
						{
							float left = Number(frame, "LeftCoordinate"), top = Number(frame, "TopCoordinate");
							var key = Key(left, top, Number(frame, "RightCoordinate") - left, Number(frame, "BottomCoordinate") - top,
								(bool)frame.Element("FlipHorizontal"));
							if (!frames.ContainsKey(key))
							{
								frames[key] = chainName;
							}
						}
					}
				}
			}
			animationFrames = frames;
			return frames;
		}

		static float Number(XElement element, string name)
		{
			return float.Parse((string)element.Element(name), CultureInfo.InvariantCulture);
		}
	}
}
