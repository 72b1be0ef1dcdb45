/*
 * Runs the file and directory wrappers against real paths in a temporary folder and checks what
 * they do. The indexer of that folder gives a path for a bare name, and the class disposes the
 * folder after each test. The tests cover round trips of text, size, attributes and times, and
 * which platform errors come back as which .NET exceptions. They also cover recursive folder
 * removal, lookup by mask, and FileMask's wildcard rules for names with and without folder parts.
 */
using System;
using System.IO;
using System.Linq;
using Ralranor.Io;
using Xunit;

namespace TorraLor.Tests.Ralranor
{
	/// <summary>
	/// FileEx, FileInfoEx, DirectoryEx, DirectoryInfoEx and FileMask on the coredll stand-in.
	/// </summary>
	public class FileTests : IDisposable
	{
		/// <summary>
		/// xUnit builds a new instance of the class for every test, so each test gets a folder of
		/// its own.
		/// </summary>
		private readonly TempFolder m_Temp = new TempFolder();

		public void Dispose()
		{
			m_Temp.Dispose();
		}

		/// <summary>
		/// Reduces full paths to file names and sorts them, so the assertions depend neither on
		/// enumeration order nor on where the folder lies.
		/// </summary>
		private static string[] Names(string[] paths)
		{
			return paths.Select(Path.GetFileName).OrderBy(n => n).ToArray();
		}

		[Fact]
		public void FileWritesReadsSizesAttributesTimesMovesAndDeletes()
		{
			string a = m_Temp["a.txt"];
			// CreateText and then AppendText give 10 characters plus 1, which are the 11 read back
			// here and the Length checked below, so appending must not truncate.
			using (StreamWriter w = FileEx.CreateText(a))
				w.Write("hallo welt");
			using (StreamWriter w = FileEx.AppendText(a))
				w.Write("!");
			using (StreamReader r = FileEx.OpenText(a))
				Assert.Equal("hallo welt!", r.ReadToEnd());

			// The same object is used again after MoveTo, so it has to follow the move: Name
			// becomes b.txt and Length stays 11.
			FileInfoEx file = new FileInfoEx(a);
			Assert.True(file.Exists);
			Assert.Equal(11, file.Length);

			// Masking limits the check to the ReadOnly bit, and Normal is set again afterwards so
			// that the later move and delete are not refused.
			FileEx.SetAttributes(a, FileAttributes.ReadOnly);
			Assert.Equal(FileAttributes.ReadOnly, FileEx.GetAttributes(a) & FileAttributes.ReadOnly);
			Assert.Throws<UnauthorizedAccessException>(() => FileEx.Create(a));
			FileEx.SetAttributes(a, FileAttributes.Normal);

			// A time in whole seconds lets the write and access times be compared exactly, and the
			// access time lies one hour later so the two cannot be mixed up.
			DateTime written = new DateTime(2020, 5, 17, 12, 30, 0);
			FileEx.SetLastWriteTime(a, written);
			FileEx.SetLastAccessTime(a, written.AddHours(1));
			Assert.Equal(written, FileEx.GetLastWriteTime(a));
			Assert.Equal(written.AddHours(1), new FileInfoEx(a).LastAccessTime);

			string b = m_Temp["b.txt"];
			file.MoveTo(b);
			Assert.False(FileEx.Exists(a));
			Assert.Equal("b.txt", file.Name);
			Assert.Equal(11, file.Length);

			// Delete has to refresh Exists on this object, and nothing may remain at the new path
			// either.
			file.Delete();
			Assert.False(file.Exists);
			Assert.False(FileEx.Exists(b));
		}

