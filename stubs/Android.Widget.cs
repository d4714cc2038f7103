// Stand-in for Xamarin's Mono.Android (Android.Views, Android.Widget, Android.Graphics, Android.Media, Android.Util):
// views that keep their text, state and image; sounds and toasts printed, the log on stderr.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Android.Content;
using Android.Graphics;
using Android.Views;

namespace Android.Views
{
	public enum Keycode { Unknown = 0, Enter = 66 }

	public class KeyEvent
	{
		internal KeyEvent (char c) { UnicodeChar = c; }

		public int UnicodeChar { get; }
	}

	public interface IMenuItem
	{
		int ItemId { get; }
		IMenuItem SetIcon (int iconRes);
	}

	public interface IMenu
	{
		IMenuItem Add (int groupId, int itemId, int order, int titleRes);
	}

	class Menu : IMenu, IMenuItem
	{
		readonly Context context;
		internal readonly List<Menu> Items = new List<Menu> ();
		internal string Title;

		internal Menu (Context context) { this.context = context; }

		public int ItemId { get; private set; }

		/// <summary>
		/// Ignores the icon, which Android would set on the item.
		/// </summary>
		public IMenuItem SetIcon (int iconRes) { return this; }

		public IMenuItem Add (int groupId, int itemId, int order, int titleRes)
		{
			var item = new Menu (context) { ItemId = itemId, Title = Res.Text (context, titleRes) };
			Items.Add (item);
			return item;
		}
	}

	public class View
	{
		public Context Context { get; internal set; }
		public int Id { get; set; }

		public event EventHandler Click;

		public virtual bool PerformClick ()
		{
			Click?.Invoke (this, EventArgs.Empty);
			return Click != null;
		}

		internal virtual string State => "";
	}
}

namespace Android.Widget
{
	public class TextView : View
	{
		public string Text { get; set; } = "";

		internal override string State => " \"" + Text + "\"" + base.State;
	}

	public class EditText : TextView {}

	public class Button : TextView {}

	public class CompoundButton : Button
	{
		public bool Checked { get; set; }

		internal override string State => base.State + (Checked ? " checked" : "");
	}

	public class CheckBox : CompoundButton
	{
		public override bool PerformClick ()
		{
			Checked = !Checked;
			return base.PerformClick ();
		}
	}

	public class RadioButton : CompoundButton
	{
		public override bool PerformClick ()
		{
			// Other radio buttons in the layout stay checked, unlike a RadioGroup in Android,
			// which unchecks them.
			Checked = true;
			return base.PerformClick ();
		}
	}

	public class ImageView : View
	{
		string image = "";

		public void SetImageResource (int resId)
		{
			string file = Res.File (Context, "Drawable", resId) ?? throw new FileNotFoundException ("drawable " + resId);
			image = " image " + System.IO.Path.GetFileNameWithoutExtension (file);
		}

		public void SetImageBitmap (Bitmap bm)
		{
			image = bm == null ? "" : " bitmap " + bm.Bytes.Length + " bytes";
		}

		internal override string State => image + base.State;
	}

	public enum ToastLength { Short = 0, Long = 1 }

	public class Toast
	{
		readonly string text;

		Toast (string text) { this.text = text; }

		public static Toast MakeText (Context context, string text, ToastLength duration) { return new Toast (text); }

		public void Show () { Console.WriteLine ("toast: " + text); }
	}
}

namespace Android.Graphics
{
	public class Bitmap : IDisposable
	{
		internal readonly byte[] Bytes;

		internal Bitmap (byte[] bytes) { Bytes = bytes; }

		public void Dispose () {}
	}

	public static class BitmapFactory
	{
		static readonly byte[] jpeg = { 0xFF, 0xD8, 0xFF }, png = { 0x89, 0x50, 0x4E, 0x47, 0x0D, 0x0A, 0x1A, 0x0A };

		// Not a decoder: a Bitmap of the bytes when they begin as a JPEG or a PNG does, else null, as for a file Android can't decode.
		public static Bitmap DecodeStream (Stream stream)
		{
			var bytes = new MemoryStream ();
			stream.CopyTo (bytes);
			byte[] b = bytes.ToArray ();
			return b.Take (3).SequenceEqual (jpeg) || b.Take (8).SequenceEqual (png) ? new Bitmap (b) : null;
		}
	}
}

namespace Android.Media
{
	public class MediaPlayer
	{
		readonly string name;

		MediaPlayer (string name) { this.name = name; }

		public static MediaPlayer Create (Context context, int resid)
		{
			string file = Res.File (context, "Raw", resid);
			return file == null ? null : new MediaPlayer (Path.GetFileNameWithoutExtension (file));
		}

		public void Start () { Console.WriteLine ("sound: " + name); }

		public void Release () {}
	}
}

namespace Android.Util
{
	public static class Log
	{
		public static int Debug (string tag, string msg)
		{
			Console.Error.WriteLine (tag + ": " + msg);
			// Returns 0, where Android's Log.d returns the number of bytes written.
			return 0;
		}
	}
}

// Imported by the app but not called.
namespace Android.Hardware { public sealed class Camera {} }
namespace Android.Telephony { public class TelephonyManager {} }
namespace Android.Database.Sqlite { public class SQLiteDatabase {} }
