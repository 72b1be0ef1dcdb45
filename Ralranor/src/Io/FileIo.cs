/*
 * Wraps Win32 file, directory, search and attribute calls so that callers get a result plus a
 * Win32 error code instead of exceptions. Each wrapper makes its native call inside a PowerOffLock
 * scope and reads the last Win32 error right after it. On failure it asks a fresh FileIoFailure
 * whether to sleep DefaultSleepTime and try again. Every wrapper sets error to 0 on success, so
 * callers test error == 0 or check the returned handle with IsValidHandle. GetException turns an
 * error code into a System.IO exception. CopyFile and the Set*Time helpers chain Open, Read,
 * Write, SetFileTime and Close into multi-step operations.
 */
using System;
using System.IO;
using System.Threading;
using Ralranor.Native;
using Ralranor.WindowsCE;

namespace Ralranor.Io
{
  /// <summary>
  /// Holds only static members, so the only state during a call is that call's local FileIoFailure.
  /// </summary>
  internal sealed class FileIo
  {
    /// <summary>
    /// Retry budget for one wrapper call: tracks the last error seen and how many times in a row it
    /// has repeated. Each wrapper creates a new instance, so budgets never carry over from one call
    /// to the next.
    /// </summary>
    internal class FileIoFailure
    {
      public int LastError
      {
        get {return m_LastError;}
      }
      private int m_LastError = 0;

      private int SameErrorCounter
      {
        get {return m_SameErrorCounter;}
      }
      private int m_SameErrorCounter = 0;

      /// <summary>
      /// Records error and decides whether another attempt is allowed: codes in the first group get
      /// 20 repeats, codes in the second group get 10, and any other code gets none. Trace for the
      /// first group: the first failure sets the counter to 0 (0 &lt; 20, so retry), and the 21st
      /// identical failure in a row brings it to 20 and stops, giving up to 21 attempts and 20
      /// sleeps of 500 ms. A different code in between resets the counter.
      /// </summary>
      public bool CanRetry(int error)
      {
        if (
          (error == 31)    ||
          (error == 20)    ||
          (error == 21)    ||
          (error == 4318)  ||
          (error == 4319)
          )
        {
          SetError(error);
          const int RetryCount = 20;
          return SameErrorCounter < RetryCount;
        }
        if (
          (error == 13)  ||
          (error == 38)  ||
          (error == 112)
          )
        {
          SetError(error);
          const int RetryCount = 10;
          return SameErrorCounter < RetryCount;
        }
        SetError(error);
        return false;
      }

      /// <summary>
      /// Counts only consecutive repeats; any change of code makes it the new last error and
      /// restarts the count at 0.
      /// </summary>
      private void SetError(int error)
      {
        if (error == LastError)
        {
          ++m_SameErrorCounter;
        }
        else
        {
          m_LastError = error;
          m_SameErrorCounter = 0;
        }
      }
    }

    #region constants

    internal const int DefaultBufferSize = 8192;
    /// <summary>
    /// Pause in milliseconds between attempts, applied after every failure that FileIoFailure
    /// allows to be retried.
    /// </summary>
    private const int DefaultSleepTime = 500;

    #endregion

    #region private, helper

    /// <summary>
    /// The set overlaps the first retry group of CanRetry, but it also contains 1617 and leaves out
    /// the second group, so a code can count as a disk failure without being retried.
    /// </summary>
    internal static bool IsDiskFailure(int lastError)
    {
      return
        (lastError == 31)    ||
        (lastError == 20)    ||
        (lastError == 21)    ||
        (lastError == 1617)  ||
        (lastError == 4318)  ||
        (lastError == 4319);
    }

    /// <summary>
    /// Treats both 0 and -1 as no handle: Open returns 0 after failing, while the native open and
    /// search calls return -1.
    /// </summary>
    internal static bool IsValidHandle(IntPtr handle)
    {
      return (handle != IntPtr.Zero) &&
             ((int)handle != -1);
    }
    #endregion

    #region Exceptions

    /// <summary>
    /// Passes an empty name, so a default-case message shows the placeholder text in place of the
    /// name.
    /// </summary>
    internal static Exception GetException(int error, string callingFunction)
    {
      return  FileIo.GetException("", error,  callingFunction);
    }

