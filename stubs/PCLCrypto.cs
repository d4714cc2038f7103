// Stand-in for PCLCrypto's generated resource class, which the app's Resource.cs fills in; NuGet here doesn't serve PCLCrypto.
namespace PCLCrypto
{
	public partial class Resource
	{
		public partial class String
		{
			public static int ApplicationName;
			public static int Hello;
		}
	}
}
