using System;

namespace Ralranor.Io
{
	/// <summary>
	/// Isoliert Methodenaufrufe auf einem Fortschrittsbesucher von Dateioperationen gegen Ausnahmen.
	/// </summary>
	public sealed class ProgressVisitorSecurityFacade : IFileOperationProgressVisitor
	{
		private IFileOperationProgressVisitor m_ProgressVisitor;

		/// <summary>
		/// Initialisiert eine neue Instanz der <see cref="ProgressVisitorSecurityFacade"/>-Klasse.
		/// </summary>
		/// <param name="progressVisitor">Der Fortschrittsbesucher, der gegen Ausnahmen isoliert werden soll.</param>
		public ProgressVisitorSecurityFacade(IFileOperationProgressVisitor progressVisitor)
		{
			m_ProgressVisitor = progressVisitor;
		}

		/// <summary>
		/// Erzeugt ein optimiertes <see cref="ProgressVisitorSecurityFacade"/>.
		/// </summary>
		/// <param name="progressVisitor">Der Fortschrittsbesucher, der gegen Ausnahmen isoliert werden soll.</param>
		/// <returns>Das erzeugte <see cref="ProgressVisitorSecurityFacade"/>.</returns>
		/// <remarks><list type="list">
		///   <listheader><c>progressVisitor</c></listheader>
		///   <item><description><c>null</c>: Erzeugt keinen Fortschrittsbesucher.</description></item>
		///   <item><description><see cref="ProgressVisitorSecurityFacade"/>: Gibt die Referenz auf den Fortschrittsbesucher zurück (optimiert).</description></item>
		///   <item><description>Anderer: Erzeugt ein neues <see cref="ProgressVisitorSecurityFacade"/>.</description></item>
		/// </list></remarks>
		public static ProgressVisitorSecurityFacade CreateIfRequiered(IFileOperationProgressVisitor progressVisitor)
		{
			// A null visitor yields null rather than a wrapper, so callers must still check the
			// result before calling Progress.
			if (progressVisitor == null)
			{
				return null;
			}
			// An existing facade is returned as is, so repeated wrapping never nests facades.
			if (progressVisitor is ProgressVisitorSecurityFacade)
			{
				return (ProgressVisitorSecurityFacade)progressVisitor;
			}
			return new ProgressVisitorSecurityFacade(progressVisitor);
		}

		#region IFileOperationProgressVisitor Member

		/// <summary>
		/// Informiert über den Fortschritt einer Dateioperation.
		/// </summary>
		/// <param name="volume">Das bisher erreichte Volumen der Operation.</param>
		/// <param name="totalVolume">Das Volumen nach vollständiger Durchführung einer Operation.</param>
		public void Progress(long volume, long totalVolume)
		{
			// Every exception from the wrapped visitor is swallowed, so a failing progress
			// callback cannot abort the file operation. With a null visitor the call does nothing.
			if (m_ProgressVisitor != null)
			{
				try
				{
					m_ProgressVisitor.Progress(volume, totalVolume);
				}
				catch
				{
				}
			}
		}

		#endregion
	}
}