    /// <summary>
    /// Maps a Win32 error to the closest System.IO exception type and puts the name in the message,
    /// except for invalid parameter, whose message leaves the name out. Any other code becomes an
    /// IOException that shows the code as 8 hex digits: 1617 prints as &lt;0x00000651&gt;. A null
    /// or empty callingFunction or name is replaced by a placeholder.
    /// </summary>
    internal static Exception GetException(string name, int error, string callingFunction)
    {
      switch(error)
      {
        case WinApi.ERROR_FILE_NOT_FOUND:
          return new FileNotFoundException(string.Format("Datei <{0}> nicht gefunden", name));

        case WinApi.ERROR_PATH_NOT_FOUND:
          return new DirectoryNotFoundException(string.Format("Verzeichnis <{0}> nicht gefunden", name));

        case WinApi.ERROR_ACCESS_DENIED:
          return new UnauthorizedAccessException(string.Format("Zugriff auf <{0}> verweigert", name));

        case WinApi.ERROR_FILE_EXISTS:
          return new IOException(string.Format("Datei <{0}> konnte nicht erstellt werden. Datei existiert bereits", name));

        case WinApi.ERROR_FILENAME_EXCED_RANGE:
          return new PathTooLongException(string.Format("Pfad <{0}> ist zu lang", name));

        case WinApi.ERROR_INVALID_PARAMETER:
          return new IOException("Ungültiger Parameter");

        default:
          return new IOException(string.Format("Unbekannter Fehler <0x{0:x8}> in <{1}()> beim Zugriff auf <{2}>",
            error,
            ((callingFunction != null) && (callingFunction.Length > 0) ? callingFunction : "unbekannt"),
            ((name != null) && (name.Length > 0) ? name : "unbekannt")
            ));
      }
    }
    #endregion

    #region Find

    /// <summary>
    /// Starts a search for mask with FindFirstFileEx and writes the first entry into findData's
    /// flat buffer. On success findHandle must later go to FindClose. On failure the method returns
    /// false and findHandle holds the invalid value from the last attempt.
    /// </summary>
    internal static bool FindFirstFile(string mask, out IntPtr findHandle, WinApi.Win32FindData findData, out int error)
    {
      FileIoFailure helper = new FileIoFailure();
      while (true)
      {
        using (new PowerOffLock("FileIo.FindFirstFile"))
        {
          findHandle = WinApi.FindFirstFileEx(mask, 
                                              WinApi.FileInfoLevel.FindExInfoStandard,
                                              findData.FlatStruct,
                                              WinApi.FileSearchOps.FindExSearchNameMatch,
                                              null,
                                              0);
          // Read right after the native call, still inside the lock scope, before anything else
          // can replace the thread's last error.
          error = System.Runtime.InteropServices.Marshal.GetLastWin32Error();
        }
        if (IsValidHandle(findHandle))
        {
          // Cleared on success, so callers can rely on error == 0 whatever the native layer left
          // behind.
          error = 0;
          return true;
        }
        if (!helper.CanRetry(error))
        {
          break;
        }
        // The sleep runs after this attempt's PowerOffLock has been disposed, not inside its
        // scope.
        Thread.Sleep(DefaultSleepTime);
      }
      return false;
    }

    /// <summary>
    /// Advances a search opened by FindFirstFile and overwrites findData with the next entry. It
    /// returns false on the first failure that CanRetry rejects, so callers inspect error to tell
    /// the end of the search from a fault.
    /// </summary>
    internal static bool FindNextFile(IntPtr findHandle, WinApi.Win32FindData findData, out int error)
    {
      FileIoFailure helper = new FileIoFailure();
      while (true)
      {
        int result;
        using (new PowerOffLock("FileIo.FindNextFile"))
        {
          result = WinApi.FindNextFile(findHandle, findData.FlatStruct);
          error = System.Runtime.InteropServices.Marshal.GetLastWin32Error();
        }
        if (result != 0)
        {
          error = 0;
          return true;
        }
        if (!helper.CanRetry(error))
        {
          break;
        }
        Thread.Sleep(DefaultSleepTime);
      }
      return false;
    }

    /// <summary>
    /// Ends a search handle from FindFirstFile; it is retried like the other calls, so a failing
    /// close can take up to the full retry budget.
    /// </summary>
    internal static bool FindClose(IntPtr findHandle, out int error)
    {
      FileIoFailure helper = new FileIoFailure();
      while (true)
      {
        int result;
        using (new PowerOffLock("FileIo.FindClose"))
        {
          result = WinApi.FindClose(findHandle);
          error = System.Runtime.InteropServices.Marshal.GetLastWin32Error();
        }
        if (result != 0)
        {
          error = 0;
          return true;
        }
        if (!helper.CanRetry(error))
        {
          break;
        }
        Thread.Sleep(DefaultSleepTime);
      }
      return false;
    }
    #endregion

