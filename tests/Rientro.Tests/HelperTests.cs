using System.Linq;
using Shared;
using Xunit;

namespace Rientro.Tests
{
	public class HelperTests : AppTest
	{
		[Fact]
		public void InsertFillsIdentityAndQueriesReturnRows ()
		{
			Start (Images.Url + "Images");
			var first = new Rientri { PARCO = "Oltremare", CODICE = "AB12" };
			var second = new Rientri { PARCO = "Italia", CODICE = "CD34" };

			Assert.True (DB.InsertOnTable (first));
			Assert.True (DB.InsertOnTable (second));
			Assert.True (first.ID > 0 && second.ID > first.ID);

			var all = DB.QueryOnTable<Rientri> ("Rientri", "WHERE \"PARCO\" = 'Oltremare'");
			Assert.Equal (new[] { (first.ID, "AB12") }, all.Select (r => (r.ID, r.CODICE)));

			var listed = DB.QueryOnTable<Rientri> ("Rientri", new[] { "CODICE" }, "ORDER BY \"ID\"");
			Assert.Equal (new[] { (0L, "", "AB12"), (0L, "", "CD34") }, listed.Select (r => (r.ID, r.PARCO, r.CODICE)));

			var named = DB.QueryOnTable<Rientri> ("Rientri", "WHERE \"CODICE\" = :code AND \"PARCO\" = :parco", "CD34", "Italia");
			Assert.Equal (new[] { second.ID }, named.Select (r => r.ID));
		}

		[Fact]
		public void UtilsSerializeRoundTripsAndParseFallsBackToZero ()
		{
			var back = Utils.DeSerialize<WandData> (Utils.Serialize (new WandData (7, "wand")));

			Assert.Equal ((7, WandData.Type.ping, "wand"), (back.id, back.type, back.ip));
			Assert.Equal (12, "12".Parse ());
			Assert.Equal (0, "x".Parse ());
		}
	}
}
