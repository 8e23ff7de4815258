// Stand-in for the Android platform (not the real thing): the Activity the app derives from and
// the attribute it carries. No Android runs here; the host program plays Android's part: it calls
// PerformCreate, PerformResume, PerformPause and OnBackPressed, and RunPendingUiActions on each
// frame of its loop.
using System;
using System.Collections.Generic;
using Android.Content;
using Android.Content.PM;
using Android.OS;
using Android.Runtime;
using Android.Views;

namespace Android.App
{
	public class Activity : Context
	{
		private readonly Queue<Action> uiActions = new Queue<Action>();
		private readonly Dictionary<int, View> views = new Dictionary<int, View>();

		public Activity()
		{
			Window = new Window(this);
			WindowManager = new WindowManagerImpl();
			// Android gives every app its own files folder, which is the Personal folder.
			System.IO.Directory.CreateDirectory(Environment.GetFolderPath(Environment.SpecialFolder.Personal, Environment.SpecialFolderOption.DoNotVerify));
		}

		public Window Window { get; private set; }

		public IWindowManager WindowManager { get; private set; }

		protected virtual void OnCreate(Bundle savedInstanceState)
		{
		}

		protected virtual void OnResume()
		{
		}

		protected virtual void OnPause()
		{
		}

		// Android would finish the activity here; the stand-in has nothing to finish.
		public virtual void OnBackPressed()
		{
		}

		// The life cycle as Android drives it: the host calls these, as the system would.
		public void PerformCreate(Bundle savedInstanceState)
		{
			OnCreate(savedInstanceState);
		}

		public void PerformResume()
		{
			OnResume();
		}

		public void PerformPause()
		{
			OnPause();
		}

		// Inflates Resources/layout/<name>.axml (the name found from the id in the app's
		// Resource.Layout), replacing the views of any earlier content.
		public void SetContentView(int layoutResID)
		{
			views.Clear();
			foreach (View view in LayoutInflater.Inflate(this, layoutResID))
			{
				if (view.Id != View.NoId)
				{
					views[view.Id] = view;
				}
			}
		}

		// The view of the content with this id, or null, as on Android.
		public View FindViewById(int id)
		{
			View view;
			return views.TryGetValue(id, out view) ? view : null;
		}

		// Android runs the action on its UI thread. Here the UI thread is the host's loop thread:
		// the action is queued (from any thread) and runs when the host next calls
		// RunPendingUiActions.
		public void RunOnUiThread(Action action)
		{
			lock (uiActions)
			{
				uiActions.Enqueue(action);
			}
		}

		// Called by the host on each frame, on its loop thread: runs the actions posted so far, in
		// order (those they post run on the next call). An exception from one is offered to
		// AndroidEnvironment.UnhandledExceptionRaiser, as Android does, and rethrown unless a
		// handler sets Handled. Returns how many actions ran.
		public int RunPendingUiActions()
		{
			Action[] actions;
			lock (uiActions)
			{
				actions = uiActions.ToArray();
				uiActions.Clear();
			}
			foreach (Action action in actions)
			{
				try
				{
					action();
				}
				catch (Exception e)
				{
					if (!AndroidEnvironment.RaiseUnhandledException(e))
					{
						throw;
					}
				}
			}
			return actions.Length;
		}
	}

	// What the manifest entry for the activity holds; nothing reads it here.
	[AttributeUsage(AttributeTargets.Class)]
	public sealed class ActivityAttribute : Attribute
	{
		public string Label { get; set; }
		public string Icon { get; set; }
		public string Theme { get; set; }
		public bool MainLauncher { get; set; }
		public bool AlwaysRetainTaskState { get; set; }
		public LaunchMode LaunchMode { get; set; }
		public ScreenOrientation ScreenOrientation { get; set; }
		public ConfigChanges ConfigurationChanges { get; set; }
	}
}