    #region Directory

    /// <summary>
    /// Creates a single directory with a null security-attributes pointer; a missing parent shows
    /// up as an error code.
    /// </summary>
    internal static bool CreateDirectory(string path, out int error)
    {
      FileIoFailure helper = new FileIoFailure();
      while (true)
      {
        int result;
        using (new PowerOffLock("FileIo.CreateDirectory"))
        {
          result = WinApi.CreateDirectory(path, (IntPtr)0);
          error = System.Runtime.InteropServices.Marshal.GetLastWin32Error();
        }
        if (result != 0)
        {
          error = 0;
          return true;
        }
        if (!helper.CanRetry(error))
        {
          break;
        }
        Thread.Sleep(DefaultSleepTime);
      }
      return false;
    }

    internal static bool RemoveDirectory(string path, out int error)
    {
      FileIoFailure helper = new FileIoFailure();
      while (true)
      {
        int result;
        using (new PowerOffLock("FileIo.RemoveDirectory"))
        {
          result = WinApi.RemoveDirectory(path);
          error = System.Runtime.InteropServices.Marshal.GetLastWin32Error();
        }
        if (result != 0)
        {
          error = 0;
          return true;
        }
        if (!helper.CanRetry(error))
        {
          break;
        }
        Thread.Sleep(DefaultSleepTime);
      }
      return false;
    }
    #endregion

    #region Open, Seek, GetLength, SetLength, Read, Write, Flush, Close

    /// <summary>
    /// Same as the full overload, with no extra attribute flags.
    /// </summary>
    internal static IntPtr Open(string name, FileMode mode, FileAccess access, FileShare share, bool async, out int error)
    {
      return FileIo.Open(name, mode, access, share, 0, async, out error);
    }

    /// <summary>
    /// Opens or creates name through CreateFile, converting the .NET FileMode, FileAccess and
    /// FileShare values with WinApi helpers. It returns the handle with error 0, or IntPtr.Zero
    /// with the last error once retries run out; the native -1 is never passed back.
    /// </summary>
    internal static IntPtr Open(string name, FileMode mode, FileAccess access, FileShare share, uint attributes, bool async, out int error)
    {
      IntPtr handle;
      FileIoFailure helper = new FileIoFailure();
      while (true)
      {
        using (new PowerOffLock("FileIo.Open"))
        {
          handle = (IntPtr)WinApi.CreateFile(name,
                                     WinApi.FromFileAccess(access),
                                     WinApi.FromFileShare(share),
                                     (IntPtr)0,
                                     WinApi.FromFileMode(mode),
                                     attributes,
                                     0);
          error = System.Runtime.InteropServices.Marshal.GetLastWin32Error();
        }
        if (IsValidHandle(handle))
        {
          error = 0;
          return handle;
        }
        if (!helper.CanRetry(error))
        {
          break;
        }
        Thread.Sleep(DefaultSleepTime);
      }
      return (IntPtr)0;
    }

    /// <summary>
    /// Seeks to an absolute position, counted from the start of the file.
    /// </summary>
    internal static long Seek(IntPtr handle, long position, out int error)
    {
      return FileIo.Seek(handle, position, WinApi.MoveMethodes.FILE_BEGIN, out error);
    }

    /// <summary>
    /// SetFilePointer takes the 64-bit distance as a low word argument plus a high word by
    /// reference, and writes the high word of the new position back into that reference. Example:
    /// position 0x100000010 passes low 0x10 and high 1, and a return of 0x10 with high 1 rebuilds
    /// 0x100000010. A negative distance such as -n gives high 0xFFFFFFFF, which moves backwards
    /// with FILE_CURRENT. Returns -1 when retries run out.
    /// </summary>
    internal static long Seek(IntPtr handle, long position, WinApi.MoveMethodes moveMethod, out int error)
    {
      FileIoFailure helper = new FileIoFailure();
      while (true)
      {
        // Recomputed on every attempt, because the previous call overwrote it with the high word
        // of a position.
        uint distToMoveHi = (uint)((position >> 32) & 0xFFFFFFFF);
        uint newPosition;
        using (new PowerOffLock("FileIo.Seek"))
        {
          newPosition = WinApi.SetFilePointer(handle, (uint)(position & 0xFFFFFFFF), ref distToMoveHi, moveMethod);
          error = System.Runtime.InteropServices.Marshal.GetLastWin32Error();
        }
        // A low word of 0xFFFFFFFF is taken as failure and goes to the retry check.
        if (newPosition != 0xFFFFFFFF)
        {
          error = 0;
          return newPosition + ((long)distToMoveHi << 32);
        }
        if (!helper.CanRetry(error))
        {
          break;
        }
        Thread.Sleep(DefaultSleepTime);
      }
      return -1;
    }

