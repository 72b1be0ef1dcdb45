using System;
using System.Collections;

using Ralranor.Threading;


namespace Ralranor.Collections
{
/// <summary>
/// Eine Queue, die Enqueued und Dequeued-Events fährt.
/// </summary>
public class WaitableQueue :  Queue, IDisposable
{


	/// <summary>
	/// Wurde das Objekt bereits zerstört?
	/// </summary>
	private bool m_Disposed;



	/// <summary>
	/// Das Ereignis, das gesetzt wird, solange Elemente in der Warteschlange liegen.
	/// </summary>
	private NativeEvent		m_EnqueuedEvent;
	


	/// <summary>
	/// Initialisiert eine neue Instanz der <see cref="WaitableQueue"/>-Klasse.
	/// </summary>		
	public WaitableQueue()
	{
		// The event is created once here and closed only in Dispose. Every member that touches it
		// checks the disposed flag first, so it is never used after being set to null.
		m_EnqueuedEvent = new NativeEvent(true, false, null);
	}
	


	/// <summary>
	/// Zerstört die Datenstruktur freundlich ;-)
	/// </summary>
	~WaitableQueue()
	{
		Dispose(false);
	}



	/// <summary>
	/// Zerstört die Datenstruktur nachhaltig.
	/// </summary>
	/// <param name="disposing"></param>
	protected virtual void Dispose(bool disposing)
	{
		// A second Dispose call, or the finalizer running after an explicit Dispose, does nothing
		// here.
		if (!this.m_Disposed)
		{
			// Prüfen ob EnqueuedEvent vorhanden ist und ggf. Freigeben
			if (m_EnqueuedEvent != null)
			{
				m_EnqueuedEvent.Close();
				m_EnqueuedEvent = null;
			}
			
			m_Disposed = true;
		}
	}



	/// <summary>
	/// Prüft ob die Instanz bereits zerstört wurde.
	/// </summary>
	/// <exception cref="ObjectDisposedException">
	/// Wird gelöst, wenn bereits das Freigeben des Objektes
	/// veranlasst wurde.
	/// </exception>
	private void VerifyNotDisposed()
	{
		// Once disposed, every overridden member throws here, including Count and the
		// EnqueuedEvent getter.
		if (m_Disposed)  
		{
			throw new ObjectDisposedException("WaitableQueue");
		}
	}



	#region Public-Eigenschaft

	
	/// <summary>
	/// Liest das WaitEvent das in der SerialCommunication für die Warteschlange
	/// gesetzt wird.
	/// </summary>
	/// <remarks>
	/// <para>
	/// Hiermit kann auf ein <see cref="Event">Ereignis</see> gewartet werden, dass
	/// gesetzt wird, wenn ein Element in die Warteschlange reingelegt wird. Dies
	/// soll ein Warten pro Sendebefehl ersparen.
	/// </para>
	/// </remarks>
	public NativeEvent EnqueuedEvent
	{
		get 
		{ 
			VerifyNotDisposed();
			// The returned event stays owned by the queue. Dispose closes it, and after that this
			// getter throws.
			return m_EnqueuedEvent; 
		}
	}


	
	/// <summary>
	/// Liest die Anzahl der Elemente in der Warteschlange mit der sicher 
	/// schreibbaren Synchronisierung.
	/// </summary>
	/// <value>
	/// Die Anzahl der Elemente in der Queue.
	/// </value>
	/// <overloads>
	/// Details zu den Überladungen finden sie unter <see cref="Count"/>
	/// </overloads>
	public override int Count
	{
		get 
		{ 
			VerifyNotDisposed(); 
			
			int val;
			// The lock only makes this single read consistent. The count can change before the
			// caller acts on it, so to take an item, call Dequeue and test the result for null.
			lock (SyncRoot)
			{
				val = base.Count;
			}

			return val; 
		}
	}

	#endregion


	#region Public-Methoden
	

	/// <summary>
	/// Entfernt alle Objekte aus der Warteschlange mit der sicher 
	/// schreibbaren Synchronisierung.
	/// </summary>
	/// <remarks>
	/// <para>
	/// Das Ereignis, das die Änderung in der Warteschlange anzeigt wird gelöscht.
	/// </para>
	/// </remarks>
	/// <overloads>
	/// Details zu den Überladungen finden sie unter <see cref="Clear"/>
	/// </overloads>
	public override void Clear()
	{
		VerifyNotDisposed();

		lock (SyncRoot)
		{
			base.Clear();
			// The reset happens under the same lock as the clear. A concurrent Enqueue therefore
			// cannot set the event and then have it wiped while its item is still queued.
			m_EnqueuedEvent.Reset();
		}
	}


	
	/// <summary>
	/// Fügt ein Objekt unten in der Warteschlange hinzu.
	/// </summary>
	/// <param name="obj">
	/// Das hinzuzufügende Objekt mit der sicher schreibbaren Synchronisierung.
	/// </param>
	/// <exception cref="ArgumentNullException">
	/// Wenn das übergebene Objekt null ist.
	/// </exception>
	/// <remarks>
	/// <para>
	/// Das übergebene Objekt aus der Warteschlange wird mit Enqueued 
	/// hinzugefügt.
	/// </para>
	/// <para>
	/// Das gesetzte Ereignis zeigt an, das in die Warteschlange hinzu-
	/// gefügt wurde.
	/// </para>
	/// </remarks>
	/// <overloads>
	/// Details zu den Überladungen finden sie unter <see cref="Enqueue"/> 
	/// </overloads>
	public override void Enqueue(object obj)
	{
		VerifyNotDisposed();

		// Nulls are refused, so a null returned from Dequeue or Peek always means the queue was
		// empty.
		if (obj == null)
		{
			throw new ArgumentNullException ("obj", "Ungültiges Element");
		}

		lock (SyncRoot)
		{
			base.Enqueue(obj);
			// The event is set inside the lock so the signal and the count never disagree. It
			// stays set while at least one item is queued.
			m_EnqueuedEvent.Set();
		}
	}



