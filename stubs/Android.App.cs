// Stand-in for Xamarin's Mono.Android (Android.App, Android.Content, Android.OS, Android.Runtime):
// activities on a back stack, layouts inflated from Resources/, shared preferences as XML files.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using Android.Content;
using Android.Content.PM;
using Android.OS;
using Android.Views;

namespace Android.App
{
	[AttributeUsage (AttributeTargets.Class)]
	public sealed class ActivityAttribute : Attribute
	{
		public string Label { get; set; }
		public bool MainLauncher { get; set; }
		public string Icon { get; set; }
		public ScreenOrientation ScreenOrientation { get; set; }
		public string Theme { get; set; }
	}

	public class Activity : Context
	{
		internal static readonly List<Activity> Stack = new List<Activity> ();
		internal readonly List<View> Views = new List<View> ();

		public ScreenOrientation RequestedOrientation { get; set; }

		protected virtual void OnCreate (Bundle savedInstanceState) {}
		protected virtual void OnStart () {}
		protected virtual void OnRestart () {}
		protected virtual void OnResume () {}
		protected virtual void OnPause () {}
		protected virtual void OnStop () {}
		protected virtual void OnDestroy () {}

		public virtual bool OnKeyDown (Keycode keyCode, KeyEvent e) { return false; }
		public virtual bool OnCreateOptionsMenu (IMenu menu) { return true; }
		public virtual bool OnOptionsItemSelected (IMenuItem item) { return false; }

		/// <summary>
		/// Runs the action at once on the calling thread, even from a pool thread, whereas Android
		/// posts it to the UI thread's queue when called from another thread.
		/// </summary>
		public void RunOnUiThread (Action action) { action (); }

		internal static void Launch (Type type)
		{
			Android.Runtime.ResourceIdManager.UpdateIdValues ();
			var below = Stack.LastOrDefault ();
			if (below != null) { below.OnPause (); below.OnStop (); }
			var activity = (Activity) Activator.CreateInstance (type);
			Stack.Add (activity);
			activity.OnCreate (null);
			activity.OnStart ();
			activity.OnResume ();
		}

		public virtual void Finish ()
		{
			if (!Stack.Remove (this))
				return;
			OnPause ();
			OnStop ();
			OnDestroy ();
			var top = Stack.LastOrDefault ();
			if (top != null) { top.OnRestart (); top.OnStart (); top.OnResume (); }
		}

		public void SetContentView (int layoutResID)
		{
			XNamespace android = "http://schemas.android.com/apk/res/android";
			string path = Res.File (this, "Layout", layoutResID) ?? throw new FileNotFoundException ("layout " + layoutResID);
			Views.Clear ();
			foreach (var e in XDocument.Load (path).Descendants ()) {
				// An element with no matching widget class becomes a plain View here, where
				// Android's inflater would throw.
				var type = typeof (View).Assembly.GetType ("Android.Widget." + e.Name.LocalName) ?? typeof (View);
				var view = (View) Activator.CreateInstance (type);
				view.Context = this;
				string id = (string) e.Attribute (android + "id");
				if (id != null)
					view.Id = Res.Id (this, "Id", id.Substring (id.IndexOf ('/') + 1));
				if (view is Android.Widget.TextView text)
					text.Text = (string) e.Attribute (android + "text") ?? "";
				Views.Add (view);
			}
		}

		public T FindViewById<T> (int id) where T : View
		{
			return Views.FirstOrDefault (v => v.Id == id) as T;
		}
	}
}

namespace Android.Content
{
	public enum FileCreationMode { Private = 0 }

	public class Context
	{
		public ISharedPreferences GetSharedPreferences (string name, FileCreationMode mode)
		{
			// Each call reloads the file into a new object and ignores the mode, whereas Android
			// hands back one shared instance per name.
			return new SharedPreferences (name);
		}

		public void StartActivity (Intent intent)
		{
			Android.App.Activity.Launch (intent.Type);
		}
	}

	public class Intent
	{
		internal readonly Type Type;

		public Intent (Context packageContext, Type type) { Type = type; }

		// No activity here reads extras.
		public Intent PutExtra (string name, string value) { return this; }
	}

	public interface ISharedPreferences
	{
		string GetString (string key, string defValue);
		int GetInt (string key, int defValue);
		bool GetBoolean (string key, bool defValue);
		ISharedPreferencesEditor Edit ();
	}

	public interface ISharedPreferencesEditor
	{
		ISharedPreferencesEditor PutString (string key, string value);
		ISharedPreferencesEditor PutInt (string key, int value);
		ISharedPreferencesEditor PutBoolean (string key, bool value);
		ISharedPreferencesEditor Remove (string key);
		bool Commit ();
	}