    /// <summary>
    /// Builds the 64-bit size from GetFileSize's low return value plus the high word filled in by
    /// reference: low 5 and high 2 give 2 * 2^32 + 5. Returns -1 when retries run out.
    /// </summary>
    internal static long GetLength(IntPtr handle, out int error)
    {
      FileIoFailure helper = new FileIoFailure();
      while (true)
      {
        uint uFileSizeHigh = 0;
        uint uFileSizeLow;
        using (new PowerOffLock("FileIo.GetLength"))
        {
          uFileSizeLow = WinApi.GetFileSize(handle, ref uFileSizeHigh);
          error = System.Runtime.InteropServices.Marshal.GetLastWin32Error();
        }
        if (uFileSizeLow != 0xFFFFFFFF)
        {
         error = 0;
         return uFileSizeLow + ((long)uFileSizeHigh << 32);
        }
        if (!helper.CanRetry(error))
        {
          break;
        }
        Thread.Sleep(DefaultSleepTime);
      }
      return -1;
    }

    /// <summary>
    /// Sets the length by moving the pointer to length from the start and then calling
    /// SetEndOfFile, which ends the file at the current pointer, so the seek must come first. If
    /// the seek fails, its error is reported and SetEndOfFile is never called. After success the
    /// file pointer is left at length.
    /// </summary>
    internal static void SetLength(IntPtr handle, long length, out int error)
    {
      FileIo.Seek(handle, length, out error);
      if (error == 0)
      {
        FileIoFailure helper = new FileIoFailure();
        while (true)
        {
          int result;
          using (new PowerOffLock("FileIo.SetLength"))
          {
            result = WinApi.SetEndOfFile(handle);
            error = System.Runtime.InteropServices.Marshal.GetLastWin32Error();
          }
          if (result != 0)
          {
            error = 0;
            return;
          }
          if (!helper.CanRetry(error))
          {
            break;
          }
          Thread.Sleep(DefaultSleepTime);
        }
      }
    }
    
    /// <summary>
    /// Returns the number of bytes read, 0 at end of file, or -1 on failure. With offset 0 the
    /// array goes straight to the native call; otherwise a pointer to buffer[offset] is passed.
    /// Nothing here checks that offset + count fits inside buffer, so callers must keep it in
    /// range.
    /// </summary>
    internal static int Read(IntPtr handle, byte[] buffer, int offset, int count, out int error)
    {
      FileIoFailure helper = new FileIoFailure();
      while (true)
      {
        int result;
        int n = 0;
        using (new PowerOffLock("FileIo.Read"))
        {
          unsafe
          {
            if (offset == 0)
            {
              result = WinApi.ReadFile(handle, buffer, count, ref n, (IntPtr)0);
              error = System.Runtime.InteropServices.Marshal.GetLastWin32Error();
            }
            else
            {
              // fixed pins the array while the native call writes into it, so the garbage
              // collector cannot move it during the read.
              fixed (byte *bytes = &buffer[offset])
              {
                result = WinApi.ReadFile(handle, bytes, count, ref n, (IntPtr)0);
                error = System.Runtime.InteropServices.Marshal.GetLastWin32Error();
              }
            }
          }
        }
        if (result != 0)
        {
          error = 0;
          return n;
        }
        // move faild part back
        if (n > 0)
        {
          // After a failed read that still consumed n bytes, the pointer is moved back n bytes so
          // a retry reads the same range. If that seek fails, -1 is returned at once and error
          // still holds the read error, not the seek error.
          int moveError;
          FileIo.Seek(handle, -n, WinApi.MoveMethodes.FILE_CURRENT, out moveError);
          if (moveError != 0)
          {
            return -1; // could not move back
          }
        }
        if (!helper.CanRetry(error))
        {
          break;
        }
        Thread.Sleep(DefaultSleepTime);
      }
      return -1;
    }

