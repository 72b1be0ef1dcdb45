/*
 * Pairs an id with a list of child ids, which CGCom's MultiTraktion checks search. The constructor
 * keeps the passed list itself, and Childs replaces a null list with an empty one on first read.
 */
using System.Collections;

namespace CalbeDor
{
	/// <summary>
	/// Summary description for MultiTraktion.
	/// </summary>
	public class MultiTraktion
	{
        int m_ID;
        ArrayList m_Childs;

        public int ID
        {
            get { return m_ID; }
        }

        public ArrayList Childs
        {
            get
            {
                if (m_Childs == null)
                    m_Childs = new ArrayList();

                return m_Childs;
            }
        }

        public MultiTraktion(int id, ArrayList childs)
        {
            m_ID = id;
            m_Childs = childs;
        }
	}
}
