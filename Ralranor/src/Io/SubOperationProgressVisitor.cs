using System;

namespace Ralranor.Io
{
	/// <summary>
	/// Implementiert einen <see cref="IFileOperationProgressVisitor"/>, der Volumina von Unteroperationen korrekt an den Fortschrittsbesucher der Gesamtoperation meldet.
	/// </summary>
	public sealed class SubOperationProgressVisitor : IFileOperationProgressVisitor
	{
		private IFileOperationProgressVisitor m_ProgressVisitor;

		private long m_Volume;

		private long m_ParentVolume;

		private long m_ParentStart;

		private long m_ParentTotalVolume;

		/// <summary>
		/// Initialisiert eine neue Instanz der <see cref="SubOperationProgressVisitor"/>-Klasse.
		/// </summary>
		/// <param name="progressVisitor">Der Fortschrittsbesucher, der Volumina von Unteroperationen korrekt an den Fortschrittsbesucher der Gesamtoperation meldet.</param>
		/// <param name="parentVolume">Das bereits abgedeckte Volumen der Gesamtoperation.</param>
		/// <param name="parentTotalVolume">Das gesamte Volumen der Gesamtoperation.</param>
		public SubOperationProgressVisitor(IFileOperationProgressVisitor progressVisitor, long parentVolume, long parentTotalVolume)
		{
			m_ProgressVisitor = progressVisitor;
			// The parent volume already covered becomes the offset for this sub-operation's own
			// volumes.
			m_ParentVolume = m_ParentStart = parentVolume;
			m_ParentTotalVolume = parentTotalVolume;
		}

		/// <summary>
		/// Gibt das bereits abgedeckte Volumen der aktuellen Unteroperation zurück.
		/// </summary>
		public long Volume
		{
			get
			{
				return m_Volume;
			}
		}

		/// <summary>
		/// Gibt einen neuen <see cref="SubOperationProgressVisitor"/> für die nächste Unteroperation zurück.
		/// </summary>
		/// <returns>Der erzeugte <see cref="SubOperationProgressVisitor"/>.</returns>
		public SubOperationProgressVisitor GetVisitorForNextSubOperation()
		{
			return GetVisitorForNextSubOperation(m_ProgressVisitor);
		}

		/// <summary>
		/// Gibt einen neuen <see cref="SubOperationProgressVisitor"/> für die nächste Unteroperation zurück.
		/// </summary>
		/// <param name="progressVisitor">Der Fortschrittsbesucher, der Volumina von Unteroperationen korrekt an den Fortschrittsbesucher der Gesamtoperation meldet.</param>
		/// <returns>Der erzeugte <see cref="SubOperationProgressVisitor"/>.</returns>
		public SubOperationProgressVisitor GetVisitorForNextSubOperation(IFileOperationProgressVisitor progressVisitor)
		{
			// The new visitor starts where this one's parent volume currently stands, so its
			// volumes continue after the work reported so far.
			return new SubOperationProgressVisitor(progressVisitor, m_ParentVolume, m_ParentTotalVolume);
		}

		/// <summary>
		/// Bereitet den Fortschrittsbesucher für die nächste Unteroperation vor.
		/// </summary>
		public void PrepareForNextSubOperation()
		{
			PrepareForNextSubOperation(m_ProgressVisitor);
		}

		/// <summary>
		/// Bereitet den Fortschrittsbesucher für die nächste Unteroperation vor.
		/// </summary>
		/// <param name="progressVisitor">Der Fortschrittsbesucher, der Volumina von Unteroperationen korrekt an den Fortschrittsbesucher der Gesamtoperation meldet.</param>
		public void PrepareForNextSubOperation(IFileOperationProgressVisitor progressVisitor)
		{
			// Moves the offset to the current parent volume. The next sub-operation's volumes then
			// add on top of the previous one's instead of restarting from the old start.
			m_ParentStart = m_ParentVolume;
			m_ProgressVisitor = progressVisitor;
		}

		#region IFileOperationProgressVisitor Member

		/// <summary>
		/// Informiert über den Fortschritt einer Dateioperation.
		/// </summary>
		/// <param name="volume">Das bisher erreichte Volumen der Operation.</param>
		/// <param name="totalVolume">Das Volumen nach vollständiger Durchführung einer Operation.</param>
		public void Progress(long volume, long totalVolume)
		{
			m_Volume = volume;
			// The sub-operation's totalVolume is ignored and the parent total is always reported.
			// Example: start 300, parent total 1000 and sub volume 50 report 350 of 1000.
			m_ParentVolume = m_ParentStart + m_Volume;
			if (m_ProgressVisitor != null)
			{
				m_ProgressVisitor.Progress(m_ParentVolume, m_ParentTotalVolume);
			}
		}

		#endregion
	}
}
