// Stand-in for the Android platform (not the real thing): Context, and the assets it opens, read
// from the "Assets/" folder beside the running assembly.
using System;
using System.IO;
using Android.Content.Res;

namespace Android.Content
{
	public abstract class Context
	{
		protected Context()
		{
			Assets = new AssetManager(Path.Combine(AppContext.BaseDirectory, "Assets"));
		}

		public AssetManager Assets { get; private set; }
	}
}

namespace Android.Content.Res
{
	public class AssetManager
	{
		private readonly string root;

		internal AssetManager(string root)
		{
			this.root = root;
		}

		// fileName is relative to Assets/, as on Android (e.g. "Content/Animations/x.achx").
		// A missing asset throws FileNotFoundException.
		public Stream Open(string fileName)
		{
			return File.OpenRead(Path.Combine(root, fileName));
		}
	}
}