		[Fact]
		public void FileErrorsMapToTheirExceptions()
		{
			string a = m_Temp["a.txt"];
			string missing = m_Temp["missing.txt"];
			// The stream is closed at once, so the handle does not take part in the sharing checks
			// below.
			FileEx.Create(a).Close();

			Assert.Throws<FileNotFoundException>(() => FileEx.GetAttributes(missing));
			// A missing parent folder gives DirectoryNotFoundException, while a missing file in an
			// existing folder gives FileNotFoundException.
			Assert.Throws<DirectoryNotFoundException>(() => FileEx.GetAttributes(m_Temp["none/x.txt"]));
			Assert.Throws<FileNotFoundException>(() => new FileInfoEx(missing).Length);
			Assert.Throws<FileNotFoundException>(() => FileEx.OpenRead(missing));
			FileEx.Delete(missing);	// a missing file counts as deleted
			// Copying or moving a file onto its own path must throw IOException and must neither
			// succeed nor lose the file.
			Assert.Throws<IOException>(() => FileEx.Copy(a, a));
			Assert.Throws<IOException>(() => FileEx.Move(a, a));
			using (FileEx.Open(a, FileMode.Open))
			{
				// Opened without sharing: a second open and a delete are refused.
				Assert.Throws<IOException>(() => FileEx.OpenRead(a));
				Assert.Throws<IOException>(() => FileEx.Delete(a));
			}

			// A copy carries the attributes; a read-only file cannot be deleted.
			FileEx.SetAttributes(a, FileAttributes.ReadOnly);
			FileEx.Copy(a, m_Temp["c.txt"]);
			Assert.Equal(FileAttributes.ReadOnly, FileEx.GetAttributes(m_Temp["c.txt"]) & FileAttributes.ReadOnly);
			Assert.Throws<UnauthorizedAccessException>(() => FileEx.Delete(a));
			// Both files go back to Normal, so none is left read-only when the folder is disposed.
			FileEx.SetAttributes(a, FileAttributes.Normal);
			FileEx.SetAttributes(m_Temp["c.txt"], FileAttributes.Normal);

			// A device keeps no creation time: the refusal is reported, not lost to the close.
			Assert.Throws<UnauthorizedAccessException>(() => FileEx.SetCreationTime("/dev/null", DateTime.Now));
		}

		[Fact]
		public void FileInfoExKeepsAFileCopiedOntoItselfAndSharesReading()
		{
			string a = m_Temp["a.txt"];
			// The content is written with the framework's File class, so only the copy and open
			// calls under test come from FileInfoEx.
			File.WriteAllText(a, "daten");
			FileInfoEx file = new FileInfoEx(a);
			// Even with overwrite set, a copy onto itself must throw and leave the content as it
			// was, which the next line reads back.
			Assert.Throws<IOException>(() => file.CopyTo(a, true));
			Assert.Equal("daten", File.ReadAllText(a));

			// Both streams stay open together, so OpenRead must allow shared reading or OpenText
			// would fail.
			using (FileStreamEx first = file.OpenRead())
			using (StreamReader second = file.OpenText())
				Assert.Equal("daten", second.ReadToEnd());
		}

		[Fact]
		public void DirectoriesAreCreatedFoundByMaskAndDeletedRecursively()
		{
			string root = m_Temp["r"];
			// The intermediate folder x is created too, and the returned info object describes the
			// deepest folder, y.
			DirectoryInfoEx deep = DirectoryEx.CreateDirectory(Path.Combine(root, "x", "y"));
			Assert.True(deep.Exists);
			FileEx.Create(Path.Combine(root, "1.log")).Close();
			FileEx.Create(Path.Combine(root, "2.txt")).Close();
			FileEx.Create(Path.Combine(root, "x", "3.log")).Close();

			DirectoryInfoEx dir = new DirectoryInfoEx(root);
			// GetFiles does not recurse: x/3.log would also match *.log but is left out.
			Assert.Equal(new[] { "1.log" }, Names(DirectoryEx.GetFiles(root, "*.log")));
			Assert.Equal(new[] { "1.log", "2.txt" }, dir.GetFiles().Select(f => f.Name).OrderBy(n => n).ToArray());
			// Only folders are listed, and the mask ? takes the one-letter folder x.
			Assert.Equal(new[] { "x" }, dir.GetDirectories("?").Select(d => d.Name).ToArray());
			Assert.Empty(DirectoryEx.GetFiles(root, "*.bak"));

			// A plain Delete refuses a folder that still has contents, while the recursive Delete
			// removes the files and the subfolders x and y.
			Assert.Throws<IOException>(() => DirectoryEx.Delete(root));
			dir.Delete(true);
			Assert.False(DirectoryEx.Exists(root));
			// Once the folder is gone, listing it and deleting it both throw, unlike FileEx.Delete
			// on a missing file.
			Assert.Throws<DirectoryNotFoundException>(() => DirectoryEx.GetFiles(root));
			Assert.Throws<DirectoryNotFoundException>(() => DirectoryEx.Delete(root));
		}