    /// <summary>
    /// Reports only through error, where 0 means the native call succeeded. Pinning and the rewind
    /// after a partly failed write work as in Read, so a retry writes the same bytes at the same
    /// position.
    /// </summary>
    internal static void Write(IntPtr handle, byte[] buffer, int offset, int count, out int error)
    {
      FileIoFailure helper = new FileIoFailure();
      while (true)
      {
        int result;
        int n = 0;
        using (new PowerOffLock("FileIo.Write"))
        {
          unsafe
          {
            if (offset == 0)
            {
              result = WinApi.WriteFile(handle, buffer, count, ref n, (IntPtr)0);
              error = System.Runtime.InteropServices.Marshal.GetLastWin32Error();
            }
            else
            {
              fixed (byte *bytes = &buffer[offset])
              {
                result = WinApi.WriteFile(handle, bytes, count, ref n, (IntPtr)0);
                error = System.Runtime.InteropServices.Marshal.GetLastWin32Error();
              }
            }
          }
        }
        if (result != 0)
        {
          error = 0;
          return;
        }
        // move faild part back
        if (n > 0)
        {
          // If the rewind fails, the method returns without retrying, and error still holds the
          // write error.
          int moveError;
          FileIo.Seek(handle, -n, WinApi.MoveMethodes.FILE_CURRENT, out moveError);
          if (moveError != 0)
          {
            return; // could not move back
          }
        }
        if (!helper.CanRetry(error))
        {
          break;
        }
        Thread.Sleep(DefaultSleepTime);
      }
    }

    /// <summary>
    /// Pushes buffered data for handle to the device through FlushFileBuffers, retried like the
    /// other calls.
    /// </summary>
    internal static void Flush(IntPtr handle, out int error)
    {
      FileIoFailure helper = new FileIoFailure();
      while (true)
      {
        int result;
        using (new PowerOffLock("FileIo.Flush"))
        {
          result = WinApi.FlushFileBuffers(handle);
          error = System.Runtime.InteropServices.Marshal.GetLastWin32Error();
        }
        if (result != 0)
        {
          error = 0;
          return;
        }
        if (!helper.CanRetry(error))
        {
          break;
        }
        Thread.Sleep(DefaultSleepTime);
      }
    }

    /// <summary>
    /// Once this succeeds, the handle value must not be used again, not even passed back here.
    /// </summary>
    internal static void Close(IntPtr handle, out int error)
    {
      FileIoFailure helper = new FileIoFailure();
      while (true)
      {
        int result;
        using (new PowerOffLock("FileIo.Close"))
        {
          result = WinApi.CloseHandle(handle);
          error = System.Runtime.InteropServices.Marshal.GetLastWin32Error();
        }
        if (result != 0)
        {
          error = 0;
          return;
        }
        if (!helper.CanRetry(error))
        {
          break;
        }
        Thread.Sleep(DefaultSleepTime);
      }
    }
    #endregion

    #region File

    /// <summary>
    /// Deletes one file by path; directories go through RemoveDirectory.
    /// </summary>
    internal static bool DeleteFile(string path, out int error)
    {
      FileIoFailure helper = new FileIoFailure();
      while (true)
      {
        int result;
        using (new PowerOffLock("FileIo.DeleteFile"))
        {
          result = WinApi.DeleteFile(path);
          error = System.Runtime.InteropServices.Marshal.GetLastWin32Error();
        }
        if (result != 0)
        {
          error = 0;
          return true;
        }
        if (!helper.CanRetry(error))
        {
          break;
        }
        Thread.Sleep(DefaultSleepTime);
      }
      return false;
    }

