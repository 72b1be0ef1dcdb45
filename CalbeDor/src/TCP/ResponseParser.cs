/*
 * Splits raw response lines into TcpMessageResponse name and description pairs.
 */
using System;
using System.Collections;

namespace CalbeDor.TCP
{
	public class ResponseParser
	{
		/// <summary>
		/// Examples: "1000 addr[5, 12]" becomes name "addr[5]" and description "12"; a quoted
		/// bracket value such as "x["a,b"]" stays whole; a line without "[" gets a null
		/// description. The text up to the first space is always cut from the name.
		/// </summary>
		public static ArrayList ParseResponses (string[] responses)
		{
			string name, description;
            int pos, pos2;
			ArrayList result = new ArrayList();
			
			foreach (string item in responses)
			{
				if ((pos = item.IndexOf("[")) > -1)
				{
                    name = item.Substring(0, pos);
                    description = item.Substring(pos + 1);
                    if ((pos = description.IndexOf("]")) > -1)
                    {
                        description = description.Substring(0, pos);
                    }
                    if (description.StartsWith("\"") && description.EndsWith("\""))
                    {
                        // quoted values stay whole
                    }
                    else if ((pos2 = description.IndexOf(",")) > -1)
                    {
                        name = String.Format("{0}[{1}]", name, description.Substring(0, pos2));
						description = description.Substring(pos2+1).Trim();
                    }
				}
				else
				{
					name = item;
					description = null;
				}

                if ((pos = name.IndexOf(" ")) > -1)
                    name = name.Substring(pos + 1);

				result.Add(new TcpMessageResponse(name, description));
			}

			return result;
		}
	}
}