		[Fact]
		public void FolderExistsIsRefusedByCopyAndMissingFolderGivesEmptyDates()
		{
			string folder = m_Temp["f"];
			DirectoryEx.CreateDirectory(folder);
			string a = m_Temp["a.txt"];
			FileEx.Create(a).Close();
			// FileEx.Exists is also true for a folder, so Copy itself has to refuse a folder, and
			// it does so for both the source and the destination.
			Assert.True(FileEx.Exists(folder));
			Assert.Contains("ist ein Verzeichnis", Assert.Throws<ArgumentException>(() => FileEx.Copy(folder, m_Temp["g"])).Message);
			Assert.Contains("ist ein Verzeichnis", Assert.Throws<ArgumentException>(() => FileEx.Copy(a, folder, true)).Message);

			string missing = m_Temp["missing"];
			// FromFileTime(0) is the local time of a zero file time, and a missing folder yields
			// it for all three dates instead of throwing.
			DateTime empty = DateTime.FromFileTime(0);
			Assert.Equal(empty, DirectoryEx.GetCreationTime(missing));
			Assert.Equal(empty, DirectoryEx.GetLastAccessTime(missing));
			Assert.Equal(empty, DirectoryEx.GetLastWriteTime(missing));
		}

		[Fact]
		public void FileMaskMatchesWildcardsWithAndWithoutFolders()
		{
			FileMask mask;
			// Matching ignores case, and * has to reach the end of the name, so a trailing .bak
			// makes the match fail.
			Assert.True(FileMask.Create("*.txt", out mask));
			Assert.True(mask.IsMatch("A.TXT"));
			Assert.False(mask.IsMatch("a.txt.bak"));

			// A mask ending in .* also matches a name with no extension, but the dot still keeps
			// database from matching.
			Assert.True(FileMask.Create("data.*", out mask));
			Assert.True(mask.IsMatch("data"));
			Assert.True(mask.IsMatch("data.csv"));
			Assert.False(mask.IsMatch("database"));

			// ? takes exactly one character of any kind, and fo has no character between f and o.
			Assert.True(FileMask.Create("f?o", out mask));
			Assert.True(mask.IsMatch("f(o"));
			Assert.False(mask.IsMatch("fo"));

			// With folders allowed, ** spans any number of folder levels, including none, and
			// forward and back slashes count alike.
			Assert.True(FileMask.Create(@"a\**\*.txt", true, out mask));
			Assert.True(mask.IsMatch("a/x.txt"));
			Assert.True(mask.IsMatch(@"a\b\c\x.txt"));
			Assert.False(mask.IsMatch(@"b\x.txt"));
			// ? and * stay within one folder level, so a\b\c.txt does not match.
			Assert.True(FileMask.Create(@"a\?.*", true, out mask));
			Assert.True(mask.IsMatch(@"a\b"));
			Assert.False(mask.IsMatch(@"a\b\c.txt"));

			// Without the folder flag, a mask with a separator is refused, and so is a**b; a
			// failed Create leaves the out mask null.
			Assert.False(FileMask.Create(@"a\b", out mask));
			Assert.False(FileMask.Create("a**b", out mask));
			Assert.Null(mask);
		}
	}
}
