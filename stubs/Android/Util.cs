// Stand-in for the Android platform (not the real thing): the log, written to standard error in
// logcat's "D/tag: message" form.
using System;

namespace Android.Util
{
	public static class Log
	{
		public static int Debug(string tag, string msg)
		{
			string line = "D/" + tag + ": " + msg;
			Console.Error.WriteLine(line);
			return line.Length;
		}
	}
}
