// Stand-in for the Android platform (not the real thing): the Xamarin runtime hooks the app uses.
using System;

namespace Android.Runtime
{
	public static class AndroidEnvironment
	{
		// Raised for an exception nothing caught on the UI thread; a handler that sets Handled
		// keeps the app running.
		public static event EventHandler<RaiseThrowableEventArgs> UnhandledExceptionRaiser;

		// For the host (and RunPendingUiActions): offers an uncaught exception to the handlers.
		// Returns true when one set Handled; otherwise the caller should let it end the program.
		public static bool RaiseUnhandledException(Exception exception)
		{
			EventHandler<RaiseThrowableEventArgs> handler = UnhandledExceptionRaiser;
			if (handler == null)
			{
				return false;
			}
			RaiseThrowableEventArgs args = new RaiseThrowableEventArgs(exception);
			handler(null, args);
			return args.Handled;
		}
	}

	public class RaiseThrowableEventArgs : EventArgs
	{
		public RaiseThrowableEventArgs(Exception exception)
		{
			Exception = exception;
		}

		public Exception Exception { get; private set; }

		public bool Handled { get; set; }
	}

	// The generated Resource class calls this; ids are constants here, so there is nothing to do.
	public static class ResourceIdManager
	{
		public static void UpdateIdValues()
		{
		}
	}
}
