/*
 * Row written by DB.InsertOnTable into table Rientri; ID receives the key the database returns.
 */
using System;

namespace Rientro
{
	public class Rientri
	{
		public Rientri()
		{
			DATA=DateTime.Now;
			PARCO="";
			CODICE="";
		}
		
		[Identity]
		public Int64 ID {get;set;}
		public String PARCO {get;set;}
		public String CODICE {get; set;}
		public DateTime DATA {get;set;}
		

	}
}