	// Android's shared_prefs format: <map> of <string name="k">v</string>, <int name="k" value="v" />, <boolean .../>.
	class SharedPreferences : ISharedPreferences, ISharedPreferencesEditor
	{
		readonly string path;
		readonly Dictionary<string, object> map = new Dictionary<string, object> ();

		public SharedPreferences (string name)
		{
			path = Path.Combine ("shared_prefs", name);
			if (File.Exists (path))
				foreach (var e in XDocument.Load (path).Root.Elements ())
					map [(string) e.Attribute ("name")] = e.Name.LocalName == "int" ? (int) e.Attribute ("value")
						: e.Name.LocalName == "boolean" ? (bool) e.Attribute ("value") : (object) e.Value;
		}

		T Get<T> (string key, T defValue) { return map.TryGetValue (key, out object v) && v is T t ? t : defValue; }
		public string GetString (string key, string defValue) { return Get (key, defValue); }
		public int GetInt (string key, int defValue) { return Get (key, defValue); }
		public bool GetBoolean (string key, bool defValue) { return Get (key, defValue); }
		public ISharedPreferencesEditor Edit () { return new SharedPreferences (Path.GetFileName (path)); }

		ISharedPreferencesEditor Put (string key, object value) { map [key] = value; return this; }
		public ISharedPreferencesEditor PutString (string key, string value) { return Put (key, value); }
		public ISharedPreferencesEditor PutInt (string key, int value) { return Put (key, value); }
		public ISharedPreferencesEditor PutBoolean (string key, bool value) { return Put (key, value); }
		public ISharedPreferencesEditor Remove (string key) { map.Remove (key); return this; }

		/// <summary>
		/// Writes synchronously and either returns true or throws. The object that Edit was called
		/// on keeps its old values, whereas Android's commit also updates the shared instance in
		/// memory.
		/// </summary>
		public bool Commit ()
		{
			Directory.CreateDirectory ("shared_prefs");
			File.WriteAllText (path, "<?xml version='1.0' encoding='utf-8' standalone='yes' ?>\n" + new XElement ("map", map.Select (p => p.Value is string s ? new XElement ("string", new XAttribute ("name", p.Key), s)
				: new XElement (p.Value is int ? "int" : "boolean", new XAttribute ("name", p.Key), new XAttribute ("value", p.Value)))));
			return true;
		}
	}

	// The app's resources: names from numbers through its Resource class, files from Resources/ in the output folder.
	static class Res
	{
		static Type Kind (Context context, string kind)
		{
			return context.GetType ().Assembly.GetType (context.GetType ().Namespace + ".Resource+" + kind);
		}

		internal static string Name (Context context, string kind, int id)
		{
			return Kind (context, kind)?.GetFields ().FirstOrDefault (f => f.GetValue (null) is int n && n == id)?.Name;
		}

		internal static int Id (Context context, string kind, string name)
		{
			return (int) (Kind (context, kind)?.GetField (name) ?? throw new ArgumentException ("no resource " + kind + "." + name)).GetValue (null);
		}

		internal static string File (Context context, string kind, int id)
		{
			string name = Name (context, kind, id), dir = Path.Combine (AppContext.BaseDirectory, "Resources", kind.ToLowerInvariant ());
			return name == null || !Directory.Exists (dir) ? null : Directory.GetFiles (dir, name + ".*").FirstOrDefault ();
		}

		internal static string Text (Context context, int id)
		{
			string name = Name (context, "String", id);
			var strings = XDocument.Load (Path.Combine (AppContext.BaseDirectory, "Resources", "values", "Strings.xml"));
			return strings.Root.Elements ("string").First (e => (string) e.Attribute ("name") == name).Value;
		}
	}
}

namespace Android.Content.PM
{
	public enum ScreenOrientation { Landscape = 0, Portrait = 1, ReversePortrait = 9 }
}

namespace Android.OS
{
	public class Bundle {}
}

namespace Android.Runtime
{
	public static class ResourceIdManager
	{
		static bool done;

		// Hands the app's resource numbers to the libraries it uses, once, through its Resource.UpdateIdValues.
		public static void UpdateIdValues ()
		{
			if (done)
				return;
			done = true;
			foreach (var assembly in AppDomain.CurrentDomain.GetAssemblies ())
				assembly.GetType (assembly.GetName ().Name + ".Resource")?.GetMethod ("UpdateIdValues")?.Invoke (null, null);
		}
	}
}
