using System;
using System.Collections;
using System.Text;
using Ralranor.Threading;
using Ralranor.Collections;

namespace CalbeDor 
{
	/// <summary>
	/// Klasse zur Antwortauswertung
	/// </summary>
	public class TcpMessageParser
	{
		#region Felder zu TcpMessageParser

		// Parsing Konstanten
		private const string MessageStampEnd = "<END";
		private const string MessageStampStartReply = "<REPLY";
		private const string MessageStampStartEvent = "<EVENT";
		
		private WaitableQueue m_IncomingQueue;

		// der eigene Workerthread
		private WorkerThread Worker;
		private bool m_Started;
		private WaitableQueue m_ResponseQueue;

		#endregion

		#region Konstruktor

		/// <summary>
		/// Konstruktor der Klasse TcpMessageParser
		/// </summary>
		/// <param name="responseQueue"></param>
		public TcpMessageParser(WaitableQueue responseQueue) 
		{
			this.m_ResponseQueue = responseQueue;
		}

		#endregion 

		#region Hilfsfunktionen

		/// <summary>
		/// Property IncomingQueue
		/// </summary>
		private WaitableQueue IncomingQueue 
		{
			get { return m_IncomingQueue; }
			set { m_IncomingQueue = value; }
		}

		/// <summary>
		/// Property ResponseQueue
		/// </summary>
		private WaitableQueue ResponseQueue 
		{
			get { return m_ResponseQueue; }
			set { m_ResponseQueue = value; }
		}

		#endregion

		#region MessageParser-Methoden

		/// <summary>
		/// Start
		/// </summary>
		public void Start() 
		{
			if (m_Started)
				return;

			this.m_IncomingQueue = new WaitableQueue();
			this.Worker = new WorkerThread(m_IncomingQueue, m_ResponseQueue);
			this.Worker.Start(System.Threading.ThreadPriority.Normal);

			m_Started = true;
		}

		/// <summary>
		/// Stop
		/// </summary>
		public void Stop() 
		{
			if (m_Started) 
			{
				this.Worker.Stop();
				// The incoming queue is disposed here and created afresh on the next Start.
				this.m_IncomingQueue.Dispose();			
				m_Started = false;
			}
		}

		/// <summary>
		/// Vollständige Nachrichten aus dem Lesepuffer herauslösen und zur Auswertung einreihen.
		/// Der Rest wird an den Pufferanfang kopiert.
		/// </summary>
		/// <param name="inBuffer">Lesepuffer</param>
		/// <param name="usedLength">Anzahl der belegten Zeichen im Lesepuffer</param>
		/// <returns>Anzahl der im Lesepuffer verbleibenden Zeichen</returns>
		public int ExtractCompleteMessages(ref byte[] inBuffer, int usedLength) 
		{
			if (inBuffer == null)
				throw new ArgumentNullException("inbuffer", "Die Eingangsdaten sind nicht gesetzt.");
			if (usedLength > inBuffer.Length)
				throw new ArgumentException("Die angegebene Länge ist fehlerhaft", "usedLength");

			try 
			{
				// Searches backwards for the last end tag so one call hands over every complete
				// message at once, e.g. two replies and half a third yield the two replies.
				byte[] endStamp = Encoding.Default.GetBytes(MessageStampEnd);
				// vom Pufferende her das letzte Endtag suchen
				for (int pos = usedLength - endStamp.Length; pos >= 0; pos--) 
				{
					bool found = true;
					for (int i = 0; i < endStamp.Length; i++) 
					{
						if (inBuffer[pos + i] != endStamp[i]) 
						{
							found = false;
							break;
						}
					}
					if (!found)
						continue;

					// den Abschluss ">\r\n" des Endtags suchen
					bool complete = false;
					// The end tag is complete only when ">\r\n" lies within the used length; a cut-off
					// last end tag leaves the search to the end tag before it.
					for (int i = pos; i + 2 < usedLength; i++) 
					{
						if (inBuffer[i] == '>' && inBuffer[i + 1] == '\r' && inBuffer[i + 2] == '\n') 
						{
							complete = true;
							pos = i + 2;
							break;
						}
					}
					if (complete) 
					{
						// die vollständigen Nachrichten herauslösen
						byte[] messages = new byte[pos + 1];
						Array.Copy(inBuffer, 0, messages, 0, messages.Length);
						// den Rest an den Pufferanfang kopieren
						byte[] rest = new byte[usedLength - pos - 1];
						Array.Copy(inBuffer, pos + 1, rest, 0, rest.Length);
						Array.Copy(rest, 0, inBuffer, 0, rest.Length);

						this.IncomingQueue.Enqueue(messages);
						return rest.Length;
					}
				}
			} 
			catch (Exception) 
			{
			}
			// With no complete message, or on any error, the whole used length stays in the
			// buffer.
			return usedLength;
		}

