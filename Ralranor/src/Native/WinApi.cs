/*
 * Declares the P/Invoke entry points into coredll.dll for events, waits, devices, windows and
 * files, plus helpers that turn .NET values into the Win32 numbers these calls take. Thin wrappers
 * fix arguments that callers here do not vary: CreateEvent runs without security attributes,
 * SetEvent and ResetEvent become EventModify codes, and WaitForMultipleObjects takes its count
 * from the array. The native structures are plain byte buffers. The native call fills them, and
 * the properties of Win32FindData and Win32FileAttributeData then read fields at fixed offsets.
 * The attribute tables convert flags in both directions by position.
 */
using System;
using System.IO;
using System.Runtime.InteropServices;
using System.Text;

namespace Ralranor.Native
{
    /// <summary>
    /// Aufrufe der Windows-CE-API (coredll.dll) mit den dazu gehörenden Konstanten, Enums und
    /// Strukturen.
    /// </summary>
    /// <remarks>
    /// CE ist Unicode: alle Zeichenketten gehen als UTF-16 (CharSet.Unicode). Die Strukturen liegen
    /// als Byte-Array (FlatStruct) vor, das der Aufruf füllt.
    /// </remarks>
    public sealed class WinApi
    {
        /// <summary>
        /// Every DllImport in the class names this library, because on Windows CE the kernel and
        /// window functions are exported from coredll.dll.
        /// </summary>
        private const string CoreDll = "coredll.dll";

        /// <summary>
        /// The class holds only constants, nested types and static members, so the private
        /// constructor keeps it from being created.
        /// </summary>
        private WinApi()
        { }

        #region Konstanten

        /// <summary>
        /// Win32 last-error codes. Each import sets SetLastError = true, so after a failed call
        /// Marshal.GetLastWin32Error yields a value that can be compared with these.
        /// </summary>
        public const int ERROR_FILE_NOT_FOUND = 2;
        public const int ERROR_PATH_NOT_FOUND = 3;
        public const int ERROR_ACCESS_DENIED = 5;
        public const int ERROR_FILE_EXISTS = 80;
        public const int ERROR_INVALID_PARAMETER = 87;
        public const int ERROR_FILENAME_EXCED_RANGE = 206;

        /// <summary>
        /// GetFileAttributes returns this value on failure. It has all bits set, so it must be
        /// checked before the bits are read, or every flag, DIRECTORY included, would seem set.
        /// </summary>
        public const uint INVALID_FILE_ATTRIBUTES = 0xFFFFFFFF;

        /// <summary>
        /// GET_FILEEX_INFO_LEVELS.GetFileExInfoStandard: Abfrage von WIN32_FILE_ATTRIBUTE_DATA.
        /// </summary>
        public const int GET_FILEEX_INFO_STANDARD = 0;

        /// <summary>EventModify: Event setzen.</summary>
        private const int EVENT_SET = 3;
        /// <summary>EventModify: Event zurücksetzen.</summary>
        private const int EVENT_RESET = 2;

        #endregion

        #region Enums

        /// <summary>
        /// Bezugspunkt von SetFilePointer.
        /// </summary>
        public enum MoveMethodes : uint
        {
            FILE_BEGIN = 0,
            /// <summary>
            /// FileStreamEx passes FILE_CURRENT for SeekOrigin.Current. For Begin and End it calls
            /// the absolute FileIo.Seek overload, and computes End as Length + offset, so no
            /// end-relative method is needed here.
            /// </summary>
            FILE_CURRENT = 1
        }

        public enum FileInfoLevel
        {
            FindExInfoStandard = 0
        }

        public enum FileSearchOps
        {
            FindExSearchNameMatch = 0
        }

        /// <summary>
        /// Dateiattribute von Win32.
        /// </summary>
        [Flags]
        public enum FileAttributes : uint
        {
            READONLY = 0x00000001,
            HIDDEN = 0x00000002,
            SYSTEM = 0x00000004,
            DIRECTORY = 0x00000010,
            ARCHIVE = 0x00000020,
            NORMAL = 0x00000080,
            TEMPORARY = 0x00000100,
            COMPRESSED = 0x00000800
        }

