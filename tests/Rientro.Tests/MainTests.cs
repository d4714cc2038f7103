/*
 * Drives the whole app through Device as a person would, against the live table and the in-process
 * image server. Each test stores settings, starts Main, then scans, types or clicks. It then
 * checks the screen text, the server's recorded requests and the rows the pool thread inserts.
 * Together the tests fix the order in which the ';'-separated servers are tried, the per-code
 * paths under SplitDirs and EncryptedImages, giving up on silent servers, error toasts, and the
 * Settings round trip through the prefs file.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Security.Cryptography;
using System.Threading;
using Android.App;
using Android.Content;
using Android.Content.PM;
using Xunit;

namespace Rientro.Tests
{
	public class MainTests : AppTest
	{
		[Fact]
		public void StartShowsLayoutReadsSettingsAndOffersMenu ()
		{
			Start (Images.Url + "Images", e => e.PutInt ("Orientation", (int) ScreenOrientation.ReversePortrait));

			string screen = Device.Screen ();
			// The first screen line holds the class name and RequestedOrientation, so the stored 9
			// must reach Main as ReversePortrait.
			Assert.StartsWith ("[Main] ReversePortrait\n", screen);
			Assert.Contains ("imageView1: image running\n", screen);
			Assert.Contains ("imageView2: image running\n", screen);
			Assert.Contains ("barcodeText1: \"\"\n", screen);
			Assert.Contains ("editText1: \"\"\n", screen);
			Assert.Contains ("menu: 1 Settings; 2 Terms of service; 3 Close;\n", screen);
		}

		[Fact]
		public void ScanShowsImageFromFirstServerThatHasItAndRecordsReturn ()
		{
			Images.Files ["/Italia/Images/AB12.jpg"] = Jpeg (10);
			Images.Files ["/Oltremare/Images/CD34.jpg"] = Jpeg (20);
			// AB12 exists only on the second server and CD34 only on the first, so each row's
			// PARCO shows which server answered.
			Start (Images.Url + "Oltremare/Images;" + Images.Url + "Italia/Images");

			Device.Type ("ab12");
			Device.Type ("CD-34");
			Device.Type ("CD34");
			Device.Type ("");

			// Four scans end in two rows and two codes on screen. The lowercase ab12 is expected
			// to count as AB12, and CD-34, CD34 and the empty scan together to leave one CD34 row.
			// The newest code shows in barcodeText1 and the previous one in barcodeText2.
			Assert.Equal ("barcodeText1: \"CD34\"", View ("barcodeText1"));
			Assert.Equal ("barcodeText2: \"AB12\"", View ("barcodeText2"));
			Assert.Equal ("imageView1: bitmap 20 bytes", View ("imageView1"));
			Assert.Equal ("imageView2: bitmap 10 bytes", View ("imageView2"));
			Assert.Equal (new[] { "Italia AB12", "Oltremare CD34" }, Rows (2));
		}

		[Fact]
		public void UnknownCodeShowsNotFoundAndCanBeScannedAgain ()
		{
			Start (Images.Url + "Italia/Images");

			Device.Type ("ZZ99");
			// A code with no image shows the notfound drawable. Since Rows (1) later finds a
			// single row, that scan adds no row, and the repeat scan must ask the server again.
			Assert.Equal ("imageView1: image notfound", View ("imageView1"));
			Images.Files ["/Italia/Images/ZZ99.jpg"] = Jpeg (5);
			Device.Type ("ZZ99");

			Assert.Equal ("imageView1: bitmap 5 bytes", View ("imageView1"));
			Assert.Equal ("barcodeText2: \"ZZ99\"", View ("barcodeText2"));
			Assert.Equal (new[] { "Italia ZZ99" }, Rows (1));
		}

		[Fact]
		public void DatabaseErrorIsToastedImageStillShownAndInsertReturnsFalse ()
		{
			var output = new StringWriter ();
			// The stub prints toasts to stdout, and the failing insert reports off the test
			// thread, so a synchronized writer captures it while the loop below waits.
			Console.SetOut (TextWriter.Synchronized (output));
			try {
				Images.Files ["/Images/AB12.jpg"] = Jpeg (10);
				Start (Images.Url + "Images", e => e.PutString ("Password", "wrong"));

				Device.Type ("AB12");

				Assert.Equal ("imageView1: bitmap 10 bytes", View ("imageView1"));
				for (int i = 0; i < 100 && !output.ToString ().Contains ("toast: "); i++)
					Thread.Sleep (100);
				// 28P01 is PostgreSQL's invalid-password SQLSTATE, caused by the wrong Password
				// setting.
				Assert.Contains ("toast: 28P01", output.ToString ());
				Assert.False (DB.InsertOnTable (new Rientri { CODICE = "CD34" }));
				Assert.Empty (Rows (0));
			} finally {
				Console.SetOut (new StreamWriter (Console.OpenStandardOutput ()) { AutoFlush = true });
			}
		}

		[Fact]
		public void SplitDirsLooksInFolderOfFirstFourCharacters ()
		{
			Images.Files ["/Italia/Images/AB12/AB12345.jpg"] = Jpeg (10);
			Start (Images.Url + "Italia/Images", e => e.PutBoolean ("SplitDirs", true));

			Device.Type ("AB12345");

			Assert.Equal ("imageView1: bitmap 10 bytes", View ("imageView1"));
			Assert.Equal (new[] { "Italia AB12345" }, Rows (1));
		}

		[Fact]
		public void EncryptedImageIsFoundByHashDecryptedAndRecordedAsHash ()
		{
			string hash = Hash ("AB12");
			using var rc2 = RC2.Create ();
			rc2.Key = Convert.FromHexString (hash);
			rc2.IV = new byte [8];
			// The stored image is RC2 with the hash's 16 bytes as key and eight zero bytes as IV,
			// in a folder named by the hash's first two hex characters. The row is expected to
			// hold the hash, not the code.
			Images.Files ["/Italia/Images/" + hash.Substring (0, 2) + "/" + hash + ".jpg"] = rc2.CreateEncryptor ().TransformFinalBlock (Jpeg (30), 0, 30);
			Start (Images.Url + "Italia/Images", e => e.PutBoolean ("SplitDirs", true).PutBoolean ("EncryptedImages", true));

			Device.Type ("AB12");

			Assert.Equal ("imageView1: bitmap 30 bytes", View ("imageView1"));
			Assert.Equal (new[] { "Italia " + hash }, Rows (1));
		}

		[Fact]
		public void ManualEntryLoadsTypedCode ()
		{
			Images.Files ["/Oltremare/Images/AB12.jpg"] = Jpeg (10);
			Start (Images.Url + "Oltremare/Images");

			Device.SetText ("editText1", "AB12");
			Device.Click ("button1");

			Assert.Equal ("imageView1: bitmap 10 bytes", View ("imageView1"));
			Assert.Equal (new[] { "Oltremare AB12" }, Rows (1));
		}

		[Fact]
		public void ServerThatDoesNotAnswerIsGivenUpAfterTimeout ()
		{
			var silent = new TcpListener (IPAddress.Loopback, 0);
			silent.Start ();
			try {
				// The first server accepts connections but never replies, and the Stalled one
				// answers HEAD but never GET. With a 300 ms timeout, both must be given up in turn
				// and the image taken from Italia.
				Images.Files ["/Italia/Images/AB12.jpg"] = Images.Files ["/Stalled/Images/AB12.jpg"] = Jpeg (10);
				Start ("http://127.0.0.1:" + ((IPEndPoint) silent.LocalEndpoint).Port + "/Oltremare/Images;" + Images.Url + "Stalled/Images;" + Images.Url + "Italia/Images",
					e => e.PutString ("Timeout", "300"));

				var clock = Stopwatch.StartNew ();
				Device.Type ("AB12");

				Assert.True (clock.Elapsed < TimeSpan.FromSeconds (10), clock.Elapsed.ToString ());
				Assert.Equal ("imageView1: bitmap 10 bytes", View ("imageView1"));
				Assert.Equal (new[] { "Italia AB12" }, Rows (1));
			} finally {
				silent.Stop ();
			}
		}

		[Fact]
		public void SettingsShowsSavesAndRestartsMainWhichUsesThem ()
		{
			Prefs (e => e.PutString ("Password", "rientro"));
			Device.Start (typeof (Main).Assembly);
			Device.Menu (1);

			Assert.StartsWith ("[Settings]", Device.Screen ());
			Assert.Equal ("serverUrl: \"" + Main.defaultUrl + "\"", View ("serverUrl"));
			Assert.Equal ("password: \"rientro\"", View ("password"));
			Assert.Equal ("timeout: \"2000\"", View ("timeout"));
			Assert.Equal ("portrait: \"Portrait\" checked", View ("portrait"));
			Device.SetText ("server", "127.0.0.1");
			Device.SetText ("serverUrl", Images.Url + "Images");
			Device.SetText ("timeout", "1500");
			Device.Click ("landscape");
			Device.Click ("splitDirs");
			Device.Click ("encryptedImages");
			// ok is expected to write every field to the prefs file and bring Main back. Main then
			// applies Landscape and, with both flags on, asks for the hashed split path.
			Device.Click ("ok");

			var saved = new Android.App.Activity ().GetSharedPreferences (Settings.FileName, FileCreationMode.Private);
			Assert.Equal ("127.0.0.1", saved.GetString ("Server", null));
			Assert.Equal (Images.Url + "Images", saved.GetString ("ServerUrl", null));
			Assert.Equal ("1500", saved.GetString ("Timeout", null));
			Assert.Equal ((int) ScreenOrientation.Landscape, saved.GetInt ("Orientation", -1));
			Assert.True (saved.GetBoolean ("SplitDirs", false) && saved.GetBoolean ("EncryptedImages", false));

			Assert.StartsWith ("[Main] Landscape\n", Device.Screen ());
			Device.Type ("AB12");
			string hash = Hash ("AB12");
			Assert.Contains ("HEAD /Images/" + hash.Substring (0, 2) + "/" + hash + ".jpg", Images.Requests);

			// Close finishes the Main on top. Settings showing beneath means ok started a new Main
			// over Settings instead of finishing it.
			Device.Menu (3);
			Assert.IsType<Settings> (Device.Top);
		}
	}
}