		#endregion

		#region Hilfs- und Parser-Thread-Methoden

		/// <summary>
		/// Klasse zur Instantiierung des Parser-Threads
		/// </summary>
		private class WorkerThread : ThreadBase 
		{
			private WaitableQueue m_IncomingQueue;
			private WaitableQueue m_ResponseQueue;

			public WorkerThread(WaitableQueue incomingQueue, WaitableQueue responseQueue) 
			{
				this.IncomingQueue  = incomingQueue;
				this.ResponseQueue  = responseQueue;
			}

			// Property IncomingQueue
			private WaitableQueue IncomingQueue 
			{
				get { return m_IncomingQueue; }
				set { m_IncomingQueue = value; }
			}

			// Property ResponseQueue
			private WaitableQueue ResponseQueue 
			{
				get { return m_ResponseQueue; }
				set { m_ResponseQueue = value; }
			}


			/// <summary>
			/// Verarbeitung eines TcpMessageReply-Datensatzes
			/// TcpMessageReply
			/// </summary>
			/// <param name="message"></param>
			/// <returns></returns>
			private TcpMessageReply ParseTcpMessageReply(string message) 
			{
				#region Felder

				int id = 0;
				string command = null;
				string parameters = null;
				ArrayList responses = new ArrayList();
				string[] responseLines;
				
				string endBlock;
				int errorNr = 0;
				int i1, i2;

				#endregion
				
				// den Inhalt parsen
				try 
				{
					// die ersten 7 Zeichen des Kommandos entfernen, das ist das Start-Tag
					message = message.Substring(7);

					// Fehlernummer aus dem Endtag lesen
					if ((i1 = message.IndexOf(MessageStampEnd)) > -1) 
					{
						endBlock = message.Substring(i1);
						// Any end block other than the plain OK one has its number read as the
						// error code, e.g. "<END 25 (...)>" gives 25.
						if (endBlock != "<END 0 (OK)>\r\n") 
						{
							endBlock = endBlock.Substring(5);
							if ((i2 = endBlock.IndexOf(" ")) > -1) 
							{
								errorNr = int.Parse(endBlock.Substring(0, i2));
							}
						}

						// das Endtag rausschneiden
						message = message.Substring(0, i1);
						// jetzt die anderen Felder auswerten 
						// command lesen
						if ((i1 = message.IndexOf("(")) > -1) 
						{
							command = message.Substring(0, i1);
							message = message.Substring(i1 + 1);
							// ID lesen
							if ((i1 = message.IndexOf(",")) > -1) 
							{
								id = int.Parse(message.Substring(0, i1));
								message = message.Substring(i1 + 1);
								// Parameter lesen
								if ((i1 = message.IndexOf(")>\r\n")) > -1) 
								{
									parameters = message.Substring(0, i1);
									message = message.Substring(i1 + (")>\r\n").Length);
									// die restlichen Zeilen lesen
									while ((i1 = message.IndexOf("\r\n")) > -1) 
									{
										responses.Add(message.Substring(0, i1));
										if (message.Length > i1 + 2) 
										{
											message = message.Substring(i1 + 2);
										} 
										else 
										{
											message = "";
										}
									}
								}
							} 
							else if ((i1 = message.IndexOf(")>\r\n")) > -1) 
							{
								// den Sonderfall lesen, daß keine Parameter vorhanden sind
								id = int.Parse(message.Substring(0, i1));
								message = message.Substring(i1 + (")>\r\n").Length);
								parameters = "";
								// die restlichen Zeilen lesen
								while ((i1 = message.IndexOf("\r\n")) > -1) 
								{
									responses.Add(message.Substring(0, i1));

									if (message.Length > i1 + 2) 
									{
										message = message.Substring(i1 + 2);
									} 
									else 
									{
										message = "";
									}
								}
							}
						}
					}
				} 
				catch (Exception) 
				{
				}
				// die Rückgabe zusammensetzen
				TcpMessageReply reply = null;
				try 
				{
					responseLines = new string[responses.Count];
					for (int i = 0; i < responses.Count; i++) 
					{
						responseLines[i] = (string)responses[i];
					}
					reply = new TcpMessageReply(id, command, parameters, responseLines, errorNr);
				} 
				catch (Exception) 
				{
				}

				// Returns null only if building the reply throws; parse errors above still yield a
				// reply with defaults.
				return reply;
			}

