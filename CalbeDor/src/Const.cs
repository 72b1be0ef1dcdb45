namespace CalbeDor
{
	/// <summary>
	/// Kommandos, die gesendet bzw. empfangen werden können
	/// noch nicht implementierte Kommandos sind im Kommentar aufgelistet
	/// </summary>
	public class Const
	{
		public const int EcOS_MAX_MESSAGE_QUEUE_LENGTH = 1024;

		// iterierende Befehle (die sich auf ein Objekt beeziehen) - größtenteils implementiert
		public const string ECoS_CMD_Get = "get";				// +
		public const string ECoS_CMD_Set = "set";				// +
		public const string ECoS_CMD_Request = "request";		// - nicht implementiert
		public const string ECoS_CMD_Release = "release";		// - nicht implementiert
		public const string ECoS_CMD_QueryObjects = "queryObjects"; // - nicht implementiert

		// Objekklassen
		public const int ECoS_OBJ_Basis = 1;					// - nicht implementiert
		public const int ECoS_OBJ_LokManager = 10;				// + 
		public const int ECoS_OBJ_SchaltartikelManager = 11;	// + 
		public const int ECoS_OBJ_S88Manager = 26;				// - 

		// sonstige Konstanten
		public const int ECoS_Max_Lok_Functions = 17;			// Länge des (icht besetzten) 
																// Lokfunktionfeldes

		// Liste der von ECoS verwalteten Schaltartikel
		// die Schaltartikellse steht im Modell als Stringarray zur Verfügung
		// sie muß ggf. auf die gewünschte Anzahlerzeugt werden
		private static string [] m_DirectAdresses;

		/// <summary>
		/// Initialisierung der DirectAdressenliste
		/// </summary>
		/// <param name="von"></param>
		/// <param name="bis"></param>
		private static void Init_DirectAdresses(int von, int bis) 
		{
			// Two entries (g and r) for each address in both DCC and MOT ranges; 1 to 255 gives
			// 255*2*2 = 1020 entries.
			int anzahl = (bis - von + 1) * 2 * 2;
			m_DirectAdresses = new string[anzahl];

			int i = 0;
			for (int dcc = von; dcc <= bis; dcc++) 
			{
				m_DirectAdresses[i++] = string.Format("DCC{0}g", dcc);
				m_DirectAdresses[i++] = string.Format("DCC{0}r", dcc);
			}
			for (int mot = von; mot <= bis; mot++) 
			{
				m_DirectAdresses[i++] = string.Format("MOT{0}g", mot);
				m_DirectAdresses[i++] = string.Format("MOT{0}r", mot);
			}
		}

		/// <summary>
		/// Liste aller ECoS-Objekte
		/// </summary>
		public static string[] ECoS_Direct_Adresses 
		{
			get 
			{
				if (m_DirectAdresses == null) 
				{
					// Built once on first access for addresses 1 to 255; the lazy check is not
					// locked against concurrent first callers.
					Init_DirectAdresses(1, 255);
				}
				return m_DirectAdresses;
			}
		}
	}
}
