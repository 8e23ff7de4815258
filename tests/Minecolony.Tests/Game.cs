using System;
using System.IO;
using Minecolony.Example;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Minecolony.Tests
{
	/// <summary>Starts the game as the example host does, with HOME in a fresh folder.</summary>
	public static class Game
	{
		public static Host Start()
		{
			var home = Path.Combine(Path.GetTempPath(), "minecolony-" + Guid.NewGuid().ToString("N"));
			Directory.CreateDirectory(home);
			Environment.SetEnvironmentVariable("HOME", home);
			return Restart();
		}

		/// <summary>A new start of the program, with the saves of the one before.</summary>
		public static Host Restart()
		{
			Utils.MC.Curr.World = null;
			var host = new Host();
			host.Start();
			return host;
		}

		/// <summary>Where the game saves: the Personal folder, $HOME/Documents here.</summary>
		public static string Saves { get { return Environment.GetFolderPath(Environment.SpecialFolder.Personal); } }
	}
}
