using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Security.Cryptography;
using System.Threading;
using System.Threading.Tasks;
using Android.App;
using Android.Content;
using Npgsql;
using Xunit;

[assembly: CollectionBehavior (DisableTestParallelization = true)]

namespace Rientro.Tests
{
	// Main keeps static state: each test clears the prefs file and the table, then starts the app as the device does.
	public abstract class AppTest : IDisposable
	{
		const string Database = "Host=127.0.0.1;Username=postgres;Password=rientro;Database=rientro";

		protected readonly ImageServer Images = new ImageServer ();

		protected AppTest ()
		{
			Directory.CreateDirectory ("shared_prefs");
			File.Delete (Path.Combine ("shared_prefs", Settings.FileName));
			using var db = new NpgsqlConnection (Database);
			db.Open ();
			new NpgsqlCommand ("TRUNCATE \"Rientri\"", db).ExecuteNonQuery ();
		}

		protected static void Prefs (Action<ISharedPreferencesEditor> set)
		{
			var editor = new Activity ().GetSharedPreferences (Settings.FileName, FileCreationMode.Private).Edit ();
			set (editor);
			editor.Commit ();
		}

		protected static void Start (string serverUrl, Action<ISharedPreferencesEditor> more = null)
		{
			Prefs (e => {
				e.PutString ("Server", "127.0.0.1").PutString ("Password", "rientro").PutString ("ServerUrl", serverUrl);
				more?.Invoke (e);
			});
			Device.Start (typeof (Main).Assembly);
		}

		protected static string View (string id)
		{
			return Device.Screen ().Split ('\n').First (l => l.StartsWith (id + ":"));
		}

		protected static byte[] Jpeg (int length)
		{
			var bytes = new byte [length];
			bytes [0] = 0xFF; bytes [1] = 0xD8; bytes [2] = 0xFF;
			return bytes;
		}

		// The name that EncryptedImages looks for: PBKDF2 of the code, in hex; it is also the RC2 key.
		protected static string Hash (string code)
		{
			return Convert.ToHexString (Rfc2898DeriveBytes.Pbkdf2 (code, new byte [8], 1000, HashAlgorithmName.SHA1, 16));
		}

		// The rows "PARCO CODICE" in ID order, once the pool thread has inserted `count` of them.
		protected static List<string> Rows (int count)
		{
			using var db = new NpgsqlConnection (Database);
			db.Open ();
			for (int i = 0; ; i++) {
				var rows = new List<string> ();
				using (var reader = new NpgsqlCommand ("SELECT \"PARCO\", \"CODICE\" FROM \"Rientri\" ORDER BY \"ID\"", db).ExecuteReader ())
					while (reader.Read ())
						rows.Add (reader.GetString (0) + " " + reader.GetString (1));
				if (rows.Count >= count || i == 100)
					return rows;
				Thread.Sleep (100);
			}
		}

		public void Dispose () { Images.Dispose (); }
	}

	// A static image server on 127.0.0.1 (GET and HEAD) that records what it is asked; under /Stalled/ it answers HEAD only.
	public sealed class ImageServer : IDisposable
	{
		readonly HttpListener listener = new HttpListener ();
		public readonly Dictionary<string, byte[]> Files = new Dictionary<string, byte[]> ();
		public readonly List<string> Requests = new List<string> ();
		public readonly string Url = "http://127.0.0.1:" + FreePort () + "/";

		public ImageServer ()
		{
			listener.Prefixes.Add (Url);
			listener.Start ();
			Task.Run (Serve);
		}

		static int FreePort ()
		{
			var probe = new TcpListener (IPAddress.Loopback, 0);
			probe.Start ();
			int port = ((IPEndPoint) probe.LocalEndpoint).Port;
			probe.Stop ();
			return port;
		}

		async Task Serve ()
		{
			while (true) {
				HttpListenerContext c;
				try { c = await listener.GetContextAsync (); } catch { return; }
				lock (Requests) Requests.Add (c.Request.HttpMethod + " " + c.Request.Url.AbsolutePath);
				if (c.Request.HttpMethod == "GET" && c.Request.Url.AbsolutePath.StartsWith ("/Stalled/"))
					continue; // answers HEAD, never GET
				if (Files.TryGetValue (c.Request.Url.AbsolutePath, out byte[] file)) {
					c.Response.ContentLength64 = file.Length;
					if (c.Request.HttpMethod == "GET")
						c.Response.OutputStream.Write (file);
				} else
					c.Response.StatusCode = 404;
				c.Response.Close ();
			}
		}

		public void Dispose () { listener.Close (); }
	}
}
