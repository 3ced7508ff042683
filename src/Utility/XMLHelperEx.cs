/*
 * Converts objects to XML and object ids to and from hex. ObjToXml writes each public field as an
 * attribute of a new element with the given name. Byte arrays become hex through oidString when
 * the field name contains "oid", and UTF-8 text with NUL characters removed otherwise. Other array
 * fields are skipped, and all remaining fields use ToString. oidString formats exactly the first
 * ten bytes.
 */
using System;
using System.Reflection;
using System.Text;

namespace TelvoDex.Utility
{
	public static class XMLHelperEx
	{
		public static XMLHelper ObjToXml(object obj, string name)
		{
			Type objType = obj.GetType();

			XMLHelper pkt = new XMLHelper(name);

			foreach (FieldInfo item in objType.GetFields())
			{
				if (item.FieldType.IsArray)
				{
					switch (item.FieldType.Name)
					{
						case "byte[]":
						case "Byte[]":
							{
								byte[] array = (byte[])item.GetValue(obj);

								if (array != null)
								{
									string str = item.Name.Contains("oid") ? oidString(array) : Encoding.UTF8.GetString(array, 0, array.Length).Replace("\0", "");

									pkt.SetAttribute(item.Name, str);
								}
							}
							break;
					}
				}
				else
				{
					pkt.SetAttribute(item.Name, item.GetValue(obj).ToString());
				}
			}

			return pkt;
		}

		public static byte[] oidArray(this string oid)
		{
			byte[] bytes = new byte[10];

			try
			{
				if (oid != "")
				{
					for (int i = 0; i < 10; i++)
					{
						// Parses 20 hex digits, two per byte; an error from a short or malformed
						// string is swallowed, and the bytes not yet parsed stay zero.
						bytes[i] = Convert.ToByte(oid.Substring(i * 2, 2), 16);
					}
				}
			}
			catch
			{				
			}

			return bytes;
		}

		public static string oidString(this byte[] oid)
		{
			if (oid == null) return "";

			StringBuilder sb = new StringBuilder();

			for (int i = 0; i < 10; i++)
			{
				sb.AppendFormat("{0:X2}", oid[i]);
			}

			return sb.ToString();
		}

	}
}
