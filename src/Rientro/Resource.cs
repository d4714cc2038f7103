#pragma warning disable 1591

namespace Rientro {
	
	
	[System.CodeDom.Compiler.GeneratedCodeAttribute("Xamarin.Android.Build.Tasks", "1.0.0.0")]
	public partial class Resource {
		
		static Resource() {
			global::Android.Runtime.ResourceIdManager.UpdateIdValues();
		}
		
		public static void UpdateIdValues() {
            global::PCLCrypto.Resource.String.ApplicationName = global::Rientro.Resource.String.ApplicationName;
			global::PCLCrypto.Resource.String.Hello = global::Rientro.Resource.String.Hello;
		}
		
		public partial class Attribute {
			
			static Attribute() {
				global::Android.Runtime.ResourceIdManager.UpdateIdValues();
			}
			
			private Attribute() {
			}
		}
		
		public partial class Drawable {
			
			// aapt resource value: 0x7f020000
			public const int close = 2130837504;
			
			// aapt resource value: 0x7f020001
			public const int Icon = 2130837505;
			
			// aapt resource value: 0x7f020002
			public const int notfound = 2130837506;
			
			// aapt resource value: 0x7f020003
			public const int running = 2130837507;
			
			// aapt resource value: 0x7f020004
			public const int settings = 2130837508;
			
			// aapt resource value: 0x7f020005
			public const int tos = 2130837509;
			
			static Drawable() {
				global::Android.Runtime.ResourceIdManager.UpdateIdValues();
			}
			
			private Drawable() {
			}
		}
		
		public partial class Id {
			
			// aapt resource value: 0x7f050000
			public const int barcodeText1 = 2131099648;
			
			// aapt resource value: 0x7f050002
			public const int barcodeText2 = 2131099650;
			
			// aapt resource value: 0x7f050005
			public const int button1 = 2131099653;
			
			// aapt resource value: 0x7f05000a
			public const int dbName = 2131099658;
			
			// aapt resource value: 0x7f050004
			public const int editText1 = 2131099652;
			
			// aapt resource value: 0x7f050014
			public const int encryptedImages = 2131099668;
			
			// aapt resource value: 0x7f050001
			public const int imageView1 = 2131099649;
			
			// aapt resource value: 0x7f050003
			public const int imageView2 = 2131099651;
			
			// aapt resource value: 0x7f050007
			public const int label1 = 2131099655;
			
			// aapt resource value: 0x7f050012
			public const int landscape = 2131099666;
			
			// aapt resource value: 0x7f050006
			public const int linearLayout2 = 2131099654;
			
			// aapt resource value: 0x7f050015
			public const int ok = 2131099669;
			
			// aapt resource value: 0x7f05000d
			public const int password = 2131099660;
			
			// aapt resource value: 0x7f050010
			public const int portrait = 2131099664;
			
			// aapt resource value: 0x7f05000f
			public const int radioGroup1 = 2131099663;
			
			// aapt resource value: 0x7f050011
			public const int reversePortrait = 2131099665;
			
			// aapt resource value: 0x7f050009
			public const int server = 2131099657;
			
			// aapt resource value: 0x7f050008
			public const int serverUrl = 2131099656;
			
			// aapt resource value: 0x7f050013
			public const int splitDirs = 2131099667;
			
			// aapt resource value: 0x7f05000e
			public const int textView1 = 2131099662;
			
			// aapt resource value: 0x7f05000c
			public const int timeout = 2131099661;
			
			// aapt resource value: 0x7f05000b
			public const int userId = 2131099659;
			
			static Id() {
				global::Android.Runtime.ResourceIdManager.UpdateIdValues();
			}
			
			private Id() {
			}
		}
		
		public partial class Layout {
			
			// aapt resource value: 0x7f030000
			public const int Main = 2130903040;
			
			// aapt resource value: 0x7f030001
			public const int Settings = 2130903041;
			
			static Layout() {
				global::Android.Runtime.ResourceIdManager.UpdateIdValues();
			}
			
			private Layout() {
			}
		}
		
		public partial class Raw {
			
			// aapt resource value: 0x7f040000
			public const int Error = 2130968576;
			
			// aapt resource value: 0x7f040001
			public const int Good = 2130968577;
			
			static Raw() {
				global::Android.Runtime.ResourceIdManager.UpdateIdValues();
			}
			
			private Raw() {
			}
		}
		
		public partial class String {
			
			// aapt resource value: 0x7f060001
			public const int ApplicationName = 2131034113;
			
			// aapt resource value: 0x7f060005
			public const int Close = 2131034117;
			
			// aapt resource value: 0x7f060000
			public const int Hello = 2131034112;
			
			// aapt resource value: 0x7f060003
			public const int Settings = 2131034115;
			
			// aapt resource value: 0x7f060002
			public const int TakePicture = 2131034114;
			
			// aapt resource value: 0x7f060004
			public const int TermsOfService = 2131034116;
			
			static String() {
				global::Android.Runtime.ResourceIdManager.UpdateIdValues();
			}
			
			private String() {
			}
		}
	}
}
#pragma warning restore 1591
