// The host's part: starts Rientro on the Android stand-in and plays the device from stdin, one command a line.
//   a plain line       scanned: typed, then Enter
//   :type <id> <text>  sets a view's text
//   :click <id>        clicks a view
//   :menu <itemId>     picks an options menu item
//   :back              finishes the top activity
using System;
using System.Threading;
using Android.App;

class Program
{
	static void Main ()
	{
		Device.Start (typeof (Rientro.Main).Assembly);
		Console.Write (Device.Screen ());
		string line;
		while ((line = Console.ReadLine ()) != null) {
			string[] words = line.Split (' ', 3);
			try {
				switch (words [0]) {
				case ":type": Device.SetText (words [1], words.Length > 2 ? words [2] : ""); break;
				case ":click": Device.Click (words [1]); break;
				case ":menu": Device.Menu (int.Parse (words [1])); break;
				case ":back": Device.Back (); break;
				default: Device.Type (line); break;
				}
			} catch (Exception e) when (e is ArgumentException || e is FormatException || e is IndexOutOfRangeException || e is InvalidOperationException || e is NullReferenceException) {
				Console.WriteLine ("? " + e.Message);
			}
			Console.Write (Device.Screen ());
		}
		// Lets the queued work (the returns' inserts) finish before exiting.
		for (int i = 0; i < 300 && Busy (); i++)
			Thread.Sleep (100);
	}

	static bool Busy ()
	{
		ThreadPool.GetMaxThreads (out int max, out _);
		ThreadPool.GetAvailableThreads (out int free, out _);
		return max > free || ThreadPool.PendingWorkItemCount > 0;
	}
}
