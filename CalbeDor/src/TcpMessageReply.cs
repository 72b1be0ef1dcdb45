using System.Collections;

namespace CalbeDor 
{
	/// <summary>
	/// Klasse, um einen TCP-Kommando-Datensatz darstellen zu können
	/// </summary>
	public class TcpMessageReply 
	{
		#region Felder zu TcpMessageReply

		private int m_ID;
		private string m_Command;
		private string m_Parameter;
		private ArrayList m_Responses;
		private int m_ErrorNr;

		#endregion

		#region Konstruktor

		public TcpMessageReply(int id, string command, string parameter, string[] responses, int errorNr) 
		{
			this.m_ID                = id;
			this.m_Command           = command;
			this.m_Parameter         = parameter;
			this.m_ErrorNr           = errorNr;
      // With no detail lines the parameter string becomes the single response to parse; a null
      // parameter gives an array holding null.
      if(responses == null || responses.Length == 0)
      {
        responses = new string[]{parameter};
      }
			// Responses are parsed once, at construction.
			this.m_Responses         = TCP.ResponseParser.ParseResponses(responses);
		}

		#endregion

		#region TcpMessageReply - Propertys

		/// <summary>
		/// Rückgabe der ID der Antwort
		/// </summary>
		public int ID 
		{
			get { return this.m_ID; }
		}

		/// <summary>
		/// Rückgabe des Kommandos zu der Antwort
		/// </summary>
		public string Command 
		{
			get { return this.m_Command; }
		}

		/// <summary>
		/// Rückgabe der Parameterzeichenkette der Antwort
		/// </summary>
		public string Parameter 
		{
			get { return this.m_Parameter ;}
		}

		/// <summary>
		/// Rückgabe der Liste der Detajinformationen der Antwort
		/// </summary>
		public ArrayList Responses 
		{
			get { return this.m_Responses; }
		}

		/// <summary>
		/// Rückgabe des Fehlerstatus
		/// </summary>
		public int ErrorNr 
		{
			get { return this.m_ErrorNr; }
		}

		#endregion
	}
}