    /// <summary>
    /// Copies source to destination in chunks of bufferSize bytes, using the wrappers in this
    /// class, and then copies the source's attributes. The success flag gates every step, so the
    /// first step that fails decides what is left in error. Both handles are closed on every path,
    /// and on failure a destination that this call created is deleted.
    /// </summary>
    internal static bool CopyFile(string source, string destination, int bufferSize, out int error)
    {
      // Copy File
      bool success = true;
      bool destinationCreated = false;
      IntPtr sourceHandle = (IntPtr)0;
      IntPtr destinationHandle = (IntPtr)0;

      // Attributes are read first, so a missing source fails here, before any destination is
      // created.
      System.IO.FileAttributes attributes = FileIo.GetFileAttributes(source, out error);
      success = (success && (error == 0));
      // The source is opened read-only while letting others read it. The handle is assigned inside
      // the expression, so the close step below still sees it if later steps fail.
      success = (success && IsValidHandle(sourceHandle = FileIo.Open(source, FileMode.Open, FileAccess.Read, FileShare.Read, false, out error)));
      if (success)
      {
        // FileMode.Create replaces any existing destination. destinationCreated records that this
        // call produced it, and only that allows the cleanup delete.
        success = IsValidHandle(destinationHandle = FileIo.Open(destination, FileMode.Create, FileAccess.Write, FileShare.None, false, out error));
        destinationCreated = success;
      }
      if (success)
      {
        byte[] buffer = new byte[bufferSize];
        while (success)
        {
          // A return of 0 with error 0 means end of file and ends the loop; any error sets success
          // to false and ends it.
          int readBytes = FileIo.Read(sourceHandle, buffer, 0, buffer.Length, out error);
          if (error == 0)
          {
            if (readBytes == 0) //eof?
            {
              break;
            }
            FileIo.Write(destinationHandle, buffer, 0, readBytes, out error);
            success = (error == 0);
          }
          else
          {
            success = false;
          }
        }
      }
      // always close
      if (IsValidHandle(sourceHandle))
      {
        int closeError;
        FileIo.Close(sourceHandle, out closeError);
        // The && short-circuits, so a close error only replaces error when every earlier step
        // succeeded; otherwise the first cause stays in error.
        success = success && ((error = closeError) == 0);
      }
      // The destination is closed before SetFileAttributes runs on it, so the copied attributes,
      // including any read-only flag, are applied only after all data is written.
      if (IsValidHandle(destinationHandle))
      {
        int closeError;
        FileIo.Close(destinationHandle, out closeError);
        success = success && ((error = closeError) == 0);
      }
      // copy Attributes
      success = success && SetFileAttributes(destination, attributes, out error);
      // remove faild destination?
      if (!success)
      {
        if (destinationCreated)
        {
          int deleteError;
          // The delete result goes to deleteError so error still reports why the copy failed.
          FileIo.DeleteFile(destination, out deleteError);
        }
      }
      return success;
    }

    /// <summary>
    /// Moves or renames through the native MoveFile, which fails instead of overwriting an existing
    /// destination.
    /// </summary>
    internal static bool MoveFile(string source, string destination, out int error)
    {
      FileIoFailure helper = new FileIoFailure();
      while (true)
      {
        int result;
        using (new PowerOffLock("FileIo.MoveFile"))
        {
          result = WinApi.MoveFile(source, destination);
          error = System.Runtime.InteropServices.Marshal.GetLastWin32Error();
        }
        if (result != 0)
        {
          error = 0;
          return true;
        }
        if (!helper.CanRetry(error))
        {
          break;
        }
        Thread.Sleep(DefaultSleepTime);
      }
      return false;
    }

    /// <summary>
    /// True for an existing file or directory; only error is checked, because GetFileAttributes
    /// also returns 0 on failure.
    /// </summary>
    internal static bool Exists(string path, out int error)
    {
      GetFileAttributes(path, out error);
      return (error == 0);
    }

    /// <summary>
    /// A directory at path gives false with error 0, so callers can tell "is a directory" from
    /// "missing", where error is nonzero.
    /// </summary>
    internal static bool ExistsFile(string path, out int error)
    {
      FileAttributes attributes = GetFileAttributes(path, out error);
      if (error != 0)
      {
        return false;
      }
      if (((attributes & FileAttributes.Directory) != 0))
      {
        return false;
      }
      return true;
    }

    /// <summary>
    /// A plain file at path gives false with error 0. Changing not-found to path-not-found makes
    /// GetException produce DirectoryNotFoundException rather than FileNotFoundException.
    /// </summary>
    internal static bool ExistsDirectory(string path, out int error)
    {
      FileAttributes attributes = GetFileAttributes(path, out error);
      if (error != 0)
      {
        if (error == WinApi.ERROR_FILE_NOT_FOUND)
        {
          error = WinApi.ERROR_PATH_NOT_FOUND; //because we were looking for a Directory
        }
        return false;
      }
      if (((attributes & FileAttributes.Directory) == 0))
      {
        return false;
      }
      return true;
    }
    #endregion

