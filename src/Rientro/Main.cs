/*
 * Shows the stored image for a scanned or typed code and records each successful lookup in the
 * database. Scanner keys are buffered in OnKeyDown until Enter; LoadImage then tries each server
 * URL in turn, decrypts when asked, shows the bitmap through UpdateImages and queues
 * DB.InsertOnTable on the thread pool. OnCreate must run first, because it loads the preferences
 * and sets the static connection settings and Activity that DB reads.
 */
using System;
using System.Linq;
using System.Text;

using System.Security.Cryptography;
using System.IO;
using System.IO.Compression;
using System.Net;
using System.Threading;

using System.Text.RegularExpressions;

using Android.Util;
using Android.App;
using Android.Content;
using Android.Graphics;
using Android.Runtime;
using Android.Views;
using Android.Widget;
using Android.OS;
using Android.Media;
using Android.Hardware;

using Android;

namespace Rientro
{
    [Activity (Label = "Rientro",
               MainLauncher= true,
               Icon="@drawable/icon",
               ScreenOrientation=Android.Content.PM.ScreenOrientation.Portrait,
               Theme = "@android:style/Theme.NoTitleBar"
			  )]
	public class Main : Activity
	{		
		/// <summary>
		/// DB posts its error toasts to this activity, so it is set before any lookup can start.
		/// </summary>
		public static Activity Activity { get; set; }
		/// <summary>
		/// DB reads these four each time it connects, so a change applies to the next query or
		/// insert.
		/// </summary>
		public static string Server { get; set; }
		public static string DBName { get; set; }
		public static string UserID { get; set; }
		public static string Password { get; set; }
		
		string serverUrl=defaultUrl;
        int     timeout=2000;

		protected override void OnCreate (Bundle bundle)
		{

			base.OnCreate (bundle);
			
			Activity=this;

			// Set our view from the "main" layout resource
			SetContentView (Resource.Layout.Main);

			imageView1=FindViewById<ImageView> (Resource.Id.imageView1);
			imageView1.SetImageResource (Resource.Drawable.running);

			
			
			imageView2=FindViewById<ImageView> (Resource.Id.imageView2);
			imageView2.SetImageResource (Resource.Drawable.running);
			

			ISharedPreferences prefs=GetSharedPreferences(Settings.FileName, FileCreationMode.Private);					
			RequestedOrientation=(Android.Content.PM.ScreenOrientation)prefs.GetInt ("Orientation", (int) Android.Content.PM.ScreenOrientation.Portrait);
			serverUrl=prefs.GetString ("ServerUrl", defaultUrl);
			
			// A non-numeric Timeout preference is ignored, which leaves 2000 milliseconds for both
			// downloads and HEAD checks.
			try {
				timeout=Int32.Parse(prefs.GetString ("Timeout", "2000"));
			} catch {}
			webClient.Timeout=timeout;
			
			splitDirs=prefs.GetBoolean("SplitDirs", false);
			encryptedImages=prefs.GetBoolean("EncryptedImages", false);
			
			Server=prefs.GetString ("Server", "192.168.8.116");
			DBName=prefs.GetString ("DBName", "rientro");
			UserID=prefs.GetString ("UserID", "postgres");
			Password=prefs.GetString ("Password", "PASSWORD_PLACEHOLDER");
		
			
			goodPlayer=MediaPlayer.Create(this, Resource.Raw.Good);
			errorPlayer=MediaPlayer.Create(this, Resource.Raw.Error);
						

			// get our button from the layout resource,
			// and attach an event to it
            Button button = FindViewById<Button> (Resource.Id.button1);
			
			button.Click += delegate {					
				    string code=FindViewById<EditText> (Resource.Id.editText1).Text;
				    // With encrypted images the code doubles as the decryption key, and an empty
				    // key means no decryption.
				    LoadImage(code, (encryptedImages==true)?code:"");
				
			};
			
			
		}
		
		String barcode = "";
		String previousBarcode="";
		String lastBarcode="";
					
		/// <summary>
		/// For example, "ab-12" becomes "AB12". The zero characters that non-character keys add to
		/// the buffer are dropped too.
		/// </summary>
		public static string RemoveSpecialCharacters(string str) 
        {

            return Regex.Replace(str, @"[^a-zA-Z0-9_. ]+", "",RegexOptions.Compiled).ToUpper();
        }
		
		/// <summary>
		/// Throws once start+len passes the end of s, so callers check the length first.
		/// </summary>
		private string MySubstring(string s, int start, int len)
		{
		   string sret="";
		   for(int i=start; i<start+len; i++)
				sret+=s[i];
					
			return sret;
		}
		
