/*
 * Writes an object's public properties to a PostgreSQL table as one row, and reads rows back into
 * new objects by matching columns to properties by name through reflection. Each call opens its
 * own connection from the static Server, UserID, Password and DBName on Main, so those must be set
 * first. InsertOnTable leaves out a property marked with IdentityAttribute and writes the returned
 * key into it. The QueryOnTable overloads differ only in how the SELECT is built and whether
 * filter placeholders get values.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Text.RegularExpressions;
using System.Globalization;
using Npgsql;

using Android;
using Android.Util;
using Android.Content;
using Android.Content.PM;
using Android.App;
using Android.OS;
using Android.Runtime;
using Android.Views;
using Android.Widget;
using Android.Database;
using Android.Database.Sqlite;

using Shared;

namespace Rientro
{
	/// <summary>
	/// Marks the property that InsertOnTable omits from the insert and fills afterwards from the
	/// RETURNING value.
	/// </summary>
	[AttributeUsage(AttributeTargets.Field | AttributeTargets.Property,AllowMultiple=true)]
	public class IdentityAttribute : Attribute
	{
		public IdentityAttribute() {}
	}

	public class DB
	{
		/// <summary>
		/// Column names and values come from walking the same properties array in the same order,
		/// so they line up by position. Database errors that the fallback below does not recover
		/// are shown as a toast and give false.
		/// </summary>
		public static bool InsertOnTable(object objGen) 
		{

			string connectionString=String.Format("Server={0};Port=5432;User Id={1};Password={2};Database={3};", Main.Server, Main.UserID, Main.Password,Main.DBName);
			NpgsqlConnection dbcon=new NpgsqlConnection(connectionString);

			string sql="";
			List<object> textValues=new List<object>();
			try 
			{ 
				dbcon.Open();
			
				Type type=objGen.GetType();
				PropertyInfo[] props=type.GetProperties();				
				// The table is the second dot-separated part of the full type name, so
				// Rientro.Rientri gives Rientri.
				string[] fullType=type.ToString().Split('.');
				string tableName=fullType[1];
 
				// Stays -1 when no property is marked, and then no RETURNING clause is added.
				int idxId=-1;
				String typeName;		
				sql = "INSERT INTO \"" + tableName + "\" (";			
			
				for (int i=0; i < props.Length; i++)
				{				
				   Object[] attrs=props[i].GetCustomAttributes(typeof(IdentityAttribute),true);
				   if (attrs.Length > 0) idxId=i;
				   else 
				   {
				      sql=sql+"\""+props[i].Name+ "\"";
				      if (i < props.Length - 1) {sql += ",";}						
				   }	
				}
				// Removes the comma left over when the identity property comes last.
				sql = sql.TrimEnd(',') + " ) VALUES (";        
				// Stops before the last property, which is written below without a trailing comma.
				for (int i = 0; i < props.Length - 1; i++) 
				{			   				
				    if (i != idxId) {							
					   object val=props[i].GetValue(objGen,null);
					   if (val==null) { sql+="NULL,"; continue; }
					   string[] fullTypeI=val.GetType().ToString().Split('.');
					   typeName=fullTypeI[1];
					   // System.String gives String here. Strings become parameters :p0, :p1 and
					   // so on, each numbered by how many strings came before it.
					   if (typeName.Equals("String")) {                   
						   sql=sql+":p"+textValues.Count+",";
						   textValues.Add(val);
						} 
						else if (typeName.Equals("DateTime"))
						{						
						   // Dates go inline as invariant MM/dd/yyyy HH:mm:ss in quotes. Other
						   // values use invariant Convert.ToString, so decimals use a dot.
						   DateTime dtVal=Convert.ToDateTime(val.ToString());
						   sql+="'"+dtVal.ToString("d", CultureInfo.InvariantCulture)+" "+dtVal.ToString("T", CultureInfo.InvariantCulture)+"',";
						}
						else {
							sql=sql+Convert.ToString(val, CultureInfo.InvariantCulture)+",";
						}
					}     					
				}
			    object val1=props[props.Length - 1].GetValue(objGen,null);
				// When the identity property is last, only the previous value's trailing comma is
				// removed.
				if (idxId == props.Length - 1) sql=sql.TrimEnd(',');
				else if (val1 == null) sql+="NULL";
				else {
				string[] fullType1=val1.GetType().ToString().Split('.');
				typeName=fullType1[1];
				if (typeName.Equals("String")) {
				   sql=sql+":p"+textValues.Count;
				   textValues.Add(val1);
				}
				else if (typeName.Equals("DateTime"))
				{
				   DateTime dtVal=Convert.ToDateTime(val1.ToString());
				   sql+="'"+dtVal.ToString("d", CultureInfo.InvariantCulture)+" "+dtVal.ToString("T", CultureInfo.InvariantCulture)+"'";
				}
				else
				   sql+=Convert.ToString(val1, CultureInfo.InvariantCulture);
				}
			    // sql stays without its closing parenthesis so the fallback below can close it
			    // without RETURNING.
			    string sql1="";
				if (idxId>=0)
				   sql1= sql+ ") RETURNING \"" + props[idxId].Name + "\";";
				else
				   sql1= sql+ ");";
					
	        
		        NpgsqlCommand dbcmd = new NpgsqlCommand(sql1, dbcon);
				for (int k=0; k < textValues.Count; k++)
					dbcmd.Parameters.AddWithValue(":p"+k, textValues[k]);
								
	            object id = dbcmd.ExecuteScalar();
				if (idxId>=0)
				{
					// ChangeType converts the returned key to the property's type, such as Int64
					// for Rientri.ID.
					props[idxId].SetValue(objGen,Convert.ChangeType(id, props[idxId].PropertyType));
	            }
							
				return(true);
			}
		
			catch (NpgsqlException ex)             
			{				
				// For this SqlState the same insert is retried without RETURNING, reusing the
				// string parameters; the identity property then keeps its old value.
				if (ex.SqlState == "42601") 
				{
				   try
				   {
					 NpgsqlCommand dbcmd = new NpgsqlCommand(sql + ");", dbcon);
					 for (int k=0; k < textValues.Count; k++)
						dbcmd.Parameters.AddWithValue(":p"+k, textValues[k]);
					 dbcmd.ExecuteNonQuery();
					 return true;
				   }
				   catch(Exception e)            
				   {				 					  
					  // The toast is posted to the UI thread because Main calls this method from a
					  // thread-pool thread.
					  Main.Activity.RunOnUiThread(()=> Toast.MakeText(Main.Activity, e.Message, ToastLength.Short).Show());
				   }				
				}
				else
				Main.Activity.RunOnUiThread(()=> Toast.MakeText(Main.Activity, ex.Message, ToastLength.Short).Show());
			}
			finally {
				dbcon.Close();
			} 
			return (false);					
		}
		
		/// <summary>
		/// Appends filter verbatim after the table name, for example a WHERE or ORDER BY clause.
		/// Any failure returns the rows gathered so far, possibly none.
		/// </summary>
		public static List<T> QueryOnTable<T>(string table, string filter)
		{	
			List<T> retList = new List<T>();

			Type type=typeof(T);

			try
			{
				string sql="SELECT * FROM \"" + table + "\" " + filter;

				string connectionString=String.Format("Server={0};Port=5432;User Id={1};Password={2};Database={3};", Main.Server, Main.UserID, Main.Password,Main.DBName);
				NpgsqlConnection dbcon=new NpgsqlConnection(connectionString);
						
				dbcon.Open();	
			
				try
				{
 									
				  NpgsqlCommand dbcmd = new NpgsqlCommand(sql, dbcon);
				  NpgsqlDataReader reader = dbcmd.ExecuteReader();

				  while(reader.Read()) 
				  {
					  try
					  {
					      // T needs a public parameterless constructor; a row whose object cannot
					      // be made is skipped.
					      T obj = (T)Activator.CreateInstance(typeof(T));	
						  PropertyInfo[] props=type.GetProperties();
						  for(int j=0;j<props.Length; j++)
						  {
							 try 
							 {
							    // A property with no same-named column, or whose value does not
							    // fit (such as DBNull into a string), throws here and keeps its
							    // constructor value.
							    int ord=reader.GetOrdinal( props[j].Name);							
							    object val=reader.GetValue(ord);
							
                                props[j].SetValue(obj, val,null);
							 }
							 catch {}
						  }
	
					      retList.Add(obj);
					  } 
					  catch {}
				   }

				} catch(Exception)            
				{
				}		
				dbcon.Close();			
			}
			catch {}

			return retList;		
		}

        /// <summary>
        /// Selects only the names in paramList that are also properties of T, so {"PARCO","CODICE"}
        /// gives SELECT "PARCO","CODICE" FROM the table. Other properties keep their constructor
        /// values.
        /// </summary>
        public static List<T> QueryOnTable<T>(string table, string[] paramList, string filter)
		{	
			List<T> retList = new List<T>();

						
		
			try
			{

	            Type type=typeof(T);
                PropertyInfo[] props=type.GetProperties();
			
				String sql="SELECT ";

				// Every entry but the last gets a trailing comma, and the last is added below
				// without one. An empty paramList makes the index -1 throw and yields an empty
				// list.
				for (int j = 0; j < paramList.Length-1; j++)
				{
                  for (int i = 0; i < props.Length; i++)
				  { 
					if (props[i].Name == paramList[j]) 
					{						
						      sql=sql+"\"" + paramList[j] +"\",";
							  break;
					}
				  }
				}
				for (int i = 0; i < props.Length; i++)
				{ 
					if (props[i].Name == paramList[paramList.Length-1]) 
					{						
							  sql=sql+"\"" + paramList[paramList.Length-1] +"\"";
							  break;
					}
				}

				sql += " FROM \"" + table + "\" " + filter;

				string connectionString=String.Format("Server={0};Port=5432;User Id={1};Password={2};Database={3};", Main.Server, Main.UserID, Main.Password,Main.DBName);
				NpgsqlConnection dbcon=new NpgsqlConnection(connectionString);
						
				dbcon.Open();	
			
				try
				{
 									
				  NpgsqlCommand dbcmd = new NpgsqlCommand(sql, dbcon);
				  NpgsqlDataReader reader = dbcmd.ExecuteReader();

				  while(reader.Read()) 
				  {
					  try
					  {
					     T obj = (T)Activator.CreateInstance(typeof(T));	

                         for (int j = 0; j < props.Length; j++)
						 {
						   try {
						     int ord=reader.GetOrdinal( props[j].Name);							
						     object val=reader.GetValue(ord);	
                             props[j].SetValue(obj, val,null);
						   } catch {}
						 }

					   retList.Add(obj);
					  }
					  catch {}

				   }

				} catch(Exception)            
				{
				}		
				dbcon.Close();			
			}
			catch {}

			return retList;		
		}

		public static List<T> QueryOnTable<T>(string table, string filter, params object[] values)
		{	
			List<T> retList = new List<T>();

			Type type=typeof(T);

			try
			{
				string sql="SELECT * FROM \"" + table + "\" " + filter;

				String connectionString=String.Format("Server={0};Port=5432;User Id={1};Password={2};Database={3};", Main.Server, Main.UserID, Main.Password,Main.DBName);					
				NpgsqlConnection dbcon=new NpgsqlConnection(connectionString);
						
				dbcon.Open();	
			
				try
				{
 									
				  NpgsqlCommand dbcmd = new NpgsqlCommand(sql, dbcon);
				  // Finds each colon-prefixed name in filter in order of appearance. The k-th name
				  // is bound to values[k], so ":c AND :p" with values ("A","B") binds :c to "A"
				  // and :p to "B".
				  MatchCollection matches = Regex.Matches(filter, @"\:\w*\b", RegexOptions.ExplicitCapture);
				  // Surplus names or surplus values are left unbound.
				  for(int k=0; k < matches.Count && k<values.Length; k++)
					dbcmd.Parameters.AddWithValue(matches[k].Value, values[k]);

								  
				  NpgsqlDataReader reader = dbcmd.ExecuteReader();

				  while(reader.Read()) 
				  {
					  try
					  {
					      T obj = (T)Activator.CreateInstance(typeof(T));	
						  PropertyInfo[] props=type.GetProperties();
						  for(int j=0;j<props.Length; j++)
						  {
							 try 
							 {
							    int ord=reader.GetOrdinal( props[j].Name);							
							    object val=reader.GetValue(ord);
							
                                props[j].SetValue(obj, val,null);
							 }
							 catch {}
						  }
	
					      retList.Add(obj);
					  } 
					  catch {}
				   }

				} catch(Exception)            
				{
				}		
				
				dbcon.Close();			
			}
			catch {}

			return retList;		
		}
		
	}
}
