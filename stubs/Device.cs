// Stand-in's device side, for the example and the tests: what a person does on the phone, and what its screen shows.
using System;
using System.Linq;
using System.Reflection;
using System.Text;
using Android.Content;
using Android.Views;
using Android.Widget;

namespace Android.App
{
	public static class Device
	{
		public static Activity Top => Activity.Stack.LastOrDefault ();

		// Finishes what runs, then starts the app's MainLauncher activity.
		public static void Start (Assembly app)
		{
			while (Top != null)
				Top.Finish ();
			Activity.Launch (app.GetTypes ().First (t => t.GetCustomAttribute<ActivityAttribute> ()?.MainLauncher == true));
		}

		// A keyboard-wedge scanner: one key press a character, then Enter.
		public static void Type (string text)
		{
			foreach (char c in text)
				Top.OnKeyDown (Keycode.Unknown, new KeyEvent (c));
			Top.OnKeyDown (Keycode.Enter, new KeyEvent ('\n'));
		}

		public static void SetText (string id, string text) { View<TextView> (id).Text = text; }

		public static void Click (string id) { View<View> (id).PerformClick (); }

		public static void Menu (int itemId)
		{
			Top.OnOptionsItemSelected (OptionsMenu (Top).Items.First (i => i.ItemId == itemId));
		}

		public static void Back () { Top.Finish (); }

		public static string Screen ()
		{
			var top = Top;
			if (top == null)
				return "(no activity)\n";
			var screen = new StringBuilder ("[" + top.GetType ().Name + "] " + top.RequestedOrientation + "\n");
			foreach (var view in top.Views.Where (v => v.Id != 0))
				screen.Append (Res.Name (top, "Id", view.Id) + ":" + view.State + "\n");
			var menu = OptionsMenu (top);
			if (menu.Items.Count > 0)
				screen.Append ("menu:" + string.Concat (menu.Items.Select (i => " " + i.ItemId + " " + i.Title + ";")) + "\n");
			return screen.ToString ();
		}

		static Menu OptionsMenu (Activity activity)
		{
			var menu = new Menu (activity);
			activity.OnCreateOptionsMenu (menu);
			return menu;
		}

		static T View<T> (string id) where T : View
		{
			return Top.FindViewById<T> (Res.Id (Top, "Id", id)) ?? throw new ArgumentException ("no view " + id);
		}
	}
}
