using System.Collections;

namespace CalbeDor 
{
	/// <summary>
	/// Klasse, um einen TcpEvent-Message-Datensatz darstellen zu können
	/// </summary>
	public class TcpMessageEvent 
	{
		#region Felder zu TcpMessageEvent

		private int m_ID;						
		private ArrayList m_Responses;

		#endregion

		#region Konstruktor

		public TcpMessageEvent(int id, string[] responses) 
		{
			this.m_ID            = id;
			// The event's lines are turned into response objects once, at construction.
			this.m_Responses     = TCP.ResponseParser.ParseResponses(responses);
		}

		#endregion

		#region TcpMessageEvent-Properties

		/// <summary>
		/// Bezeichnung des Events
		/// </summary>
		public int ID 
		{
			get { return m_ID;    }
		}

		/// <summary>
		/// Rückgabe der parametrisierter Antwort des Events
		/// </summary>
		public ArrayList Responses 
		{
			get { return m_Responses; }
		}

		#endregion
	}
}
