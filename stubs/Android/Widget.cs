// Stand-in for the Android platform (not the real thing). MainActivity imports Android.Widget but
// uses nothing from it; the layout's root container is a FrameLayout, for which the inflater
// creates no object (nothing looks it up).
using Android.Content;
using Android.Views;

namespace Android.Widget
{
	public class FrameLayout : ViewGroup
	{
		public FrameLayout(Context context) : base(context)
		{
		}
	}
}
