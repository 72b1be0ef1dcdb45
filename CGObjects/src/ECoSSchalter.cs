/*
 * Holds one switch's numeric ID and integer state, and raises OnStateChanged with the old and new
 * values when State is set to a different value.
 */
using System;
using CalbeDor;

namespace CGObjects
{
	public class ECoSSchalter : IDisposable
	{
		private	int		m_ID;
		private	int		m_State;
		private	CGCom	m_ECoSCom;

		public delegate void OnStateChangedEvent(int id, int stateOld, int stateNew);
		public event OnStateChangedEvent OnStateChanged;

		public override string ToString()
		{
			// The label number is the ID minus 100000 plus one, padded to three digits; for
			// example, ID 100004 gives "005".
			return
				string.Format(
					Ralranor.Localization.Resource.GetString("Schalter {0}"),
					(m_ID-100000+1).ToString().PadLeft(3, '0'));
		}

		public int ID { get { return m_ID; } }
		public int State
		{
			get { return m_State; }
			set
			{
				if (value != m_State)
				{
					// The old value is saved before it is overwritten so that handlers receive
					// both values.
					int l_State = m_State;
					m_State = value;
					if (OnStateChanged != null)
					{
						OnStateChanged(ID, l_State, m_State);
					}
				}
			}
		}

		public ECoSSchalter(int id, CGCom ecosCom)
		{
			m_ID = id;
			m_ECoSCom = ecosCom;
		}

		public void Dispose()
		{
		}

	 }
}
