/*
 * Turns a DOS-style wildcard mask into an anchored, case-insensitive Regex and tests names against
 * it. Create checks the mask, escapes regex metacharacters, translates ?, * and, in directory
 * mode, a \**\ segment, and then builds the FileMask; IsMatch applies the regex. In directory mode
 * forward slashes become backslashes in the mask and in each tested name, so both compare alike,
 * and wildcards never cross a backslash.
 */
using System;
using System.Text;
using System.Text.RegularExpressions;

namespace Ralranor.Io
{
  public sealed class FileMask
  {
    #region private members

    private Regex m_Regex;

    /// <summary>
    /// When true, masks may contain path separators, and wildcards stop at backslashes.
    /// </summary>
    private bool  m_DirectoriesAllowed;
    #endregion

    #region construction / destruction

    private FileMask(Regex regex, bool directoriesAllowed)
    {
      m_Regex = regex;
      m_DirectoriesAllowed = directoriesAllowed;
    }
    #endregion

    #region create

    public static bool Create(string mask, out FileMask fileMask)
    {
      return Create(mask, false, out fileMask);
    }

    /// <summary>
    /// Returns false with fileMask null for a mask with forbidden characters, an unsupported ** or
    /// a pattern the Regex class rejects; a null or empty mask throws instead. Example without
    /// directories: name.* becomes ^name\..*$ and then ^name($|\..*$), which matches both name and
    /// name.txt.
    /// </summary>
    public static bool Create(string mask, bool directoriesAllowed, out FileMask fileMask)
    {
      if (mask == null)
      {
        throw new ArgumentNullException("mask", "Ungültige Maske");
      }
      if (mask.Equals(string.Empty))
      {
        throw new ArgumentException("Ungültige Maske", "mask");
      }
      fileMask = null;
      // scale
      bool success = true;
      if (directoriesAllowed)
      {
        // Directory mode allows separators and drive colons but still rejects characters that are
        // invalid anywhere in a path.
        success = success && (mask.IndexOfAny(new char[] {'"', '<', '>', '|'}) < 0);
        if (success)
        {
          mask = mask.Replace('/', '\\');
        }
      }
      else
      {
        success = success && (mask.IndexOfAny(new char[] {'"', '<', '>', '|', '\\', '/', ':'}) < 0);
      }
      // create regex mask
      if (success)
      {
        StringBuilder regexMask = new StringBuilder();
        for (int i = 0; (success && (i < mask.Length)); ++i)
        {
           switch (mask[i])
           {
             // Regex metacharacters are escaped so they match literally.
             case '#':
             case '$':
             case '(':
             case ')':
             case '+':
             case '.':
             case '@':
             case '[':
             case ']':
             case '^':
             case '{':
             case '}':
             case '~':
              {
                regexMask.Append('\\');
                regexMask.Append(mask[i]);
                break;
              }
            case '\\':
              {
                success = success && directoriesAllowed;
                if (!success)
                {
                  break;
                }
                regexMask.Append(@"\\");
                break;
              }
             case '?':
               {
                 // ? is here not optional, thif a f?oo -> foo NOT ok
                 if (directoriesAllowed)
                 {
                   regexMask.Append(@"[^\\]{1}");
                 }
                 else
                 {
                   regexMask.Append(@".{1}");
                 }
                 break;
               }
             case '*':
             case '%':
             case '&':
             case '\'':
             case '|':
             default:
              {
                regexMask.Append(mask[i]);
                break;
              }
           }
        }
        if (success)
        {
          mask = regexMask.ToString();
        }
        // we do not allow ** only with \\ before and after
        if (success)
        {
          if (directoriesAllowed)
          {
            // Example: a\**\b becomes a\\([^\\]+\\){0,}b, which matches a\b, a\x\b and a\x\y\b.
            mask = mask.Replace(@"\\**\\", @"\\([^\\]+\\){0,}");
          }
        }
        // or more *
        success = success && (mask.IndexOf("**") < 0);
        if (success)
        {
          // In directory mode a single * becomes [^\\]*, so it stays within one path segment.
          mask = mask.Replace("*", (directoriesAllowed ? @"[^\\]*" : @".*"));
        }
        // matching from start to end
        if (success)
        {
          mask = "^" + mask + "$";
        }
      }
      // special: name.* also matches name without extension
      if (success)
      {
        if (directoriesAllowed)
        {
          if (mask.EndsWith(@"\.[^\\]*$"))
          {
            // Substring drops the 9-character tail \.[^\\]*$ before adding the alternative; the
            // other branch drops the 5-character tail \..*$ in the same way.
            mask = mask.Substring(0, mask.Length - 9) + @"($|\.[^\\]*$)";
          }
        }
        else
        {
          if (mask.EndsWith(@"\..*$"))
          {
            mask = mask.Substring(0, mask.Length - 5) + @"($|\..*$)";
          }
        }
      }
      // create
      if (success)
      {
        try
        {
          // A pattern the Regex constructor rejects becomes a false return, not an exception.
          fileMask = new FileMask(new Regex(mask, RegexOptions.IgnoreCase), directoriesAllowed);
        }
        catch
        {
          success = false;
        }
      }
      return success;
    }
    #endregion

    #region match

    /// <summary>
    /// Tests the whole name, ignoring case; a null or empty name throws.
    /// </summary>
    public bool IsMatch(string filename)
    {
      if (filename == null)
      {
        throw new ArgumentNullException("filename", "Ungültiger Name");
      }
      if (filename.Equals(string.Empty))
      {
        throw new ArgumentException("Ungültiger Name", "filename");
      }
      return
        m_DirectoriesAllowed ? m_Regex.IsMatch(filename.Replace('/', '\\')) :
                               m_Regex.IsMatch(filename);
    }
    #endregion
  }
}
