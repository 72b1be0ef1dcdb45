/*
 * Hands out one PowerOffManagerNetCF per factory, created on the first Create call; later calls on
 * the same factory return that same object.
 */
namespace Ralranor.PowerManagement
{
  public class PowerOffManagerNetCFFactory : IPowerOffManagerFactory
  {
    #region Attributes
    private IPowerOffManager m_PowerOffManager;
    #endregion

    #region IPowerOffManager Members
    public IPowerOffManager Create()
    {
      if (m_PowerOffManager == null)
      {
        m_PowerOffManager = new PowerOffManagerNetCF();
      }
      return m_PowerOffManager;
    }
    #endregion
  }
}
