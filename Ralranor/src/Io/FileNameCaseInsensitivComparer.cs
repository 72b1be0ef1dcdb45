/*
 * Orders IFile objects by name, ignoring case by upper-casing both names, and compares either the
 * full name or the name without its path.
 */
using System.Collections;

namespace Ralranor.Io
{
  public sealed class FileNameCaseInsensitivComparer : IComparer
  {
    #region private members

    private bool m_CompareWithFullPath;
    #endregion

    #region construction / destruction

    public FileNameCaseInsensitivComparer(bool compareWithFullPath)
    {
      m_CompareWithFullPath = compareWithFullPath;
    }
    #endregion

    #region IComparer

    /// <summary>
    /// Identical references compare equal; an x that is not an IFile sorts before y, and a y that
    /// is not an IFile sorts after x.
    /// </summary>
    public int Compare(object x, object y)
    {
      if (x == y)
      {
        return 0;
      }
      IFile xFile = x as IFile;
      if (xFile == null)
      {
        return -1;
      }
      IFile yFile = y as IFile;
      if (yFile == null)
      {
        return 1;
      }
      if (m_CompareWithFullPath)
      {
        return xFile.Name.ToUpper().CompareTo(yFile.Name.ToUpper());
      }
      else
      {
        return xFile.NameWithoutPath.ToUpper().CompareTo(yFile.NameWithoutPath.ToUpper());
      }
    }
    #endregion
  }
}