		/// <summary>
		/// Each key adds its character until Enter ends the code. A code that cleans to empty, or
		/// equals the last one, is ignored, so a double scan is neither reloaded nor recorded. The
		/// buffer is cleared either way and Enter is consumed.
		/// </summary>
		public override bool OnKeyDown (Keycode keyCode, KeyEvent e) {
			if (keyCode == Keycode.Enter) {
			  String newBarcode =	RemoveSpecialCharacters(barcode);
			  if (newBarcode.Length>0 && lastBarcode !=newBarcode) 
			  {
				previousBarcode=lastBarcode;
				lastBarcode=newBarcode;
				RunOnUiThread(()=> {
				   FindViewById<TextView> (Resource.Id.barcodeText2).Text=FindViewById<TextView> (Resource.Id.barcodeText1).Text;	
				   FindViewById<TextView> (Resource.Id.barcodeText1).Text=newBarcode;	    
 				   });		
				   
			      LoadImage(newBarcode, (encryptedImages==true)?newBarcode:"");

			  }	  		  
			  barcode = "";
			  return true;
			} else {
			  barcode += (char) e.UnicodeChar;
			  Log.Debug(tag, barcode + "\n");
			  return base.OnKeyDown (keyCode, e);
			}
		}
		
		string[] ServerUrl { get {return serverUrl.Split(';'); } }
		
		/// <summary>
		/// Encrypted names are 32 upper-case hex characters, optionally under a folder named by
		/// their first two. A plain code goes under a folder of its first four characters only when
		/// splitting and when it is at least four long: "ABCD123" gives ABCD/ABCD123.jpg, "ABC"
		/// gives ABC.jpg.
		/// </summary>
		string FileName(string code)
		{
		  string sret="";		
		
		  if (encryptedImages) 
		  {			
			// The salt array is made the same way on every call, so one code always maps to one
			// name. The dashes that BitConverter puts between the 16 bytes are then removed.
			Rfc2898DeriveBytes Key = new Rfc2898DeriveBytes(code, new byte[8]);
			string result = BitConverter.ToString(Key.GetBytes(16));			
			string encryptedCode=result.Replace("-", "");
			if (splitDirs)
			    sret=System.IO.Path.Combine(MySubstring(encryptedCode, 0, 2), encryptedCode + ".jpg");
			else
				sret=encryptedCode + ".jpg";			
		  } 
		  else 
		  {

			if (code.Length>=4 && splitDirs)
			    sret=System.IO.Path.Combine(MySubstring(code, 0, 4), code + ".jpg");
			else
				sret=code + ".jpg";
		  }
		
		  return sret;
		}

		/// <summary>
		/// Gives the value stored in CODICE: the same hex string the file name uses when images are
		/// encrypted, otherwise the code unchanged.
		/// </summary>
		string Code(string code)
		{
		   string sret="";		
		
		   if (encryptedImages) 
		   {			
			 Rfc2898DeriveBytes Key = new Rfc2898DeriveBytes(code, new byte[8]);
			 string result = BitConverter.ToString(Key.GetBytes(16));			
			 sret=result.Replace("-", "");
		   } 
		   else 
		   {
     	     sret=code;
		   }
		   
		   return sret;
		}
		
		public override bool OnCreateOptionsMenu (IMenu menu)
		{
			base.OnCreateOptionsMenu (menu);

			menu.Add (0, 1, 1, Resource.String.Settings).SetIcon (Resource.Drawable.settings);
			menu.Add (0, 2, 2, Resource.String.TermsOfService).SetIcon (Resource.Drawable.tos);	
			menu.Add (0, 3, 3, Resource.String.Close).SetIcon (Resource.Drawable.close);					
			return true;
		}

		/// <summary>
		/// Item 1 opens Settings and item 3 closes the activity. Item 2, like item 1 after its
		/// break, goes to the base handler.
		/// </summary>
		public override bool OnOptionsItemSelected (IMenuItem item)
		{
			switch (item.ItemId) {				
				case 1:
				 Intent intent = new Intent(this, typeof(Settings));
                 intent.PutExtra("FirstData", "Data from FirstActivity");
                 StartActivity(intent);
				break;

				case 3:
				 Finish();
				 return true;
			}
			return base.OnOptionsItemSelected (item);
		}
		
		// WebClient has no timeout of its own: each request it makes gets the Timeout setting.
		class TimedWebClient : WebClient
		{
			public int Timeout;
			protected override WebRequest GetWebRequest(Uri address)
			{
				WebRequest request=base.GetWebRequest(address);
				request.Timeout=Timeout;
				return request;
			}
		}
		TimedWebClient webClient=new TimedWebClient();
		private ImageView imageView1, imageView2;
				
		Bitmap previousImage=null, lastImage=null;		
		MediaPlayer goodPlayer, errorPlayer;
		bool splitDirs=false;
		bool encryptedImages=false;
		