			/// <summary>
			/// Verarbeitung einer TcpMessageEvent-Anweisung
			/// TcpMessageEvent
			/// </summary>
			/// <param name="message"></param>
			/// <returns></returns>
			private TcpMessageEvent ParseTcpMessageEvent(string message) 
			{
				#region Felder
				
				int id = 0;
				ArrayList responses = new ArrayList();
				string[] responseLines;
				int i1;

				#endregion

				// den Eventblock parsen
				try 
				{
					// die ersten 7 Zeichen des Kommandos entfernen, das ist das Start-Tag
					message = message.Substring(7);
					// dann abgleichen, ob irgendwo das Ende Tag vorhanden ist
					if ((i1 = message.IndexOf(MessageStampEnd)) > -1) 
					{
						// und wenn ja, den gesamte Bereich nach dem Endtag entfernen 
						// denn im Event ist kein Fehler enthalten
						message = message.Substring(0, i1);

						// jetzt suchen, ob die ID vorhanden ist
						if ((i1 = message.IndexOf(">\r\n")) > -1) 
						{
							// The text before the first line end is the event ID, e.g. " 10" in
							// "<EVENT 10>".
							id = int.Parse(message.Substring(0, i1).Trim());
							// die ID im String löschen, denn wird nicht mehr benötigt
							message = message.Substring(i1 + (">\r\n").Length);
							// die restlichen Zeilen lesen
							while ((i1 = message.IndexOf("\r\n")) > -1) 
							{
								responses.Add(message.Substring(0, i1));
								if (message.Length > i1 + 2) 
								{
									message = message.Substring(i1 + 2);
								} 
								else 
								{
									message = "";
								}
							}
						}
					}
				} 
				catch (Exception) 
				{
				}
				// die Rückgabe zusammensetzen
				TcpMessageEvent messageEvent = null;
				try 
				{
					responseLines = new string[responses.Count];
					for (int i = 0; i < responses.Count; i++) 
					{
						responseLines[i] = (string)responses[i];
					}
					messageEvent = new TcpMessageEvent(id, responseLines);
				} 
				catch (Exception) 
				{
				}

				return messageEvent;
			}

