using System;
using System.Collections;
using Ralranor.Collections;
using Ralranor.ExceptionBase;
using Ralranor.Threading;
using System.Net;
using System.Net.Sockets;
using System.Threading;

namespace CalbeDor
{
  /// <summary>
  /// Kommunikationsklasse zur Kommunikation über TCP/IP mit der ECoS.
  /// Senden und Empfangen werden jeweils von einem separaten Thread
  /// durchgeführt. 
  /// </summary>
  public class TcpCommunication
  {

    #region Felder zu TcpCommunication

    private string m_TcpHostName;                         // IP-Adresse des Senders
    private int m_TcpPort;                                // Portnummer

    private byte[] m_TcpReadBuffer;                       // Lesepuffer
    private int m_TcpReadBufferUsedLength;                // Zähler für Zeichen, die im LesePuffer sind

    private int m_TcpSendBufferUsedLength;                // Zähler für Zeichen, die im SendePuffer sind
                                                          // immer wenn ein kommando in den Puffer gegeben wird, dann
                                                          // wird die entsprechende Länge in Zeichen hinten aufaddiert
                                                          // versehentlich dreht die ECoS bei einem Überlauf nicht ab
                                                          // nach etwa 1024 Zeichen fängt die Ecos an wieder vorn im 
                                                          // Sendepuffer loszuschreiben und zu lesen. Dort steht aber
                                                          // noch der Rest des letzten Kommandos. Erst, wenn die Ecos
                                                          // das nächste Kommando sendet wird ein Fehler erkannt.
    // die hier folgenden Bereiche müssen im Error-Situationen explizit in 
    // Blöcken enthalten sein. Deshalb sind sie als Property aufgebaut
                    
    private NetworkStream m_TcpNetworkStream;             // TcpIp-NetworkStream zum lesen
    private TcpClient m_TcpClient;                        // zugehöriger Client zum Stream
    private TcpMessageParser m_TcpMessageParser;          // MessageParser
    private WorkerThread Worker;                          // Sendethread
    private bool m_Started;                               // Kommunikationsbetrieb läuft

    // die folgenden Arbeitswarteschlangen hänge ich aus der Kommunikationsklasse um sie für
    // eine nachträgliches Erweiterungen der Komunikation zu halten.
    private WaitableQueue m_SendQueue;                    // enhält die zu sendeden Kommandos
    private WaitableQueue m_ResponseQueue;                // enthält die geparsten Antworten auf Anfragen
    internal ArrayList m_RequestsRunning;                 // Kommandos an ECoS

    // Delegate zum Aufbau einer Debug-Manipulation der Daten
    public delegate void OnDataSendEvent(string data);
    public delegate void OnDataReceiveEvent(string data);

    // EVENT's
    private OnDataSendEvent m_OnDataSend;


    // Delegate zur Signalisierung einer Ruheperiode
    public delegate void OnIdleChangedEvent(bool idle);

    // EVENT's 
    private TcpCommunication.OnDataReceiveEvent m_OnDataReceive;
    private TcpCommunication.OnIdleChangedEvent m_OnIdleChanged;

    #endregion

    #region Konstruktor

    /// <summary>
    /// Konstruktor der Klasse TcpCommunication.
    /// Eine Verbindung zu einer externen Adresse wird aufgebaut.
    /// </summary>
    /// <param name="hostName">Hostname über den erreichbar ist</param>
    /// <param name="port">Portnummer</param>
    /// <param name="sendQueue">Warteschlange der zu sendeden Kommandos</param>
    /// <param name="responseQueue">Warteschlange der Antworten auf Anfragen</param>
    /// <param name="requestsRunning">Liste der an die CS2 gesendeten Kommandos</param>
    public TcpCommunication(string hostName, int port, 
                            WaitableQueue sendQueue, WaitableQueue responseQueue,
                            ArrayList requestsRunning) 
    {
      m_TcpHostName       = hostName; 
      m_TcpPort           = port;

      this.m_SendQueue         = sendQueue;
      this.m_ResponseQueue     = responseQueue;
      this.m_RequestsRunning   = requestsRunning;
    }

    #endregion


    #region Hilfsfunktionen für Events