        /// <summary>
        /// Rückgabewert und Timeout der Wait-Funktionen.
        /// </summary>
        public enum WAIT_CONSTS : int
        {
            WAIT_OBJECT_0 = 0,
            /// <summary>
            /// As an int, -1 is the INFINITE timeout of the wait functions, meaning wait with no
            /// time limit.
            /// </summary>
            WAIT_INFINITE = -1
        }

        public enum EventAccessRights : int
        {
            EVENT_ALL_ACCESS = 0x001F0003
        }

        /// <summary>
        /// The enum is uint because GENERIC_READ is the top bit. FromFileAccess ORs the two flags
        /// together.
        /// </summary>
        [Flags]
        public enum DesiredAccess : uint
        {
            NONE = 0,
            GENERIC_WRITE = 0x40000000,
            GENERIC_READ = 0x80000000
        }

        [Flags]
        public enum ShareModes : uint
        {
            NONE = 0,
            FILE_SHARE_READ = 0x00000001,
            FILE_SHARE_WRITE = 0x00000002
        }

        /// <summary>
        /// These values are passed straight to CreateFile as the creation disposition. FromFileMode
        /// is what produces them from a FileMode.
        /// </summary>
        public enum CreationDisposition : uint
        {
            CREATE_NEW = 1,
            CREATE_ALWAYS = 2,
            OPEN_EXISTING = 3,
            OPEN_ALWAYS = 4,
            TRUNCATE_EXISTING = 5
        }

        #endregion

        #region Strukturen

        /// <summary>
        /// WIN32_FIND_DATA von CE (560 Bytes): 0 Attribute, 4/12/20 Zeiten (FILETIME), 28/32 Größe
        /// (high/low), 36 Objekt-Id, 40 Dateiname (MAX_PATH Unicode-Zeichen).
        /// </summary>
        public class Win32FindData
        {
            /// <summary>
            /// The file name starts at byte 40 and holds up to 260 UTF-16 characters of 2 bytes
            /// each.
            /// </summary>
            private const int NameOffset = 40;
            private const int MaxPath = 260;

            /// <summary>
            /// 40 + 2 * 260 = 560 bytes. The whole array goes to FindFirstFileEx and FindNextFile
            /// as findFileData, and each call overwrites it with the next entry, so read Name and
            /// Attributes before the next call.
            /// </summary>
            public readonly byte[] FlatStruct = new byte[NameOffset + 2 * MaxPath];

            public System.IO.FileAttributes Attributes
            {
                // BitConverter reads in machine byte order, the same order in which the native
                // call wrote the field.
                get { return ToFileAttributes((FileAttributes)BitConverter.ToUInt32(FlatStruct, 0)); }
            }

            public string Name
            {
                get
                {
                    // All 520 bytes are decoded and the text is then cut at the first NUL. For
                    // example, "a.txt" followed by zeros gives "a.txt". If no NUL is found, all
                    // 260 characters are returned.
                    string name = Encoding.Unicode.GetString(FlatStruct, NameOffset, 2 * MaxPath);
                    int end = name.IndexOf('\0');
                    return (end >= 0) ? name.Substring(0, end) : name;
                }
            }
        }

        /// <summary>
        /// WIN32_FILE_ATTRIBUTE_DATA (36 Bytes): 0 Attribute, 4/12/20 Zeiten (FILETIME),
        /// 28/32 Größe (high/low). Die Zeiten werden als lokale Zeit geliefert.
        /// </summary>
        public class Win32FileAttributeData
        {
            /// <summary>
            /// 36 bytes: 4 for the attributes, three 8-byte FILETIMEs and two 4-byte halves of the
            /// size. GetFileAttributesEx with GET_FILEEX_INFO_STANDARD fills it.
            /// </summary>
            public readonly byte[] FlatStruct = new byte[36];

