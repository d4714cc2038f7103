/*
 * Lets the user view and edit the app's stored connection, timeout, orientation and image options,
 * which are kept in a private shared-preferences file. OnCreate reads each stored value into the
 * layout's fields and wires the OK button and three orientation radio buttons. Unsaved values fall
 * back to defaults held on Main, or to fixed literals for the timeout and the flags. The radio
 * handlers only update the orientation field through the CurrentOrientation property, which also
 * syncs the buttons' checked state. OkClicked writes every field back through one editor, commits,
 * and starts the Main activity.
 */
using System;
using Android.App;
using Android.Content;
using Android.Widget;
using Android.OS;
using Android.Runtime;
using Android.Content.PM;
using Android.Telephony;
using PCLCrypto;

namespace Rientro
{
  [Activity (Label = "Settings")]			
  public class Settings : Activity
  {
    /// <summary>
    /// OnCreate and OkClicked both open the preferences file by this name, so values are loaded
    /// from and saved to the same place.
    /// </summary>
    public const String FileName = "Rientro.xml";
    private RadioButton portrait;
    private RadioButton reversePortrait;
    private RadioButton landscape;
    /// <summary>
    /// Holds the orientation last loaded or clicked; OkClicked saves this value, not the
    /// orientation the screen is actually using.
    /// </summary>
    private ScreenOrientation currentOrientation;

    protected override void OnCreate (Bundle bundle)
    {
      base.OnCreate (bundle);
      // The layout must be set before any FindViewById call below, or those lookups would not find
      // the views.
      SetContentView (Resource.Layout.Settings);

      Button okButton = FindViewById<Button> (Resource.Id.ok);
      okButton.Click += new EventHandler (OkClicked);

      ISharedPreferences Config   = GetSharedPreferences(FileName, FileCreationMode.Private);
      EditText eServerUrl         = FindViewById<EditText>(Resource.Id.serverUrl);
      eServerUrl.Text             = Config.GetString("ServerUrl", Main.defaultUrl);

      EditText eServer            = FindViewById<EditText>(Resource.Id.server);
      eServer.Text                = Config.GetString("Server",   Main.Server);

      EditText eDBName            = FindViewById<EditText>(Resource.Id.dbName);
      eDBName.Text                = Config.GetString("DBName",   Main.DBName);

      EditText eUserID            = FindViewById<EditText>(Resource.Id.userId);
      eUserID.Text                = Config.GetString("UserID",   Main.UserID);

      EditText ePassword          = FindViewById<EditText>(Resource.Id.password);
      ePassword.Text              = Config.GetString("Password", Main.Password);

      EditText eTimeout           = FindViewById<EditText>(Resource.Id.timeout);
      // Timeout is kept as text, defaulting to the string "2000", and is saved back as whatever
      // text the field holds.
      eTimeout.Text               = Config.GetString("Timeout", "2000");

      portrait         = FindViewById<RadioButton>(Resource.Id.portrait);
      reversePortrait  = FindViewById<RadioButton>(Resource.Id.reversePortrait);
      landscape        = FindViewById<RadioButton>(Resource.Id.landscape);

      portrait.Click        += new EventHandler (PortraitClick);
      reversePortrait.Click += new EventHandler (ReversePortraitClick);
      landscape.Click       += new EventHandler (LandscapeClick);

      // The stored int is cast straight to ScreenOrientation.
      // Setting the property also updates the radio buttons, so it must run after they are found
      // above.
      CurrentOrientation    = (ScreenOrientation)Config.GetInt("Orientation", (int) ScreenOrientation.Portrait);
      // Only the two portrait values are applied to the screen; a stored Landscape falls to
      // default and requests Portrait while its radio button stays checked. Clicking a button
      // later does not change RequestedOrientation.
      switch (CurrentOrientation) {
      case ScreenOrientation.Portrait: 
        RequestedOrientation = ScreenOrientation.Portrait;  
        break;

      case ScreenOrientation.ReversePortrait:
        RequestedOrientation = ScreenOrientation.ReversePortrait;  
        break;

      default:
        RequestedOrientation = ScreenOrientation.Portrait;  
        break;
      }

      CheckBox splitDirs = FindViewById<CheckBox> (Resource.Id.splitDirs);
      // Both flags read as false when they have never been saved.
      splitDirs.Checked = Config.GetBoolean ("SplitDirs", false);

      CheckBox encryptedImages = FindViewById<CheckBox> (Resource.Id.encryptedImages);
      encryptedImages.Checked = Config.GetBoolean("EncryptedImages", false);

      }

