/*
 * Creates one dummy power-off manager on the first Create call and returns that same instance on
 * every later call.
 */
using Ralranor.Log;

namespace Ralranor.PowerManagement
{
    public class PowerOffManagerDummyFactory : IPowerOffManagerFactory
    {

        public IPowerOffManager Create()
        {
            // Callers share this instance, so Init returns true only until it is deinitialized
            // again.
            if (m_PowerOffManager == null)
            {
                m_PowerOffManager = new PowerOffManagerDummy();
            }
            return m_PowerOffManager;
        }

        IPowerOffManager m_PowerOffManager;
    }


}