            public System.IO.FileAttributes Attributes
            {
                get { return ToFileAttributes((FileAttributes)BitConverter.ToUInt32(FlatStruct, 0)); }
            }

            public DateTime CreationTime
            {
                // DateTime.FromFileTime takes the UTC FILETIME and returns local time. The two
                // properties below do the same with the fields at offsets 12 and 20.
                get { return DateTime.FromFileTime(BitConverter.ToInt64(FlatStruct, 4)); }
            }

            public DateTime LastAccessTime
            {
                get { return DateTime.FromFileTime(BitConverter.ToInt64(FlatStruct, 12)); }
            }

            public DateTime LastWriteTime
            {
                get { return DateTime.FromFileTime(BitConverter.ToInt64(FlatStruct, 20)); }
            }

            public long Size
            {
                // The high half at 28 is shifted up by 32 and ORed with the low half at 32. The
                // low half is read as uint, so it is not sign-extended. Example: high 1 and low 16
                // give 4294967312.
                get { return ((long)BitConverter.ToUInt32(FlatStruct, 28) << 32) | BitConverter.ToUInt32(FlatStruct, 32); }
            }
        }

        #endregion

        #region Hilfsfunktionen

        /// <summary>
        /// Berechnet einen IO-Control-Code: (deviceType &lt;&lt; 16) | (access &lt;&lt; 14) |
        /// (function &lt;&lt; 2) | method.
        /// </summary>
        public static int CTL_CODE(int deviceType, int function, int method, int access)
        {
            // Example: deviceType 0x22, function 1, method 0 and access 0 give 0x220000 | 0x4 =
            // 0x220004. No field is masked, so values too wide for their field spill into the
            // neighbouring bits.
            return (deviceType << 16) | (access << 14) | (function << 2) | method;
        }

        /// <summary>
        /// Wandelt eine (lokale) Zeit in ein FILETIME (8 Bytes, UTC).
        /// </summary>
        public static byte[] ToFileTime(DateTime dateTime)
        {
            // DateTime.ToFileTime treats the value as local time and converts it to a UTC
            // FILETIME. The 8 bytes in machine order fit the byte[] parameters of SetFileTime.
            return BitConverter.GetBytes(dateTime.ToFileTime());
        }

        /// <summary>
        /// This table and s_IoAttributes are parallel: index i of one stands for index i of the
        /// other. Both conversions below depend on the two having the same length and order.
        /// </summary>
        private static readonly FileAttributes[] s_Win32Attributes = new FileAttributes[] {
            FileAttributes.READONLY, FileAttributes.HIDDEN, FileAttributes.SYSTEM, FileAttributes.DIRECTORY,
            FileAttributes.ARCHIVE, FileAttributes.NORMAL, FileAttributes.TEMPORARY, FileAttributes.COMPRESSED };

        private static readonly System.IO.FileAttributes[] s_IoAttributes = new System.IO.FileAttributes[] {
            System.IO.FileAttributes.ReadOnly, System.IO.FileAttributes.Hidden, System.IO.FileAttributes.System,
            System.IO.FileAttributes.Directory, System.IO.FileAttributes.Archive, System.IO.FileAttributes.Normal,
            System.IO.FileAttributes.Temporary, System.IO.FileAttributes.Compressed };

        public static System.IO.FileAttributes ToFileAttributes(FileAttributes attributes)
        {
            System.IO.FileAttributes result = 0;
            // Each listed Win32 bit that is set adds the .NET flag at the same index. Example:
            // 0x11 (READONLY | DIRECTORY) gives ReadOnly | Directory. Bits that are not in the
            // table are dropped, and 0 gives 0.
            for (int i = 0; i < s_Win32Attributes.Length; ++i)
            {
                if ((attributes & s_Win32Attributes[i]) != 0)
                    result |= s_IoAttributes[i];
            }
            return result;
        }