      void OkClicked (object sender, EventArgs e) {
        ISharedPreferences Config         = GetSharedPreferences(FileName, FileCreationMode.Private);
        // All changes go into one editor and take effect only at Commit, and each removed key is
        // written again below. SplitDirs and EncryptedImages are not removed but are simply
        // overwritten.
        ISharedPreferencesEditor editor   = Config.Edit();
        editor.Remove("ServerUrl");
        editor.Remove("Server");
        editor.Remove("DBName");
        editor.Remove("UserID");
        editor.Remove("Password");
        editor.Remove("Timeout");
        editor.Remove("Orientation");

        // Values are read fresh from the views rather than from fields, so each is saved exactly
        // as typed, including empty text.
        String serverUrl    = FindViewById<EditText>(Resource.Id.serverUrl).Text;
        editor.PutString("ServerUrl", serverUrl);

        String server       = FindViewById<EditText>(Resource.Id.server).Text;
        editor.PutString("Server", server);

        String dbname       = FindViewById<EditText>(Resource.Id.dbName).Text;
        editor.PutString("DBName",   dbname); 

        String userID       = FindViewById<EditText>(Resource.Id.userId).Text;
        editor.PutString("UserID", userID);

        String password     = FindViewById<EditText>(Resource.Id.password).Text;
        editor.PutString("Password", password);

        String timeout      = FindViewById<EditText>(Resource.Id.timeout).Text;
        editor.PutString("Timeout", timeout);

        // Uses the backing field, e.g. Landscape if that button was last clicked, even though the
        // screen stayed in portrait.
        editor.PutInt("Orientation", (int) currentOrientation);

        editor.PutBoolean("SplitDirs", FindViewById<CheckBox> (Resource.Id.splitDirs).Checked);

        editor.PutBoolean("EncryptedImages", FindViewById<CheckBox> (Resource.Id.encryptedImages).Checked);

        // Commit writes synchronously, so the save has finished before Main is started.
        editor.Commit();

        Intent intent = new Intent(this, typeof(Main));
        // The extra is a fixed string and carries none of the saved settings.
        intent.PutExtra("FirstData", "Data from FirstActivity");
        StartActivity(intent);

      }

      /// <summary>
      /// Routing every assignment through this property keeps the field and the checked radio
      /// button in step.
      /// </summary>
      private ScreenOrientation CurrentOrientation {
        get {
          return currentOrientation;
        }
        set {
          currentOrientation = value;
          // Only these three values move the checked state; any other stored number leaves every
          // button as it was.
          switch (currentOrientation) {
          case ScreenOrientation.Portrait:
            portrait.Checked = true;
            reversePortrait.Checked = false;
            landscape.Checked = false;
            break;

          case ScreenOrientation.ReversePortrait:
            portrait.Checked = false;
            reversePortrait.Checked = true;
            landscape.Checked = false;
            break;

          case ScreenOrientation.Landscape:
            portrait.Checked = false;
            reversePortrait.Checked = false;
            landscape.Checked = true;
            break;
          }
        }
    }

    /// <summary>
    /// Each handler only records the choice; nothing is saved until OK is pressed.
    /// </summary>
    void PortraitClick (object sender, EventArgs e) {
      CurrentOrientation = ScreenOrientation.Portrait;
    }

    void ReversePortraitClick (object sender, EventArgs e) {
      CurrentOrientation = ScreenOrientation.ReversePortrait;
    }

    void LandscapeClick (object sender, EventArgs e) {
      CurrentOrientation = ScreenOrientation.Landscape;
    }

  }
}
