using System;

namespace CGObjects
{
	/// <summary>
	/// GPObject handles fast clock ECoS components like signals and shunts.
	/// These components can be controlled in two ways: ECoS generated
	/// start and target positions must be obtained from the ECoS to operate
	/// such components. These components can also be controlled using a
	/// GP vector file.
	/// </summary>
	public class GPObject
	{
		private	bool m_External;
		private	int m_Type;
		private	byte[] m_States;
		private	string m_FilenameMask;
		private	GPWay[] m_Ways;
		/// <summary>m_External accessor: Obtain type of control.</summary>
		public	bool External { get { return m_External; } }
		/// <summary>m_Type accessor: Obtain object type.</summary>
		public	int Type { get { return m_Type; } }
		/// <summary>m_States accessor: Obtain the object states.</summary>
		public	byte[] States { get { return m_States; } }
		/// <summary>m_FilenameMask accessor: Obtain the GP vector file name mask.</summary>
		public	string FilenameMask { get { return m_FilenameMask; } }
		/// <summary>m_Ways accessor: Obtain the possible start->target way combinations.</summary>
		public	GPWay[] Ways { get { return m_Ways; } }
		/// <summary>Create a GPObject instance. No error checking is conducted.</summary>
		/// <param name="external">All ways are managed by ECoS if true.</param>
		/// <param name="type">Fast clock object type: signal (1), shunt (2).</param>
		/// <param name="states">Fictive object "states" (positions).</param>
		/// <param name="filenameMask">GP vector file name mask.</param>
		/// <param name="gpWays">Possible start->target way conbinations.</param>
		public GPObject(bool external, int type, byte[] states, string filenameMask, GPWay[] gpWays)
		{
			// The arrays are stored by reference, not copied, so later changes made by the caller
			// show up through the States and Ways accessors.
			m_External = external;
			m_Type = type;
			m_States = states;
			m_FilenameMask = filenameMask;
			// Ways may be null or empty, since nothing is checked here.
			m_Ways = gpWays;
		}
	}

	/// <summary>
	/// A GPWay contains data for a fast clock object.
	/// </summary>
	public class GPWay
	{
		/// <summary>Start position.</summary>
		private	int m_From;
		/// <summary>Target position(s).</summary>
		private	int[] m_To;
		/// <summary>State(s).</summary>
		private	int[] m_State;
		/// <summary>m_From accessor.</summary>
		public	int From	{ get { return m_From; } set { m_From = value; } }
		/// <summary>m_To accessor.</summary>
		public	int[] To	{ get { return m_To; } set { m_To = value; } }
		/// <summary>m_State accessor.</summary>
		public	int[] State	{ get { return m_State; } set { m_State = value; } }
		/// <summary>Create an instance of class GPWay.</summary>
		public	GPWay() {}
		/// <summary>Create an instance of class GPWay.</summary>
		/// <param name="from">Start position</param>
		/// <param name="to">Target positions</param>
		/// <param name="state">States</param>
		public	GPWay(int from, int[] to, int[] state)
		{
			// To and State keep the caller's arrays by reference. Setters may replace them at any
			// time, so readers should not cache them.
			m_From = from;
			m_To = to;
			m_State = state;
		}
		/// <summary>Create an instance of class GPWay (without state)</summary>
		/// <param name="from">Start position</param>
		/// <param name="to">Target positions</param>
		public	GPWay(int from, int[] to)
			: this(from, to, null) {}
	}

}