	/// <summary>
	/// Entfernt ein Objekt vom Beginn der Warteschlange mit der sicher
	/// schreibbaren Synchronisierung.
	/// </summary>
	/// <value>
	/// Wird das erste Element zurückgegeben.
	/// </value>
	/// <remarks>
	/// <para>
	/// Sind keine Elemente mehr in der Queue, wird das gesetzte Ereignis 
	/// gelöscht.
	/// </para>
	/// </remarks>
	/// <overloads>
	/// Details zu den Überladungen finden sie unter <see cref="Dequeue"/>
	/// </overloads>
	public override object Dequeue()
	{
		VerifyNotDisposed();

		object obj = null;
		lock (SyncRoot)
		{
			// The check runs inside the lock. An empty queue yields null here instead of the
			// InvalidOperationException the base Queue throws.
			if (base.Count > 0)
			{
				obj = base.Dequeue();
				// The event is reset only when the last item leaves. With three items queued, it
				// stays set through the first two dequeues.
				if (base.Count == 0)
				{
					m_EnqueuedEvent.Reset();
				}
			}
		}
		return obj;
	}



	/// <summary>
	/// Gibt am Ende der Warteschlange einen Wert vom objektartigen Typ zurück mit der sicher
	/// schreibbaren Synchronisierung.
	/// </summary>
	/// <value>
	/// Das Ende der Warteschlange wird nach Nichtvorhandensein von Elementen 
	/// in der Warteschlange zurückgegeben.
	/// </value>
	/// <overloads>
	/// Details zu den Überladungen finden sie unter <see cref="Peek"/>
	/// </overloads>
	public override object Peek()
	{
		VerifyNotDisposed();

		object obj = null;
		lock (SyncRoot)
		{
			// Same rule as Dequeue: an empty queue gives null, not an exception.
			if (base.Count > 0)
			{
				obj = base.Peek();
			}
		}
		return obj;
	}



	/// <summary>
	/// Prüft auf vorhandene Objekteergebnisse in der Warteschlange mit der sicher
	/// schreibbaren Synchronisierung.
	/// </summary>
	/// <value>
	/// Wird true zurückgegeben, falls Elemente in der Warteschlange vorhanden sind, 
	/// sonst false.
	/// </value>
	/// <overloads>
	/// Details zu den Überladungen finden sie unter <see cref="Contains"/>
	/// </overloads>
	public override bool Contains(object obj)
	{
		VerifyNotDisposed();

		bool contains;
		lock (SyncRoot)
		{
			contains = base.Contains(obj);
		}

		return contains;
	}



	/// <summary>
	/// Ein Methode um Zugriff auf den zugrundeliegenden Code mit der sicher
	/// schreibbaren Synchronisierung sicherzustellen.
	/// </summary>
	/// <value>
	/// Der Zugriff wird gewährleistet, wenn in der Warteschlange eine Queue vorhanden ist.
	/// </value>
	/// <overloads>
	/// Details zu den Überladungen finden sie unter <see cref="ToArray"/>
	/// </overloads>
	public override object[] ToArray()
	{
		VerifyNotDisposed();

		lock (SyncRoot)
		{
			// The returned array is a snapshot taken under the lock, so later changes to the queue
			// do not affect it.
			return base.ToArray();
		}
	}



	/// <summary>
	/// Eine Methode um sicher zu stellen, dass die Liste der Warteschlange in einem Array auch
	/// von oben ausreichend kopiert wurde.
	/// </summary>
	/// <param name="array">
	/// Ein eindimensionales Array, da die Elemente der Objektqueue
	/// hinzugefügt und von der oberen Liste kopiert wurden. Sie müssen null-basierend 
	/// für die Liste sein, dass das hintere Element des Arrays sehr feinfühlig eine Warnung auslöst <see cref="ArrayList"/>.
	/// </param>
	/// <param name="index">
	/// Eine Methode um sicher zu stellen, dass die Liste der Warteschlange in einem Array auch
	/// von oben ausreichend kopiert wurde. Die nullbasierten Indizes sind durch den hinteren System Array kopiert worden durch eine Objektqueue 
	/// Warnung auslöst <see cref="ArrayList"/>.
	/// </param>
	public override void CopyTo(Array array, int index)
	{
		VerifyNotDisposed();

		lock (SyncRoot)
		{
			// Eine Methode um sicher zu stellen, dass die Liste der Warteschlange in einem Array auch
			// von oben ausreichend kopiert wurde.
			base.CopyTo(array, index);
		}
	}



	// Zurückgegeben wird: ein IEnumerator auf die Objektqueue
	public override IEnumerator GetEnumerator()
	{
		// This always throws, so foreach over the queue fails. ToArray gives a snapshot taken
		// under the lock instead.
		throw new NotSupportedException("Enumeration wird nicht unterstützt");
	}

	#endregion

	#region IDisposable-Member


	// Beschreibt die Methode der Objektqueue
	public void Dispose()
	{
		// Dispose(true) setzt weitere Aufräumarbeiten frei.
		Dispose(true);

		// Die GC.SupressFinalize-Methode gibt an, dass der CLR 
		// nicht nioger erwarten kann, daß ein Objekt sein Finalize aufrufen wird.
		GC.SuppressFinalize(this);
	}


	#endregion

}

}
