using System;
using System.Collections;

namespace Ralranor.Log
{
	/// <summary>
	/// Repräsentiert eine Liste von Log-Meldungen.
	/// </summary>
	public class LogMessageCollection : CollectionBase, ILogMessageCollection
	{
		/// <summary>
		/// Gibt die Log-Meldung am angegebenen Index zurück.
		/// </summary>
		public ILogMessage this[int index]
		{
			get
			{
				return (ILogMessage)this.InnerList[index];
			}
		}

		/// <summary>
		/// Fügt der Liste eine <see cref="LogMessage"/> hinzu.
		/// </summary>
		/// <param name="logMessage">Die hinzuzufügende Message.</param>
		public void Add(LogMessage logMessage)
		{
			// Goes to InnerList directly, so the OnInsert and OnValidate hooks of CollectionBase
			// are not called.
			this.InnerList.Add(logMessage);
		}

		/// <summary>
		/// Löscht einen Bereich von Messages.
		/// </summary>
		/// <param name="index">Startindex.</param>
		/// <param name="count">Anzahl.</param>
		public void RemoveRange(int index, int count)
		{
			// Used by LogMessageStore to drop the oldest entries in one step.
			this.InnerList.RemoveRange(index, count);
		}
	}
}
