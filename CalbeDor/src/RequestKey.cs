/*
 * Builds the strings that match requests to replies.
 */
using System;

namespace CalbeDor
{
	/// <summary>
	/// Summary description for RequestKey.
	/// </summary>
	public class RequestKey
	{
		/// <summary>
		/// Concatenates the id, the command and each parameter with its commas removed; for example
		/// (1000, "get", { "speed" }) gives "1000getspeed".
		/// </summary>
		public static string GetKey (int id, string command, string[] parameters)
		{
			string result = "";
			result += id.ToString() + command;
			foreach (string parameter in parameters)
			{
				result = result + parameter.Replace(",","");
			}

			return result;
		}

		/// <summary>
		/// Strips values from bracketed parameters: "name[1,abc]" becomes "name[1]", and
		/// "state[3]", which has no comma, becomes "state[]".
		/// </summary>
		public static string GetKeyWithoutValue (int id, string command, string[] parameters)
		{
			string result = "";
			result += id.ToString() + command;
            int pos, pos2;
            string p;
			foreach (string parameter in parameters)
			{
                p = parameter;
                if ((pos = p.IndexOf("[")) > -1)
                {
                    if ((pos2 = p.IndexOf(",")) > -1)
                    {
                        p = p.Substring(0, pos2) + p.Substring(p.IndexOf("]"));
                    }
                    else
                    {
                        p = p.Substring(0, pos + 1) + p.Substring(p.IndexOf("]"));
                    }
                }
				result = result + p.Replace(",","");
			}

			return result;
		}
	}
}
