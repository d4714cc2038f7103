using System;
using System.Text;
using System.IO;
using System.Xml.Serialization;

namespace Shared
{
	class Utils
	{
		/// <summary>
		/// do the job of converting a user's defined type to a byte array payload
		/// </summary>
		/// <param name="data">User defined data</param>
		public static byte[] Serialize(object data)
		{
			// Returns null instead of throwing, including for null data or a type XmlSerializer
			// cannot handle.
			byte[] rawData = null;
			string requestData = string.Empty;
			try
			{
				XmlSerializer ser = new XmlSerializer(data.GetType());

				using (StringWriter sw = new StringWriter())
				{
					ser.Serialize(sw, data);
					requestData = sw.ToString();
				}

				rawData = Encoding.UTF8.GetBytes(requestData);
			}
			catch (Exception)
			{
			}
			return rawData;
		}

		/// <summary>
		/// Do the job of converting byte data to type object
		/// </summary>
		/// <typeparam name="T">T is the template type</typeparam>
		/// <param name="data">data is the byte array</param>
		public static T DeSerialize<T>(byte[] data)
		{
			// Unlike Serialize, failures propagate to the caller.
			object returnData = null;
			try
			{
				XmlSerializer ser = new XmlSerializer(typeof(T));
				using (StringReader stringReader = new StringReader(Encoding.UTF8.GetString(data)))
				{
					returnData = ser.Deserialize(stringReader);
					stringReader.Close();
				}
			}
			catch (Exception e)
			{
				throw e;
			}

			return (T)returnData;
		}
	}

	public static class Extensions
	{
		/// <summary>
		/// Returns 0 for null, non-numeric or overflowing input, so 0 cannot be told apart from a
		/// real "0".
		/// </summary>
		public static int Parse(this string s)
		{
			int iParse = 0;
			try { iParse = int.Parse(s); }
			catch {}
			return iParse;
		}
	}

	[Serializable]
	public class WandData
	{
		/// <summary>
		/// The constructor sets the type: (id, ip) gives ping, (url) gives url and stores the URL
		/// in ip, and the parameterless one, which XmlSerializer needs, leaves ack.
		/// </summary>
		public enum Type { ping, ack, url}
		public int id;
		public Type type = Type.ack;
		public string ip = string.Empty;
		public WandData() { }
		public WandData(int id, string ip)
		{
			this.type = Type.ping;
			this.id = id;
			this.ip = ip;
		}
		public WandData(string url)
		{
			this.type = Type.url;
			this.ip = url;
		}
	}
}