		/// <summary>
		/// A HEAD request checks presence without downloading. Any WebException, including a
		/// not-found status or a timeout, counts as missing.
		/// </summary>
		bool FileExists(string url)
        {
            HttpWebResponse response = null;

            var request = (HttpWebRequest)WebRequest.Create(url);
            request.Method = "HEAD";
            request.Timeout=timeout;

            bool exists;
            try
            {
                response = (HttpWebResponse)request.GetResponse();
                exists = true;
            }
            catch (WebException)
            {
                exists = false;
            }
            finally
            {
                if (response != null)
                    response.Close();
            }

            return exists;
        }		
		
		
		/// <summary>
		/// Returns at the first URL that works; an exception from the check, download, decryption
		/// or decoding moves on to the next URL. When none works, lastBarcode is cleared so the
		/// same code can be scanned again.
		/// </summary>
		void LoadImage(String code, String key)
		{
 		    string name=FileName(code);
			
		    foreach(string url in this.ServerUrl)
		    {
		 	  try {
				if (!FileExists(System.IO.Path.Combine(url, name))) continue;
				byte[] imageData=webClient.DownloadData(System.IO.Path.Combine(url, name));		
				
				if (key.Length>0)
				{
					// The RC2 key is derived from key just as FileName derives names, giving 16
					// bytes, with a constant 8-byte IV.
					Rfc2898DeriveBytes Key = new Rfc2898DeriveBytes(key, new byte[8]);
					byte[] InitVectorBytes=new byte[8];

					RC2CryptoServiceProvider rc2 = new RC2CryptoServiceProvider();
					rc2.Key = Key.GetBytes(16);
					rc2.IV = InitVectorBytes;

					MemoryStream memDes=new MemoryStream();
					CryptoStream csD=new CryptoStream(memDes, rc2.CreateDecryptor(), CryptoStreamMode.Write);
					csD.Write(imageData, 0, imageData.Length);
					// Closing flushes the final block and strips padding before ToArray, which
					// still works on the closed MemoryStream.
					csD.Close();
					imageData=memDes.ToArray();
				}
				goodPlayer.Start();
				UpdateImages(BitmapFactory.DecodeStream(new MemoryStream(imageData)));
				
				Rientri rientro=new Rientri();
				// The segment before the last becomes PARCO, so a base URL ending in /Alpha/Images
				// gives "Alpha". The split uses the platform separator, which is '/' on Android.
				string[] nameDir=url.Split(System.IO.Path.DirectorySeparatorChar);
				if (nameDir.Length>=2)
				   rientro.PARCO=nameDir[nameDir.Length-2];
				rientro.CODICE=Code(code);
				
				// The insert runs off the UI thread with rientro as the state object. The image is
				// already shown and the insert's result is not checked.
				ThreadPool.QueueUserWorkItem (delegate (object s) {
					 DB.InsertOnTable(s);
				}, rientro);
					
			  } catch (Exception) {continue; }
			  return;
			}
			
			errorPlayer.Start();
			lastBarcode="";
			UpdateImages(null);		   
		}
		
		/// <summary>
		/// The bitmap from two steps back is disposed, the latest one moves to the lower view and
		/// the new one goes to the top; a null slot shows the not-found picture. The parameter
		/// shadows the field, hence the this. prefix.
		/// </summary>
		void UpdateImages(Bitmap lastImage)
		{
			   if (this.previousImage!=null)
					  this.previousImage.Dispose();
					this.previousImage=this.lastImage;

					if (this.previousImage!=null)
						RunOnUiThread (() => {imageView2.SetImageBitmap(this.previousImage);});
					else
						RunOnUiThread (() => {imageView2.SetImageResource(Resource.Drawable.notfound);});
					
					
					this.lastImage=lastImage;
					if (this.lastImage != null)
						RunOnUiThread (() => {imageView1.SetImageBitmap(this.lastImage);});
					else
						RunOnUiThread (() => {imageView1.SetImageResource(Resource.Drawable.notfound);});		   
			
		}
		
		
		const string tag="Rientro";
		protected override void OnStart () {
			base.OnStart ();
			Log.Debug (tag, "In the OnStart() event");
		}

		protected override void OnRestart () {
			base.OnRestart ();
			Log.Debug (tag, "In the OnRestart() event");
		}

		protected override void OnResume () {
			base.OnResume ();
 			Log.Debug (tag, "In the OnResume() event");
		}

		protected override void OnPause () {
			base.OnPause ();
			Log.Debug (tag, "In the OnPause() event");
		}

		protected override void OnStop () {
			base.OnStop ();
			Log.Debug (tag, "In the OnStop() event");
		}

		protected override void OnDestroy () {
			
			if (goodPlayer!=null)
				goodPlayer.Release();
			goodPlayer=null;

			if (errorPlayer!=null)
				errorPlayer.Release();
			errorPlayer=null;			
		
			base.OnDestroy ();
			Log.Debug (tag, "In the OnDestroy() event");
		}
       
		/// <summary>
		/// Used when no ServerUrl preference is saved: two base URLs separated by a semicolon.
		/// </summary>
		public const string defaultUrl ="http://192.168.8.116/Oltremare/Images;http://192.168.8.116/Italia/Images";
	}
}