    /// <summary>
    /// Hinzufügen eines Ereignisses für das Datensenden
    /// </summary>
    public event OnDataSendEvent OnDataSend {
      [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)] 
      add { m_OnDataSend += value; } 
      [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)] 
      remove { m_OnDataSend -= value; } 
    }

    /// <summary>
    /// Hinzufügen des Ereignisses der Datenzugangs
    /// </summary>
    public event OnDataReceiveEvent OnDataReceive {
      [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)] 
      add { m_OnDataReceive += value; } 
      [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)] 
      remove { m_OnDataReceive -= value; } 
    }

    /// <summary>
    /// Hinzufügend es Ereignisses für Ruhebetrieb
    /// </summary>
    public event OnIdleChangedEvent OnIdleChanged {
      [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)] 
      add { m_OnIdleChanged += value; } 
      [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)] 
      remove { m_OnIdleChanged -= value; } 
    }

    #endregion


    #region SendeThread-Klasse

    /// <summary>
    /// Klasse zur Instantiierung des Senden-Threads
    /// </summary>
    private class WorkerThread : ThreadBase 
    {
      private TcpCommunication m_TcpCommunication;            // Kommniminikationsklasse
      private WaitableQueue m_SendQueue;                      // Sendewarteschlange

      public WorkerThread(TcpCommunication tcpCommunication, WaitableQueue messageQueue) 
      {
        this.TcpCommunication   = tcpCommunication;
        this.SendQueue          = messageQueue;
      }

      // Property TcpCommunication
      private TcpCommunication TcpCommunication 
      {
        get { return m_TcpCommunication; }
        set { m_TcpCommunication = value; }
      }

      // Property SendQueue
      private WaitableQueue SendQueue 
      {
        get { return m_SendQueue; }
        set { m_SendQueue = value; }
      }

      // Bezeichnung des Threads
      protected override string ThreadName 
      {
        get { return "TcpComminucation-Worker"; }
      }

      // TcpWriteInternal - Senden der Daten
      public void TcpWriteInternal(IAsyncResult state)
      {
        // * async Schreiben
        NetworkStream netStream = (NetworkStream) state.AsyncState;
        try 
        {
          if((netStream != null) && (netStream.CanWrite)) 
          {
            netStream.EndWrite(state);
          }
        } 
        catch (Exception) 
        {
        }
      }


      #region TreadMethode

      /// <summary>
      /// Überschriebene Methode der TreadBase-Klasse
      /// </summary>
      protected override void ThreadMethod() 
      {
        int waitResult = 0;

        while(this.CheckState(TimeSpan.MaxValue, new NativeEvent[] {SendQueue.EnqueuedEvent}, out waitResult)) 
        {
          if(waitResult == 0) 
          {
            // Drains the whole queue per wake-up, since one enqueue signal may stand for several
            // queued requests.
            do 
            {
              TcpRequest request = (TcpRequest)SendQueue.Dequeue();
              // A null entry ends the current drain pass; the thread then waits for the next
              // enqueue signal.
              if(request == null) break;
              // Requests already marked as sent are dequeued and dropped without writing them
              // again.
              if(!request.Send) {
                // Warten, bis im Sendepuffer Platz für das Kommando ist
                while(true) {
                  // The station buffers at most 1024 characters; a command is written only once it
                  // fits in the free space, otherwise this loop polls until the count drops.
                  if((Const.EcOS_MAX_MESSAGE_QUEUE_LENGTH - this.TcpCommunication.TcpSendBufferUsedLength) >= request.Length) {
                    // Flag aktivieren, dass das Kommando an ECoS gesendet worden ist
                    request.Send = true;
                    // Anzahl der belegten Zeichen im Sendepuffer 
                    // ECoS puffert die Zeichen, 
	                  // wenn ECoS dann die gesendeten Zeichen interpretiert,
	                  // verkleinert sich der Überlaufpuffer wieder
	                  // Zur Sicherheit wird die gesendete Kommandolänge 
	                  // mit aufaddiert
	                  // problematisch wird es, wenn die gesamte Sendelänge 1024 
	                  // Zeichen überschreiten 
	                  // in diesem Fall versagt ECoS wortlos und fängt am Pfufferanfang
	                  // wieder an. Das ganz merkt man dann daran, das nach etwa 1024
	                  // Zeichen der Kommunikationsfluß stockt.
	                  // Wird ECoS dann im nachhinein synchronisiert 
	                  // (in dem man zuerst Strom, dann den Kommunikationsstack unter
	                  // Windows abschaltet) stimmt die Kommunikation nicht mehr.
	                  // In diesem Fall werden alle Kommandos als nicht korrekt abgesetzt
	                  // angezeigt. 
                    this.TcpCommunication.TcpSendBufferUsedLength += request.Length;
                    // wenn jemand ein Datensenden gestartet hat, dann gebe ich ihm Kommando frei!
                    if(this.TcpCommunication.m_OnDataSend != null) {
                      string data = System.Text.Encoding.UTF8.GetString(request.RequestData, 0, request.RequestData.Length);
                      this.TcpCommunication.m_OnDataSend(data);
                    }
                    // The write is started asynchronously; TcpWriteInternal completes it and
                    // swallows any failure, so a lost write still counts in the used length.
                    this.TcpCommunication.TcpNetworkStream.BeginWrite(request.RequestData, 0, request.Length, 
                                                                       new AsyncCallback(TcpWriteInternal), this.TcpCommunication.TcpNetworkStream);
                    break;
                  }
                  // Sleep(0) yields to ready threads, Sleep(1) gives up a full time slice so the
                  // poll does not burn a core while the station drains its buffer.
                  Thread.Sleep(0);
                  Thread.Sleep(1);
                }
              }
            }while (SendQueue.Count != 0);
          }
        }
      }

      #endregion

    }

    #endregion

    #region Kommunikationsmethoden - TcpStream-Funktionen

    /// <summary>
    /// Started - gibt an, ob der Kommunikationsbetrieb läuft
    /// </summary>
    public bool Started 
    {
      get { return m_Started; }
    }

    /// <summary>
    /// TcpHostName
    /// </summary>
    private string TcpHostName 
    {
      get { return m_TcpHostName; }
    }

    /// <summary>
    /// TcpPort - Kommunikationsport 
    /// </summary>
    private int TcpPort 
    {
      get { return m_TcpPort; }
    }

    /// <summary>
    /// TcpClient - TcpIp-Kommunikationsclient
    /// </summary>
    private TcpClient TcpClient 
    {
      get { return m_TcpClient; }
      set { m_TcpClient = value; }
    }

    // für die Kommnikationsdatenströme gibt es jeweils einen separaten 
    // Kommunikationspuffer.
    // 
    // TcpReadBuffer - Lesespuffer => wenn ein kompletter Befehl angekommen ist, 
    // dann wird dieser an den Empfangsspeicher gegeben. Der Erklärung halber
    // unterscheiden wir hier noch nicht zwischen Befehlstelegrammen und Antworttelegrammen.
    private byte[] TcpReadBuffer 
    {
      get 
      {
        // The read buffer is created lazily at 262144 bytes; incomplete messages are kept at its
        // front until their end tag arrives.
        if (m_TcpReadBuffer == null)
          m_TcpReadBuffer = new byte[262144];
        return m_TcpReadBuffer;
      }
    }

    /// <summary>
    /// TcpReadBufferUsedLength - Anzahl der im ReadBuffer belegten Zeichen
    /// </summary>
    public int TcpReadBufferUsedLength 
    {
      get { return m_TcpReadBufferUsedLength; }
      set 
      {
        // um Fehlern zu entgehen, überschreibe ich falsche Werte mit 0 um im
        // ReadBuffer gesetzt werden kann
        if (value < 0) 
          m_TcpReadBufferUsedLength = 0;
        else
          m_TcpReadBufferUsedLength = value;
      }
    }

    /// <summary>
    /// TcpSendBufferUsedLength
    /// Anzahl der Zeichen, die im Sendepuffer der ECoS belegt sind.
    /// Bei jeder Änderung wird das Ereignis für den Ruhebetrieb ausgelöst.
    /// </summary>
    public int TcpSendBufferUsedLength 
    {
      get { return m_TcpSendBufferUsedLength; }
      set 
      {
        // negative Werte werden auf 0 gesetzt,
        // ansonsten wird der Wert in die Prop gesetzt
        if (value < 0) 
          m_TcpSendBufferUsedLength = 0;
        else 
          m_TcpSendBufferUsedLength = value;

        // ist noch was im Puffer? dann IdleChanged auslösen
        if(m_OnIdleChanged != null) 
        {
          // The idle flag passed out is true once the send count just set is zero.
          m_OnIdleChanged(m_TcpSendBufferUsedLength == 0);
        }
      }
    }


    /// <summary>
    /// NetworkStream
    /// </summary>
    public NetworkStream TcpNetworkStream 
    {
      get { return m_TcpNetworkStream; }
    }

    /// <summary>
    /// TcpMessageParser - liefert die Rohdaten zur interpretierung an den MessageParser
    /// </summary>
    private TcpMessageParser TcpMessageParser 
    {
      get {return m_TcpMessageParser;}
      set {m_TcpMessageParser = value;}
    }

    /// <summary>
    /// SendQueue - Warteschlange der zu sendenden Kommandos
    /// </summary>
    private WaitableQueue SendQueue 
    {
      get { return m_SendQueue; }
      set { m_SendQueue = value; }
    }

    /// <summary>
    /// ResponseQueue - Warteschlange der geparsten Antworten
    /// </summary>
    private WaitableQueue ResponseQueue 
    {
      get { return m_ResponseQueue; }
      set { m_ResponseQueue = value; }
    }

    /// <summary>
    /// Initialisierung der Kommunikationsklasse und Anmeldung am Zielsystem
    /// </summary>
    public bool Init() 
    {
      try 
      {
        // Init connects only once; a second call with a live client returns true without
        // reconnecting.
        if(TcpClient == null) 
        {
          // TCPIP-Client aufbauen
          TcpClient = new TcpClient();
          // die folgende Prüfung erlaubt die sparater Laufzeitumschaltung auf
          // eine andere IP-Adresse, ohne daß die Hardware umgeschaltet werden muß.
          // in diesem Fall kann eine dynamische IP-Adresse oder auch der Hostname
          // verwendet werden
          IPAddress ipAddress;
          try 
          {
            // abfragen, ob im Puffer eine IP-Adrese enthalten ist
            ipAddress = IPAddress.Parse(TcpHostName);
          }
          catch (Exception) 
          {
            ipAddress = null;
          }
          // Connect verlangt zwingend eine IPAddresse, wenn sie vorhanden ist,
          // dann wird diese verwendet. Anderenfalls kommt es zu einer automatischen
          // DNS-Suche
          if(ipAddress != null) 
            TcpClient.Connect(ipAddress, TcpPort);
          else
            TcpClient.Connect(TcpHostName, TcpPort);
          // jetzt kann die Netzwerkkommunikation mit GetStream() 
          // eingeleitet werden
          m_TcpNetworkStream = TcpClient.GetStream();
        }
      } 
      // Fehlerhandling, wenn der Verbindungsaufbau fehlgeschlagen ist
      catch (Exception) 
      {
        // ggf. Netzwerkstrom schließen
        if(TcpNetworkStream != null) 
        {
          // Schließen des Streams
          TcpNetworkStream.Close(); 
          // und gleich auf null setzen, damit bei nochmaligen Zugriff
          // auf solche Fehzlersituationen abgefangen werden kann
          m_TcpNetworkStream = null;
        }
        // ggf. Client schließen
        if(m_TcpClient != null) 
        {
          m_TcpClient.Close(); 
          // und gleich auf null setzen, damit bei nochmaligen Zugriff
          // auf solche Fehzlersituationen abgefangen werden kann
          m_TcpClient = null;
        }
        // After cleanup the original exception is rethrown, so Init never returns false.
        throw;
      }
      return true;
    }

    /// <summary>
    /// Hiermit wird die Kommunikation wieder beendet
    /// </summary>
    /// <param name="shutdown">true: gesamten Betrieb beenden</param>
    public bool Deinit(bool shutdown) 
    {
      try 
      {
        // wenn der Datenstrom noch geöffnet ist, schließen
        if (TcpNetworkStream != null) 
        {
          TcpNetworkStream.Close();
          m_TcpNetworkStream = null;
        }
        
        if (m_TcpClient != null) 
        {
          // wenn der Client noch initialisiert ist, dann schließen
          m_TcpClient.Close();
          m_TcpClient = null;
        }
      } 
      catch (Exception)
      {
        // ok, es ist nicht gelungen die Verbindung zum Client zu lösen
        return false;
      }
      // alles ist scheinbar ok gelaufen
      return true;
    }

    #endregion

    #region SendeThread-Methoden

    /// <summary>
    /// Starten des Kommunikationsbetriebs mit der ECoS
    /// </summary>
    public void Start() 
    {
      // wenn die Kommunikation bereits gestartet worden ist, dann ist hier nichts mehr weiter
      // zu tun.
      if (Started)
        return;
      
      // und noch einmal prüfen, ob der NetzwerkStream vorhanden ist
      if(TcpNetworkStream == null) 
        return;

      // die Lese- und Schreibpuffer für die Kommunikation initialiseren
      this.TcpReadBufferUsedLength = 0;
      // Setting this also raises the idle event once with the current read state.
      this.TcpSendBufferUsedLength = 0;

      // den MessageParser instantiieren
      this.TcpMessageParser = new TcpMessageParser(ResponseQueue);
      // TcpMessageParser wird vor der eigentlichen Kommunikation gestartet, denn wenn
      // das erste Kommando schon von der ECoS an die Sendeeinheit gegeben wird,
      // hat der Parser möglicherweise noch nicht den Ausgangszustand inne, den er haben sollte
      // dann wird womöglich die Antwort nicht richtig geparsst
      this.TcpMessageParser.Start();

      // die eigentliche Kommunikation mit der ECoS wird gestartet
      TcpNetworkStream.BeginRead(TcpReadBuffer, TcpReadBufferUsedLength, TcpReadBuffer.Length - TcpReadBufferUsedLength, 
                                new AsyncCallback(TcpReadInternal), TcpNetworkStream);

      // die Senderoutine wird instantiiert
      this.Worker = new WorkerThread(this, this.SendQueue);
      // Senderoutine wird gestartet
      this.Worker.Start();
      
      // Anzeige setzen, daß der Kommunikationsbetrieb läuft
      m_Started = true;
    }

    /// <summary>
    /// Stop() - die Kommunikation ist zu unterbrechen
    /// </summary>
    public void Stop() 
    {
      if (Started) 
      {
        // zunächst warten, bis die Warteschlange ausgegeben ist
        // 10 Sekunden reichen hier mehr als genug aus
        DateTime dt = DateTime.Now.AddSeconds(10);
        // Waits at most ten seconds for the queue to empty; anything still queued after that is
        // left unsent when the worker stops.
        while(SendQueue.Count > 0 && DateTime.Now < dt) 
        {
          Thread.Sleep(1);
        }
        // jetzt stoppen wir den Kommunikationsbetrieb
        this.Worker.Stop();
        // und stoppen den MessageParser
        this.TcpMessageParser.Stop();

        // Anzeige setzen, daß der Kommunikationsbetrieb gestoppt ist
        m_Started = false;
      }
    }

    #endregion

    #region ReadThead-Methoden

    /// <summary>
    /// TcpReadInternal
    /// </summary>
    /// <param name="state"></param>
    public void TcpReadInternal(IAsyncResult state)
    {
      NetworkStream netStream = (NetworkStream) state.AsyncState;
      // bleibt 0, wenn die Gegenstelle die Verbindung geschlossen hat oder das Lesen fehlschlägt
      int bytesRead = 0;

      try 
      {
        if (netStream != null && netStream.CanRead) 
        {
          bytesRead = netStream.EndRead(state);
          if(m_OnDataReceive != null) 
          {
            // Decodes only the bytes just read, which start at the old used length inside the
            // buffer.
            string data = System.Text.Encoding.UTF8.GetString(m_TcpReadBuffer, this.TcpReadBufferUsedLength, bytesRead);
            m_OnDataReceive(data);
          }
          m_TcpReadBufferUsedLength += bytesRead;

          // Complete messages are handed to the parser; the returned count is the unfinished tail
          // now moved to the buffer start, where the next read appends.
          m_TcpReadBufferUsedLength = this.TcpMessageParser.ExtractCompleteMessages(ref m_TcpReadBuffer, m_TcpReadBufferUsedLength);
        }
      } 
        // Fehlerbehandlung: die Lesen-Operationen sollten niemals fehlschlagen, wenn doch dann
        // hat man es mit noch ungelösten Ereignissen zu tun, die einem Einzelbetrieb unmöglich
        // machen würden.
        // In diesem Fall müßte man wohl auch den gesamten Stack herunterfahren und neu starten.
      catch (Exception) 
      {
      } 
      finally 
      {
        // erneut versuchen, das Lesen zu starten; nach 0 Bytes (Verbindung geschlossen) oder
        // einem Lesefehler liefert der Strom nichts mehr, dann wird nicht erneut gelesen
        if (netStream != null && netStream.CanRead && bytesRead > 0)
          netStream.BeginRead(this.m_TcpReadBuffer, this.m_TcpReadBufferUsedLength, 
                              this.m_TcpReadBuffer.Length - this.m_TcpReadBufferUsedLength, 
                              new AsyncCallback(TcpReadInternal), netStream);
      }
    }

    #endregion
  }
}
