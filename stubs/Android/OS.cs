// Stand-in for the Android platform (not the real thing): the saved-state bundle, which the app
// only passes on.
namespace Android.OS
{
	public class Bundle
	{
	}
}
