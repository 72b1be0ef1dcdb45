using System;

namespace CalbeDor
{
	/// <summary>
	/// Klasse mit der Abbildung eines Befehls an die ECoS
	/// </summary>
	public class TcpRequest 
	{
		#region Felder zu TcpRequest

		private int m_ID;								// Kommando-ID
		private string m_Command;			// an ECoS zu sendendes Kommando
		private string[] m_Parameters;	// diesem Kommando beigefügte Befehlszeile
		private bool m_Send;						// ist das Kommando schon an die ECoS gesendet worden
		private string[] m_Response;		// Antworten der ECoS zu diesem Kommando

		private int m_Length;								// Länge des an den Cliten zu sendenden Datensatzes
		private byte[] m_RequestData;				// Request zur Weitergabe


		private DateTime m_SendTime;			// Sendezeitpunkt
		private TimeSpan m_WaitForSend;		// Zeitdauer, die das Kommando in der Befehlswarteschalnge verbringt, ohne abgesetzt zu werden
		private TimeSpan m_TimeOut;				// Timeout zum Kommando
		private DateTime m_TimeCreated;		// Erstellungszeitpunkt

		#endregion


		#region Konstruktor

		public TcpRequest(int id, string command, string [] parameters, TimeSpan waitForSend, TimeSpan timeOut) 
		{
			this.ID                  = id; 
			this.Command             = command;
			this.Parameters          = parameters;
			this.Send                = false;

			this.m_TimeOut           = timeOut;
			this.m_WaitForSend       = waitForSend;
			this.m_TimeCreated       = DateTime.Now;

			// Length is the encoded byte count; the sender compares it against the station's
			// 1024-character buffer.
			this.RequestData         = CreateRequest();
			this.Length              = RequestData.Length;
		}

		public TcpRequest(int id, string command, string[] parameters, TimeSpan waitForSend) : this(id, command, parameters, waitForSend, TimeSpan.FromSeconds(15)) 
		{
		}

		public TcpRequest(int id, string command, string[] parameters) : this(id, command, parameters, TimeSpan.FromSeconds(0)) 
		{
		}

		#endregion


		#region Methoden zu TcpRequest

		/// <summary>
		/// Anfrage erstellen
		/// </summary>
		/// <returns></returns>
		private byte[] CreateRequest() 
		{
			byte[] Ergebnis;
			string paramList;
			string requestText;
			try 
			{
				paramList = null;
				// A null parameter array throws here, so CreateRequest returns null and reading
				// its Length in the constructor throws.
				foreach (string parameter in Parameters) 
				{
					// Each parameter adds a leading comma, e.g. get, ID 10, {"name"} gives
					// "get(10,name)"; no parameters give "get(10)".
					paramList = string.Format("{0},{1}", paramList, parameter);
				}

				if (paramList == null) 
				{
					requestText = string.Format("{0}({1})", Command, ID.ToString());
				}	 		
				else
				{
					requestText = string.Format("{0}({1}{2})", Command, ID.ToString(), paramList);
				}
				
				// ASCII encoding turns non-ASCII characters into '?', one byte each.
				Ergebnis = System.Text.Encoding.ASCII.GetBytes(requestText);
			} 
			catch 
			{
				return null;
			}

			return Ergebnis;
		}

		#endregion


		#region Properties

		/// <summary>
		/// liefert die Kommando-ID zurück
		/// </summary>
		public int ID 
		{ 
			get { return m_ID; }
			set { m_ID = value; }
		}

		/// <summary>
		/// liefert den eigentlichen Kommandostring an die ECoS
		/// </summary>
		public string Command 
		{
			get { return m_Command; }
			set { m_Command = value; }
		}

		/// <summary>
		/// Parameter zu diesem Befehl
		/// </summary>
		public string[] Parameters 
		{
			get { return m_Parameters; }
			set { m_Parameters = value; }
		}

		/// <summary>
		/// Antworden auf eine diesbezügliche Kommandoabfrage
		/// </summary>
		public string[] Response 
		{
			get { return m_Response; }
			set { m_Response = value; }
		}

		/// <summary>
		/// Sendeflag gibt an, ob ein Kommando an ECoS abgesetzt worden ist
		/// beim Setzen wird der aktuelle Zeitpunkt in einem extra Feld eingetragen.
		/// </summary>
		public bool Send 
		{
			get { return m_Send; }
			set 
			{
				// Any assignment, including false in the constructor, restamps the send time used
				// by LifeUntil.
				this.SendTime       = DateTime.Now;
				this.m_Send         = value; 
			}
		}

		/// <summary>
		/// Länge des Anforderungsdatensatzes
		/// </summary>
		public int Length 
		{
			get { return m_Length; }
			set { m_Length = value; }
		}

		/// <summary>
		/// Datensatz, der zur ECoS gesendet werden soll
		/// </summary>
		public byte[] RequestData 
		{
			get { return m_RequestData; }
			set {m_RequestData = value; }
		}

		/// <summary>
		/// Kommandoschlüssel mit Parametern
		/// </summary>
		public string Key 
		{
			get { return RequestKey.GetKey(this.ID, this.Command, this.Parameters); }
		}

		/// <summary>
		/// Kommandoschlüssel ohne Parameter
		/// </summary>
		public string KeyWithoutValue 
		{
			get { return RequestKey.GetKeyWithoutValue(this.ID, this.Command, this.Parameters); }
		}

		/// <summary>
		/// Sendezeitpunkt des Kommandos
		/// </summary>
		public DateTime SendTime 
		{
			get { return m_SendTime; }
			set { m_SendTime = value; }
		}

		/// <summary>
		/// TimeOut des gesendeten Kommandos bezogen auf den Zeitpunkt der Antwort
		/// </summary>
		public TimeSpan TimeOut 
		{
			get { return this.m_TimeOut; }
		}

		/// <summary>
		/// TimeOut des gesendeten Kommandos bezogen auf den Zeitpunkt des Sendeabgangs
		/// </summary>
		public DateTime LifeUntil 
		{
			get { return this.m_SendTime.Add(this.TimeOut); }
		}

		/// <summary>
		/// TimeOut zum Senden des Kommandos
		/// </summary>
		public DateTime SendUntil 
		{
			// With the default zero wait, SendUntil equals the creation time.
			get { return this.m_TimeCreated.Add(this.m_WaitForSend); }
		}

		#endregion
	}
}
