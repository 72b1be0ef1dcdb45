using System;
using System.IO;
using Ralranor.Native;

namespace Ralranor.Io
{
	/// <summary>
	/// Datei-Stream über die Win32-Dateifunktionen (FileIo) mit den Konstruktoren von FileStream.
	/// Jeder Read und Write geht direkt an FileIo; gepuffert wird vom Aufrufer (StreamReader,
	/// StreamWriter, die Blöcke von FileHelper). Fehler werden zu den Ausnahmen von
	/// FileIo.GetException.
	/// </summary>
	public class FileStreamEx : Stream
	{
		#region Fields

		private IntPtr m_Handle;
		private string m_Name;
		private bool m_CanRead;
		private bool m_CanWrite;

		#endregion Fields

		#region Constructors

		/// <summary>
		/// Öffnet <b>path</b>; Append schreibt nur, sonst Lesen und Schreiben, FileShare.Read.
		/// </summary>
		public FileStreamEx(string path, FileMode mode)
			: this(path, mode, (mode == FileMode.Append) ? FileAccess.Write : FileAccess.ReadWrite)
		{
		}

		/// <summary>
		/// Öffnet <b>path</b> mit FileShare.Read.
		/// </summary>
		public FileStreamEx(string path, FileMode mode, FileAccess access)
			: this(path, mode, access, FileShare.Read)
		{
		}

		/// <summary>
		/// Öffnet <b>path</b>.
		/// </summary>
		public FileStreamEx(string path, FileMode mode, FileAccess access, FileShare share)
			: this(path, mode, access, share, FileIo.DefaultBufferSize)
		{
		}

		/// <summary>
		/// Öffnet <b>path</b>. <b>bufferSize</b> steht für die Signatur von FileStream; dieser
		/// Stream puffert nicht selbst.
		/// </summary>
		public FileStreamEx(string path, FileMode mode, FileAccess access, FileShare share, int bufferSize)
		{
			if (path == null)
			{
				throw new ArgumentNullException("path", "Ungültiger Dateiname");
			}
			if (path.Length == 0)
			{
				throw new ArgumentException("Ungültiger Dateiname", "path");
			}
			int error;
			m_Handle = FileIo.Open(path, mode, access, share, false, out error);
			if (!FileIo.IsValidHandle(m_Handle))
			{
				throw FileIo.GetException(path, error, "FileStreamEx");
			}
			m_Name = path;
			m_CanRead = (access & FileAccess.Read) != 0;
			m_CanWrite = (access & FileAccess.Write) != 0;
			// FileIo opens Append as OPEN_ALWAYS: writing starts at the end.
			if (mode == FileMode.Append)
			{
				Seek(0, SeekOrigin.End);
			}
		}

		#endregion Constructors

		#region Stream

		public override bool CanRead
		{
			get { return m_CanRead && FileIo.IsValidHandle(m_Handle); }
		}

		public override bool CanSeek
		{
			get { return FileIo.IsValidHandle(m_Handle); }
		}

		public override bool CanWrite
		{
			get { return m_CanWrite && FileIo.IsValidHandle(m_Handle); }
		}

		public override long Length
		{
			get
			{
				int error;
				long length = FileIo.GetLength(m_Handle, out error);
				CheckError(error, "FileStreamEx.Length");
				return length;
			}
		}

		public override long Position
		{
			get { return Seek(0, SeekOrigin.Current); }
			set { Seek(value, SeekOrigin.Begin); }
		}

		public override int Read(byte[] buffer, int offset, int count)
		{
			// FileIo pins buffer[offset], which does not exist for an empty request at the end.
			if (count == 0)
			{
				return 0;
			}
			int error;
			int read = FileIo.Read(m_Handle, buffer, offset, count, out error);
			CheckError(error, "FileStreamEx.Read");
			return read;
		}

		public override void Write(byte[] buffer, int offset, int count)
		{
			if (count == 0)
			{
				return;
			}
			int error;
			FileIo.Write(m_Handle, buffer, offset, count, out error);
			CheckError(error, "FileStreamEx.Write");
		}

		public override long Seek(long offset, SeekOrigin origin)
		{
			int error;
			long position;
			switch (origin)
			{
				case SeekOrigin.Current:
					position = FileIo.Seek(m_Handle, offset, WinApi.MoveMethodes.FILE_CURRENT, out error);
					break;
				case SeekOrigin.End:
					position = FileIo.Seek(m_Handle, Length + offset, out error);
					break;
				default:
					position = FileIo.Seek(m_Handle, offset, out error);
					break;
			}
			CheckError(error, "FileStreamEx.Seek");
			return position;
		}

		/// <summary>
		/// Kürzt oder verlängert die Datei; die Position bleibt, höchstens am neuen Ende.
		/// </summary>
		public override void SetLength(long value)
		{
			long position = Position;
			int error;
			FileIo.SetLength(m_Handle, value, out error);
			CheckError(error, "FileStreamEx.SetLength");
			Position = Math.Min(position, value);
		}

		public override void Flush()
		{
			// Nothing is buffered here; a writable handle is committed by the OS.
			if (CanWrite)
			{
				int error;
				FileIo.Flush(m_Handle, out error);
				CheckError(error, "FileStreamEx.Flush");
			}
		}

		protected override void Dispose(bool disposing)
		{
			try
			{
				if (FileIo.IsValidHandle(m_Handle))
				{
					int error;
					FileIo.Close(m_Handle, out error);
					m_Handle = IntPtr.Zero;
					CheckError(error, "FileStreamEx.Close");
				}
			}
			finally
			{
				base.Dispose(disposing);
			}
		}

		#endregion Stream

		#region Helper

		private void CheckError(int error, string callingFunction)
		{
			if (error != 0)
			{
				throw FileIo.GetException(m_Name, error, callingFunction);
			}
		}

		#endregion Helper
	}
}