			/// <summary>
			/// Kommandoparser für die Kommunikation mit der ECoS-II
			/// 
			/// es sind beliebige Anzahlen von vollständigen Paketen zulässig
			///  - Reply
			///  - Event
			/// in der Kommunikation finden folgende Befehle Anwendung
			/// <REPLY get(10)(10,name)>
			/// <END 0 (OK)>
			/// <EVENT 10>
			/// name[Halle1]
			/// <END 0 (OK)>
			/// 
			/// </summary>
			private void ParseMessages(byte[] buffer) 
			{
				#region Felder

				int usedBufferLength;
				int pos1, pos2, messageLength;

				string message;
		
				bool breakWhile = false;
				
				int messageTyp = 0;
				
				TcpMessageReply msgReply;
				TcpMessageEvent msgEvent;

				#endregion

				// anzahl der Daten im Puffer sichern
				usedBufferLength = buffer.Length;
				try 
				{
					if (buffer != null) 
					{
						string text = Encoding.UTF8.GetString(buffer, 0, usedBufferLength);
						while (!breakWhile && (text.Length > 0))
						{
							if (text.StartsWith(MessageStampStartReply)) 
							{
								messageTyp = 1;
							} 
							else if (text.StartsWith(MessageStampStartEvent)) 
							{
								messageTyp = 2;
							} 
							else 
							{
								pos1 = text.IndexOf(MessageStampStartReply);
								pos2 = text.IndexOf(MessageStampStartEvent);
								if (pos1 == -1) 
									pos1 = 99999;
								if (pos2 == -1) 
									pos2 = 99999;
								pos1 = Math.Min(pos1, pos2);

								// 99999 marks "no start tag found"; leading bytes before the next
								// tag are discarded, and with no tag at all the rest is dropped.
								if (pos1 != 99999) 
								{
									text = text.Remove(0, pos1);
									usedBufferLength -= pos1;
								} 
								else 
								{
									breakWhile = true;
								}
								continue;
							}

							if ((pos1 = text.IndexOf(MessageStampEnd)) > -1) 
							{
								if ((pos2 = text.Substring(pos1).IndexOf(">\r\n")) > -1) 
								{
									messageLength = pos1 + pos2 + (">\r\n").Length;
									// die Anzahl der Zeichen stimmt nur, wenn das Byte-Array z.B. in UTF8
									// konvertiert wird.
									// ansonsten ist die Zeichenlänge um die Umlaute verlängert
									message = text.Substring(0, messageLength);
									// Byte length is counted after UTF8 re-encoding because
									// umlauts take more bytes than characters.
									byte[] sourceBytes = Encoding.UTF8.GetBytes(message);
									text = text.Remove(0, messageLength); 
									usedBufferLength -= sourceBytes.Length;

									if (usedBufferLength < 0) 
									{
										// "negative Werte" kann es nur geben, wenn die
										// gestrippten Zeichen mehr sind, als im Puffer sind
										usedBufferLength = 0;
									}

									try 
									{
										if (messageTyp == 1) 
										{
											msgReply = ParseTcpMessageReply(message);
											if (msgReply != null) 
											{
												this.ResponseQueue.Enqueue(msgReply);
											}
										} 
										else if (messageTyp == 2) 
										{
											try 
											{
												msgEvent = ParseTcpMessageEvent(message);
												if (msgEvent != null) 
												{
													this.ResponseQueue.Enqueue(msgEvent);
												}
											} 
											catch (Exception) 
											{
											}
										}
									} 
									catch (Exception) 
									{
									}
								}
							} 
							else 
							{
								// am Ende steht ein Start-Block drin aber der Endblock fehlt noch
								byte[] restBytes = Encoding.UTF8.GetBytes(text);
								// A trailing start tag without an end is copied back into the
								// dequeued array only; that array is not used afterwards.
								restBytes.CopyTo(buffer, 0);
								usedBufferLength = restBytes.Length;
								breakWhile = true;
							}
						}
					}
				} 
				catch (Exception) 
				{
				}				
			}

			/// <summary>
			/// Überschriebene Methode der TreadBase-Klasse
			/// </summary>
			protected override string ThreadName 
			{
				get { return "TcpMessageParser-Worker"; }
			}

			/// <summary>
			/// Überschriebene Methode der TreadBase-Klasse
			/// </summary>
			protected override void ThreadMethod() 
			{
				int waitResult = 0;

				while(this.CheckState(TimeSpan.MaxValue, new NativeEvent [] {IncomingQueue.EnqueuedEvent}, out waitResult)) 
				{
					// wenn Daten in die Eingangswarteschlange gegeben wurden, dann wird jetzt geparst!
					if (waitResult == 0) 
					{
						while (IncomingQueue.Count > 0) 
						{
							byte[] buffer = (byte[])IncomingQueue.Dequeue();
							ParseMessages(buffer);
						}
					}
				}
			}
		}

		#endregion
	}
}