        public static FileAttributes FromFileAttributes(System.IO.FileAttributes attributes)
        {
            FileAttributes result = 0;
            // This is the reverse mapping. .NET flags outside the table are dropped, so a round
            // trip keeps only the eight listed attributes.
            for (int i = 0; i < s_IoAttributes.Length; ++i)
            {
                if ((attributes & s_IoAttributes[i]) != 0)
                    result |= s_Win32Attributes[i];
            }
            return result;
        }

        public static DesiredAccess FromFileAccess(FileAccess access)
        {
            DesiredAccess result = DesiredAccess.NONE;
            // Example: FileAccess.ReadWrite sets both bits and gives GENERIC_READ | GENERIC_WRITE
            // = 0xC0000000.
            if ((access & FileAccess.Read) != 0)
                result |= DesiredAccess.GENERIC_READ;
            if ((access & FileAccess.Write) != 0)
                result |= DesiredAccess.GENERIC_WRITE;
            return result;
        }

        public static ShareModes FromFileShare(FileShare share)
        {
            ShareModes result = ShareModes.NONE;
            // Only the Read and Write bits of FileShare are mapped, and any other bit is ignored.
            // FileShare.None gives NONE, so the handle is opened without sharing.
            if ((share & FileShare.Read) != 0)
                result |= ShareModes.FILE_SHARE_READ;
            if ((share & FileShare.Write) != 0)
                result |= ShareModes.FILE_SHARE_WRITE;
            return result;
        }

        /// <summary>
        /// FileMode.Append wird zu OPEN_ALWAYS; ans Ende positioniert der Aufrufer.
        /// </summary>
        public static CreationDisposition FromFileMode(FileMode mode)
        {
            switch (mode)
            {
                case FileMode.CreateNew:
                    return CreationDisposition.CREATE_NEW;
                case FileMode.Create:
                    return CreationDisposition.CREATE_ALWAYS;
                case FileMode.Open:
                    return CreationDisposition.OPEN_EXISTING;
                case FileMode.Truncate:
                    return CreationDisposition.TRUNCATE_EXISTING;
                // Append has no Win32 disposition of its own. It opens or creates like
                // OpenOrCreate, and FileStreamEx then seeks to the end itself.
                default: // OpenOrCreate, Append
                    return CreationDisposition.OPEN_ALWAYS;
            }
        }

        #endregion

        #region Events, Semaphoren, Warten

        [DllImport(CoreDll, EntryPoint = "CreateEvent", CharSet = CharSet.Unicode, SetLastError = true)]
        private static extern IntPtr CreateEvent(IntPtr eventAttributes, bool manualReset, bool initialState, string name);

        public static IntPtr CreateEvent(bool manualReset, bool initialState, string name)
        {
            // Passes IntPtr.Zero for the security attributes, the only part of the native
            // signature that callers cannot set.
            return CreateEvent(IntPtr.Zero, manualReset, initialState, name);
        }

        [DllImport(CoreDll, CharSet = CharSet.Unicode, SetLastError = true)]
        public static extern IntPtr OpenEvent(uint desiredAccess, bool inheritHandle, string name);

        /// <summary>
        /// SetEvent und ResetEvent sind unter CE Makros auf EventModify.
        /// </summary>
        [DllImport(CoreDll, SetLastError = true)]
        private static extern bool EventModify(IntPtr hEvent, int func);

        public static bool SetEvent(IntPtr hEvent)
        {
            // Passes EVENT_SET (3). ResetEvent below passes EVENT_RESET (2) to the same entry
            // point.
            return EventModify(hEvent, EVENT_SET);
        }

        public static bool ResetEvent(IntPtr hEvent)
        {
            return EventModify(hEvent, EVENT_RESET);
        }

        [DllImport(CoreDll, CharSet = CharSet.Unicode, SetLastError = true)]
        public static extern IntPtr CreateSemaphore(IntPtr semaphoreAttributes, int initialCount, int maximumCount, string name);

        [DllImport(CoreDll, SetLastError = true)]
        public static extern bool ReleaseSemaphore(IntPtr hSemaphore, int releaseCount, ref int previousCount);