    #region File and Directory

    /// <summary>
    /// The struct is created before the loop, so the out parameter is assigned, though not filled,
    /// when retries run out.
    /// </summary>
    internal static bool GetFileAttributeData(string path, out WinApi.Win32FileAttributeData attributeData, out int error)
    {
      FileIoFailure helper = new FileIoFailure();
      attributeData = new WinApi.Win32FileAttributeData();
      while (true)
      {
        int result;
        using (new PowerOffLock("FileIo.GetFileAttributeData"))
        {
          result = WinApi.GetFileAttributesEx(path, WinApi.GET_FILEEX_INFO_STANDARD, attributeData.FlatStruct);
          error = System.Runtime.InteropServices.Marshal.GetLastWin32Error();
        }
        if (result != 0)
        {
          error = 0;
          return true;
        }
        if (!helper.CanRetry(error))
        {
          break;
        }
        Thread.Sleep(DefaultSleepTime);
      }
      return false;
    }
    
    
    /// <summary>
    /// Returns the attributes as System.IO.FileAttributes, or 0 with the last error when the path
    /// can't be queried; callers must check error, because 0 alone does not mark failure.
    /// </summary>
    internal static FileAttributes GetFileAttributes(string path, out int error)
    {
      FileIoFailure helper = new FileIoFailure();
      while (true)
      {
        uint attributes;
        using (new PowerOffLock("FileIo.GetFileAttributes"))
        {
          attributes = WinApi.GetFileAttributes(path);
          error = System.Runtime.InteropServices.Marshal.GetLastWin32Error();
        }
        if (attributes != WinApi.INVALID_FILE_ATTRIBUTES)
        {
          error = 0;
         return WinApi.ToFileAttributes((WinApi.FileAttributes)attributes);
        }
        if (!helper.CanRetry(error))
        {
          break;
        }
        Thread.Sleep(DefaultSleepTime);
      }
      return 0;
    }

    internal static bool SetFileAttributes(string path, FileAttributes attributes, out int error)
    {
      FileIoFailure helper = new FileIoFailure();
      // Converted once, outside the loop, because the value is the same for every attempt.
      uint setAttributes = (uint)WinApi.FromFileAttributes(attributes);
      while (true)
      {
        int result;
        using (new PowerOffLock("FileIo.SetFileAttributes"))
        {
          result = WinApi.SetFileAttributes(path, setAttributes);
          error = System.Runtime.InteropServices.Marshal.GetLastWin32Error();
        }
        if (result != 0)
        {
          error = 0;
          return true;
        }
        if (!helper.CanRetry(error))
        {
          break;
        }
        Thread.Sleep(DefaultSleepTime);
      }
      return false;
    }


    /// <summary>
    /// Any time passed as DateTime.MinValue is sent as null, which the native SetFileTime leaves
    /// unchanged, so each Set*Time helper below changes a single timestamp. The conversion to
    /// FILETIME bytes runs once, before the loop.
    /// </summary>
    internal static bool SetFileTime(IntPtr handle, DateTime creationTime, DateTime lastAccessTime, DateTime lastWriteTime, out int error)
    {
      FileIoFailure helper = new FileIoFailure();
      byte[] setCreationTime = ((creationTime != DateTime.MinValue) ? WinApi.ToFileTime(creationTime) : null);
      byte[] setLastAccessTime =((lastAccessTime != DateTime.MinValue) ? WinApi.ToFileTime(lastAccessTime) : null);
      byte[] setLastWriteTime = ((lastWriteTime != DateTime.MinValue) ? WinApi.ToFileTime(lastWriteTime) : null);
      while (true)
      {
        int result = WinApi.SetFileTime(handle, setCreationTime, setLastAccessTime, setLastWriteTime);
        error = System.Runtime.InteropServices.Marshal.GetLastWin32Error();
        if (result != 0)
        {
          error = 0;
          return true;
        }
        if (!helper.CanRetry(error))
        {
          break;
        }
        Thread.Sleep(DefaultSleepTime);
      }
      return false;
    }

    /// <summary>
    /// On failure this returns DateTime.FromFileTime(0), the file-time epoch in local time, with
    /// error set; callers should check error rather than compare the date.
    /// </summary>
    internal static DateTime GetCreationTime(string path, out int error)
    {
      WinApi.Win32FileAttributeData attributeData;
      if (!FileIo.GetFileAttributeData(path, out attributeData, out error))
      {
        return DateTime.FromFileTime(0);
      }
      return attributeData.CreationTime;
    }

