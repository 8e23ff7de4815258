// Stand-in for the Android platform (not the real thing): views, the window and the display.
// Nothing is drawn; a view keeps its id and visibility.
using System;
using Android.Content;

namespace Android.Views
{
	public class View
	{
		public const int NoId = -1;

		public View(Context context)
		{
			Context = context;
			Id = NoId;
			Visibility = ViewStates.Visible;
			SystemUiVisibility = StatusBarVisibility.Visible;
		}

		public Context Context { get; private set; }

		public int Id { get; set; }

		public ViewStates Visibility { get; set; }

		public StatusBarVisibility SystemUiVisibility { get; set; }

		// Nothing is drawn, so there is no drawing order to change.
		public virtual void BringToFront()
		{
		}
	}

	public abstract class ViewGroup : View
	{
		protected ViewGroup(Context context) : base(context)
		{
		}

		public class LayoutParams
		{
			public const int MatchParent = -1;
			public const int WrapContent = -2;

			public LayoutParams(int width, int height)
			{
				Width = width;
				Height = height;
			}

			public int Width { get; set; }

			public int Height { get; set; }
		}
	}

	public enum ViewStates
	{
		Visible = 0,
		Invisible = 4,
		Gone = 8
	}

	[Flags]
	public enum SystemUiFlags
	{
		Visible = 0,
		LowProfile = 0x1,
		HideNavigation = 0x2,
		Fullscreen = 0x4,
		Immersive = 0x800
	}

	[Flags]
	public enum StatusBarVisibility
	{
		Visible = 0,
		Hidden = 1
	}

	public class Window
	{
		public Window(Context context)
		{
			DecorView = new View(context);
		}

		public View DecorView { get; private set; }
	}

	public interface IWindowManager
	{
		Display DefaultDisplay { get; }
	}

	internal class WindowManagerImpl : IWindowManager
	{
		private readonly Display display = new Display();

		public Display DefaultDisplay
		{
			get { return display; }
		}
	}

	public class Display
	{
		// The screen size in pixels that GetSize reports: a 1280 x 720 landscape phone unless the
		// host sets another.
		public static int ScreenWidth { get; set; } = 1280;

		public static int ScreenHeight { get; set; } = 720;

		public void GetSize(Android.Graphics.Point outSize)
		{
			outSize.X = ScreenWidth;
			outSize.Y = ScreenHeight;
		}
	}
}