        [DllImport(CoreDll, SetLastError = true)]
        public static extern int WaitForSingleObject(IntPtr handle, int milliseconds);

        [DllImport(CoreDll, EntryPoint = "WaitForMultipleObjects", SetLastError = true)]
        private static extern int WaitForMultipleObjects(int count, IntPtr[] handles, bool waitAll, int milliseconds);

        /// <summary>
        /// Liefert WAIT_OBJECT_0 + Index des signalisierten Handles, 258 (WAIT_TIMEOUT) oder
        /// -1 (WAIT_FAILED).
        /// </summary>
        public static int WaitForMultipleObjects(IntPtr[] handles, bool waitAll, int milliseconds)
        {
            // The array length is passed as the count, so the two cannot disagree. Example: with
            // three handles, waitAll false and the second one signalled, the result is 1.
            return WaitForMultipleObjects(handles.Length, handles, waitAll, milliseconds);
        }

        /// <summary>
        /// This import returns int, not bool: nonzero means the handle was closed.
        /// </summary>
        [DllImport(CoreDll, SetLastError = true)]
        public static extern int CloseHandle(IntPtr handle);

        #endregion

        #region Geräte, Fenster

        /// <summary>
        /// ioControlCode is usually built with CTL_CODE. bytesReturned is passed by ref and holds
        /// the number of bytes written to outBuffer.
        /// </summary>
        [DllImport(CoreDll, SetLastError = true)]
        public static extern int DeviceIoControl(IntPtr hDevice, int ioControlCode, byte[] inBuffer, int inBufferSize,
            byte[] outBuffer, int outBufferSize, ref int bytesReturned, IntPtr overlapped);

        [DllImport(CoreDll, CharSet = CharSet.Unicode, SetLastError = true)]
        public static extern IntPtr FindWindow(string className, string windowName);

        [DllImport(CoreDll, SetLastError = true)]
        public static extern int SetWindowPos(IntPtr hWnd, IntPtr hWndInsertAfter, int x, int y, int cx, int cy, int flags);

        [DllImport(CoreDll, CharSet = CharSet.Unicode, SetLastError = true)]
        public static extern int SystemParametersInfo(int action, int param, byte[] data, int winIni);

        #endregion

        #region Dateien, Verzeichnisse

        /// <summary>
        /// Liefert das Handle als int, -1 (INVALID_HANDLE_VALUE) im Fehlerfall.
        /// </summary>
        [DllImport(CoreDll, CharSet = CharSet.Unicode, SetLastError = true)]
        public static extern int CreateFile(string fileName, DesiredAccess desiredAccess, ShareModes shareMode,
            IntPtr securityAttributes, CreationDisposition creationDisposition, uint flagsAndAttributes, int templateFile);

        /// <summary>
        /// findFileData takes Win32FindData.FlatStruct. The returned search handle is used with
        /// FindNextFile and must be released with FindClose.
        /// </summary>
        [DllImport(CoreDll, CharSet = CharSet.Unicode, SetLastError = true)]
        public static extern IntPtr FindFirstFileEx(string fileName, FileInfoLevel infoLevel, byte[] findFileData,
            FileSearchOps searchOp, byte[] searchFilter, int additionalFlags);

        [DllImport(CoreDll, CharSet = CharSet.Unicode, SetLastError = true)]
        public static extern int FindNextFile(IntPtr findFile, byte[] findFileData);

        [DllImport(CoreDll, SetLastError = true)]
        public static extern int FindClose(IntPtr findFile);

        [DllImport(CoreDll, CharSet = CharSet.Unicode, SetLastError = true)]
        public static extern int CreateDirectory(string pathName, IntPtr securityAttributes);

        [DllImport(CoreDll, CharSet = CharSet.Unicode, SetLastError = true)]
        public static extern int RemoveDirectory(string pathName);

