// Stand-in for the Android platform (not the real thing): inflates a layout for
// Activity.SetContentView. The layout's name is found from its id in the app's Resource.Layout;
// Resources/layout/<name>.axml (beside the running assembly) is read, and each element named by a
// full class name becomes a view of that type, made with its (Context) constructor and given the
// id its android:id names in the app's Resource.Id. Android's own containers (LinearLayout,
// FrameLayout, ...) get no object: nothing looks them up.
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Xml.Linq;
using Android.Content;

namespace Android.Views
{
	internal static class LayoutInflater
	{
		private const string AndroidNamespace = "http://schemas.android.com/apk/res/android";

		// Java class names that a layout may use, and the C# types standing in for them.
		private static readonly Dictionary<string, string> JavaNames = new Dictionary<string, string>
		{
			{ "com.google.android.gms.ads.AdView", "Android.Gms.Ads.AdView" }
		};

		public static List<View> Inflate(Context context, int layoutResID)
		{
			string name = ResourceName(context, "Layout", layoutResID);
			string path = Path.Combine(AppContext.BaseDirectory, "Resources", "layout", name + ".axml");
			XDocument layout = XDocument.Load(path);

			List<View> views = new List<View>();
			foreach (XElement element in layout.Root.DescendantsAndSelf())
			{
				string typeName = element.Name.LocalName;
				if (typeName.IndexOf('.') < 0)
				{
					continue;
				}
				string mapped;
				if (JavaNames.TryGetValue(typeName, out mapped))
				{
					typeName = mapped;
				}
				Type type = FindType(typeName);
				if (type == null || !typeof(View).IsAssignableFrom(type))
				{
					throw new InvalidOperationException("Layout " + name + ": no view type " + typeName);
				}
				View view = (View)Activator.CreateInstance(type, context);

				XAttribute id = element.Attribute(XName.Get("id", AndroidNamespace));
				if (id != null)
				{
					view.Id = ResourceId(context, "Id", id.Value.Substring(id.Value.IndexOf('/') + 1));
				}
				XAttribute visibility = element.Attribute(XName.Get("visibility", AndroidNamespace));
				if (visibility != null)
				{
					view.Visibility = (ViewStates)Enum.Parse(typeof(ViewStates), visibility.Value, true);
				}
				views.Add(view);
			}
			return views;
		}

		private static Type FindType(string fullName)
		{
			foreach (Assembly assembly in AppDomain.CurrentDomain.GetAssemblies())
			{
				Type type = assembly.GetType(fullName);
				if (type != null)
				{
					return type;
				}
			}
			return null;
		}

		// The app's Resource+<kind> class: in the assembly and namespace of the activity's class,
		// or of the nearest base class that has one (so a subclass of the app's activity works).
		private static Type ResourceClass(Context context, string kind)
		{
			for (Type t = context.GetType(); t != null; t = t.BaseType)
			{
				Type resource = t.Assembly.GetType(t.Namespace + ".Resource+" + kind);
				if (resource != null)
				{
					return resource;
				}
			}
			throw new InvalidOperationException("No Resource." + kind + " for " + context.GetType().FullName);
		}

		private static string ResourceName(Context context, string kind, int id)
		{
			foreach (FieldInfo field in ResourceClass(context, kind).GetFields(BindingFlags.Public | BindingFlags.Static))
			{
				if (field.FieldType == typeof(int) && (int)field.GetValue(null) == id)
				{
					return field.Name;
				}
			}
			throw new InvalidOperationException("No Resource." + kind + " with id " + id);
		}

		private static int ResourceId(Context context, string kind, string name)
		{
			FieldInfo field = ResourceClass(context, kind).GetField(name, BindingFlags.Public | BindingFlags.Static);
			if (field == null || field.FieldType != typeof(int))
			{
				throw new InvalidOperationException("No Resource." + kind + "." + name);
			}
			return (int)field.GetValue(null);
		}
	}
}
