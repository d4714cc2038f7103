/*
 * Checks the DB helper against the live Rientri table, along with two Utils helpers. Inserts are
 * expected to fill ID from the identity column in rising order. Queries take a WHERE or ORDER BY
 * tail, an optional column list, and values bound in order to :names. A second Rientri type, with
 * a decimal ID and no identity, must insert under a culture that writes decimals with a comma.
 * WandData must survive Serialize and DeSerialize, and Parse must give 0 for text that is no
 * number.
 */
using System;
using System.Globalization;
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
			// Only CODICE is read, so ID is expected to stay 0 and PARCO to come back as an empty
			// string rather than null.
			Assert.Equal (new[] { (0L, "", "AB12"), (0L, "", "CD34") }, listed.Select (r => (r.ID, r.PARCO, r.CODICE)));

			var named = DB.QueryOnTable<Rientri> ("Rientri", "WHERE \"CODICE\" = :code AND \"PARCO\" = :parco", "CD34", "Italia");
			Assert.Equal (new[] { second.ID }, named.Select (r => r.ID));

			// No identity, a value left null, a decimal under a culture that writes "7,0" and "21.05.00".
			CultureInfo culture = CultureInfo.CurrentCulture;
			CultureInfo.CurrentCulture = new CultureInfo ("da-DK");
			try {
				Assert.True (DB.InsertOnTable (new Resi.Rientri { ID = 7.0m, CODICE = "EF56", DATA = DateTime.Now }));
			} finally {
				CultureInfo.CurrentCulture = culture;
			}
			// The int 7 must match the row inserted with decimal 7.0, and the PARCO that was never
			// set must be stored as NULL.
			Assert.Single (DB.QueryOnTable<Rientri> ("Rientri", "WHERE \"ID\" = :id AND \"PARCO\" IS NULL AND \"CODICE\" = :code", 7, "EF56"));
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

namespace Resi
{
	// Rientri as another caller may declare it: no identity column.
	public class Rientri
	{
		public decimal ID { get; set; }
		public string PARCO { get; set; }
		public string CODICE { get; set; }
		public DateTime DATA { get; set; }
	}
}