    /// <summary>
    /// Failure gives the same epoch value as GetCreationTime, with error set.
    /// </summary>
    internal static DateTime GetLastAccessTime(string path, out int error)
    {
      WinApi.Win32FileAttributeData attributeData;
      if (!FileIo.GetFileAttributeData(path, out attributeData, out error))
      {
        return DateTime.FromFileTime(0);
      }
      return attributeData.LastAccessTime;
    }

    /// <summary>
    /// Failure gives the same epoch value as GetCreationTime, with error set.
    /// </summary>
    internal static DateTime GetLastWriteTime(string path, out int error)
    {
      WinApi.Win32FileAttributeData attributeData;
      if (!FileIo.GetFileAttributeData(path, out attributeData, out error))
      {
        return DateTime.FromFileTime(0);
      }
      return attributeData.LastWriteTime;
    }
    
    /// <summary>
    /// Opens the file for writing, sets only the creation time and closes the handle on every path.
    /// The handle is assigned inside the first expression, so the close also runs when SetFileTime
    /// fails.
    /// </summary>
    internal static bool SetCreationTime(string path, DateTime creationTime, out int error)
    {
      IntPtr handle;
      bool success = IsValidHandle(handle = FileIo.Open(path, FileMode.Open, FileAccess.Write, FileShare.Write, false, out error));
      success = success && FileIo.SetFileTime(handle, creationTime, DateTime.MinValue, DateTime.MinValue, out error);
      if (IsValidHandle(handle))
      {
        int closeError;
        // The close result goes to closeError so error still reports why setting the time failed.
        FileIo.Close(handle, out closeError);
      }
      return success;
    }

    /// <summary>
    /// Same steps as SetCreationTime, for the last access time; the close error is dropped, so
    /// error keeps the result of opening or setting.
    /// </summary>
    internal static bool SetLastAccessTime(string path, DateTime lastAccessTime, out int error)
    {
      IntPtr handle;
      bool success = IsValidHandle(handle = FileIo.Open(path, FileMode.Open, FileAccess.Write, FileShare.Write, false, out error));
      success = success && FileIo.SetFileTime(handle, DateTime.MinValue, lastAccessTime, DateTime.MinValue, out error);
      if (IsValidHandle(handle))
      {
        int closeError;
        FileIo.Close(handle, out closeError);
      }
      return success;
    }

    /// <summary>
    /// Same steps as SetCreationTime, for the last write time; the close error is dropped, so error
    /// keeps the result of opening or setting.
    /// </summary>
    internal static bool SetLastWriteTime(string path, DateTime lastWriteTime, out int error)
    {
      IntPtr handle;
      bool success = IsValidHandle(handle = FileIo.Open(path, FileMode.Open, FileAccess.Write, FileShare.Write, false, out error));
      success = success && FileIo.SetFileTime(handle, DateTime.MinValue, DateTime.MinValue, lastWriteTime, out error);
      if (IsValidHandle(handle))
      {
        int closeError;
        FileIo.Close(handle, out closeError);
      }
      return success;
    }

    /// <summary>
    /// Returns only true or false: the last error is used for the retry decision and then
    /// discarded. When it returns false, the out values hold whatever the last native attempt wrote
    /// and should not be relied on.
    /// </summary>
    internal static bool GetFreeDiskSpaceEx(string path, out ulong freeBytesAvailableToCaller,
                                          out ulong totalNumberOfBytes,    out ulong totalNumberOfFreeBytes)
    {
      FileIoFailure helper = new FileIoFailure();
      while (true)
      {
        bool success;
        int error;
        using (new PowerOffLock("FileIo.GetFreeDiskSpaceEx"))
        {
          success = WinApi.GetDiskFreeSpaceEx(path, out freeBytesAvailableToCaller,
                                                     out totalNumberOfBytes,
                                                     out totalNumberOfFreeBytes);
          error = System.Runtime.InteropServices.Marshal.GetLastWin32Error();
        }
        if (success)
        {
          return true;
        }
        if (!helper.CanRetry(error))
        {
          break;
        }
        Thread.Sleep(DefaultSleepTime);
      }
      return false;
    }
    #endregion
  }
}
