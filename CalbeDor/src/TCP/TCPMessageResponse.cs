/*
 * Holds one command string and its data string, set only by the constructor and exposed read-only.
 */
namespace CalbeDor.TCP
{
	/// <summary>
	/// TcpMessageResponse-Klasse
	/// </summary>
	public class TcpMessageResponse 
	{
		private string m_Command;
		private string m_Data;

		public string Command 
		{
			get { return m_Command; }
		}

		public string Data 
		{
			get { return m_Data; }
		}

		/// <summary>
		/// Both values are stored exactly as passed, with no checks, so null stays null.
		/// </summary>
		public TcpMessageResponse(string command, string data) 
		{
			this.m_Command  = command;
			this.m_Data     = data;
		}
	}
}