        /// <summary>
        /// A 64-bit distance is split into the low 32 bits, passed as distanceToMove, and the high
        /// 32 bits, passed by ref. The new position comes back as the low return value plus the
        /// updated high part.
        /// </summary>
        [DllImport(CoreDll, SetLastError = true)]
        public static extern uint SetFilePointer(IntPtr hFile, uint distanceToMove, ref uint distanceToMoveHigh, MoveMethodes moveMethod);

        /// <summary>
        /// The file size is (fileSizeHigh &lt;&lt; 32) | return value, built the same way as
        /// Win32FileAttributeData.Size.
        /// </summary>
        [DllImport(CoreDll, SetLastError = true)]
        public static extern uint GetFileSize(IntPtr hFile, ref uint fileSizeHigh);

        [DllImport(CoreDll, SetLastError = true)]
        public static extern int SetEndOfFile(IntPtr hFile);

        [DllImport(CoreDll, SetLastError = true)]
        public static extern int ReadFile(IntPtr hFile, byte[] buffer, int numberOfBytesToRead, ref int numberOfBytesRead, IntPtr overlapped);

        /// <summary>
        /// The pointer overloads take an address inside a pinned array, so reading or writing can
        /// start at an offset. The byte[] overloads always start at index 0.
        /// </summary>
        [DllImport(CoreDll, SetLastError = true)]
        public static extern unsafe int ReadFile(IntPtr hFile, byte* buffer, int numberOfBytesToRead, ref int numberOfBytesRead, IntPtr overlapped);

        [DllImport(CoreDll, SetLastError = true)]
        public static extern int WriteFile(IntPtr hFile, byte[] buffer, int numberOfBytesToWrite, ref int numberOfBytesWritten, IntPtr overlapped);

        [DllImport(CoreDll, SetLastError = true)]
        public static extern unsafe int WriteFile(IntPtr hFile, byte* buffer, int numberOfBytesToWrite, ref int numberOfBytesWritten, IntPtr overlapped);

        [DllImport(CoreDll, SetLastError = true)]
        public static extern int FlushFileBuffers(IntPtr hFile);

        [DllImport(CoreDll, CharSet = CharSet.Unicode, SetLastError = true)]
        public static extern int DeleteFile(string fileName);

        [DllImport(CoreDll, CharSet = CharSet.Unicode, SetLastError = true)]
        public static extern int MoveFile(string existingFileName, string newFileName);

        /// <summary>
        /// Used with GET_FILEEX_INFO_STANDARD and Win32FileAttributeData.FlatStruct as
        /// fileInformation. Nonzero means the buffer was filled.
        /// </summary>
        [DllImport(CoreDll, CharSet = CharSet.Unicode, SetLastError = true)]
        public static extern int GetFileAttributesEx(string fileName, int infoLevelId, byte[] fileInformation);

        /// <summary>
        /// Compare the result with INVALID_FILE_ATTRIBUTES before casting it to FileAttributes and
        /// converting it with ToFileAttributes.
        /// </summary>
        [DllImport(CoreDll, CharSet = CharSet.Unicode, SetLastError = true)]
        public static extern uint GetFileAttributes(string fileName);

        [DllImport(CoreDll, CharSet = CharSet.Unicode, SetLastError = true)]
        public static extern int SetFileAttributes(string fileName, uint fileAttributes);

        /// <summary>
        /// Die Zeiten sind FILETIMEs (8 Bytes); null lässt die Zeit unverändert.
        /// </summary>
        [DllImport(CoreDll, SetLastError = true)]
        public static extern int SetFileTime(IntPtr hFile, byte[] creationTime, byte[] lastAccessTime, byte[] lastWriteTime);

        /// <summary>
        /// All three byte counts are out parameters and are valid only when the call returns true.
        /// </summary>
        [DllImport(CoreDll, CharSet = CharSet.Unicode, SetLastError = true)]
        public static extern bool GetDiskFreeSpaceEx(string directoryName, out ulong freeBytesAvailableToCaller,
            out ulong totalNumberOfBytes, out ulong totalNumberOfFreeBytes);

        #endregion
    }
}
