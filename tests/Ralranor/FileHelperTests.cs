/*
 * Exercises FileHelper and DirectoryHelper through adapters over real files in a temporary folder.
 * It covers copies and content comparisons with a progress visitor, the result details that name
 * the failing side, and directory merges and deletes. Visitor keeps the last progress report and
 * can throw, and FailingClose is a transforming stream whose disposal throws. Folder creates a
 * folder from "name=content" entries, and Listing reads a folder back in that form, sorted, so
 * results compare as arrays. xUnit disposes the class after each test, and that removes the
 * temporary folder.
 */
using System;
using System.IO;
using System.Linq;
using Ralranor.Io;
using Xunit;

namespace TorraLor.Tests.Ralranor
{
	/// <summary>
	/// FileHelper and DirectoryHelper through the FileEx / DirectoryEx adapters.
	/// </summary>
	public class FileHelperTests : IDisposable
	{
		private sealed class Visitor : IFileOperationProgressVisitor
		{
			public long Volume = -2;
			public long Total = -2;
			public int Calls;
			public bool Throw;

			public void Progress(long volume, long totalVolume)
			{
				Volume = volume;
				Total = totalVolume;
				++Calls;
				if (Throw)
					throw new InvalidOperationException("visitor");
			}
		}

		/// <summary>A write stream that fails to write its final data when closed.</summary>
		private sealed class FailingClose : MemoryStream, ITransformingStreamFactory
		{
			public Stream Create(Stream stream)
			{
				return new FailingClose();
			}

			/// <summary>
			/// Throwing from Dispose makes closing the write stream fail, as a stream would that
			/// writes its last data on close.
			/// </summary>
			protected override void Dispose(bool disposing)
			{
				throw new IOException("final block");
			}
		}

		private readonly TempFolder m_Temp = new TempFolder();
		private readonly IFileFactory m_Files = new FileExFileAdapterFactory();
		private readonly IDirectoryFactory m_Directories = new DirectoryExDirectoryAdapterFactory();

		public void Dispose()
		{
			m_Temp.Dispose();
		}

		private IDirectory Folder(string name, params string[] contents)
		{
			DirectoryEx.CreateDirectory(m_Temp[name]);
			foreach (string content in contents)
				File.WriteAllText(Path.Combine(m_Temp[name], content.Split('=')[0]), content.Split('=')[1]);
			return m_Directories.Create(m_Temp[name]);
		}

		private string[] Listing(string name)
		{
			return DirectoryEx.GetFiles(m_Temp[name]).Select(f => Path.GetFileName(f) + "=" + File.ReadAllText(f)).OrderBy(n => n).ToArray();
		}

		[Fact]
		public void FileHelperCopiesAndComparesWithProgress()
		{
			byte[] data = Enumerable.Range(0, 70000).Select(i => (byte)(i * 7)).ToArray();
			FileExFileAdapter source = new FileExFileAdapter(m_Temp["source.bin"]);
			IFile copy = m_Files.Create(m_Temp["copy.bin"]);
			Visitor progress = new Visitor();
			CopyResultDetails copyDetails;

			Assert.True(source.CopyFrom(new MemoryStream(data), progress, out copyDetails));
			Assert.True(source.CopyTo(copy, progress, out copyDetails));
			Assert.Equal(CopyResultDetails.Ok, copyDetails);
			Assert.Equal(data, File.ReadAllBytes(copy.Name));
			// After the two copies the visitor last reported 70000 of 70000, the size of one file.
			Assert.Equal(new long[] { 70000, 70000 }, new[] { progress.Volume, progress.Total });

			bool equal;
			CompareContentResultDetails compareDetails;
			progress.Calls = 0;
			Assert.True(copy.CompareContent(source, progress, out equal, out compareDetails));
			Assert.True(equal);
			// A comparison reads both files, so the totals are 2 × 70000 = 140000. More than two
			// calls show that progress arrived in several steps.
			Assert.Equal(new long[] { 140000, 140000 }, new[] { progress.Volume, progress.Total });
			Assert.True(progress.Calls > 2);
			Assert.True(FileHelper.CompareContentSuccessive(null, copy, source, progress, out equal, out compareDetails));
			Assert.True(equal);

			// Flipping the lowest bit of the last byte makes the files differ only at their very
			// end, and both comparison paths must still find it.
			data[69999] ^= 1;
			File.WriteAllBytes(copy.Name, data);
			Assert.True(copy.CompareContent(source, null, out equal, out compareDetails));
			Assert.False(equal);
			Assert.True(FileHelper.CompareContentSuccessive(null, copy, source, null, out equal, out compareDetails));
			Assert.False(equal);
		}

		[Fact]
		public void FileHelperReportsWhichSideFailed()
		{
			IFile missing = m_Files.Create(m_Temp["missing.bin"]);
			IFile present = m_Files.Create(m_Temp["present.bin"]);
			File.WriteAllText(present.Name, "x");
			CopyResultDetails copyDetails;
			CompareContentResultDetails compareDetails;
			bool equal;

			Assert.False(missing.CopyTo(m_Files.Create(m_Temp["out.bin"]), null, out copyDetails));
			// A missing source gives SourceNotReadable and leaves no output file. A destination
			// inside a folder that does not exist gives DestinationNotWritable.
			Assert.Equal(CopyResultDetails.SourceNotReadable, copyDetails);
			Assert.False(File.Exists(m_Temp["out.bin"]));
			Assert.False(present.CopyTo(m_Files.Create(m_Temp["none/out.bin"]), null, out copyDetails));
			Assert.Equal(CopyResultDetails.DestinationNotWritable, copyDetails);
			// CompareContent treats its argument as the second source, while
			// CompareContentSuccessive numbers its files in argument order.
			Assert.False(present.CompareContent(missing, null, out equal, out compareDetails));
			Assert.Equal(CompareContentResultDetails.SecondSourceNotReadable, compareDetails);
			Assert.False(equal);
			Assert.False(FileHelper.CompareContentSuccessive(null, missing, present, null, out equal, out compareDetails));
			Assert.Equal(CompareContentResultDetails.FirstSourceNotReadable, compareDetails);

			// A visitor that throws does not stop the copy.
			Visitor throwing = new Visitor { Throw = true };
			Assert.True(present.CopyTo(m_Files.Create(m_Temp["out.bin"]), throwing, out copyDetails));
			Assert.Equal("x", File.ReadAllText(m_Temp["out.bin"]));

			// A write stream failing on close leaves no incomplete copy behind.
			Assert.False(FileHelper.CopyTo(null, present, m_Files.Create(m_Temp["lost.bin"]), null, new ITransformingStreamFactory[] { new FailingClose() }, null, out copyDetails));
			Assert.Equal(CopyResultDetails.DestinationNotWritable, copyDetails);
			Assert.False(File.Exists(m_Temp["lost.bin"]));
		}

		[Fact]
		public void DirectoryHelperCopiesMergesAndDeletes()
		{
			IDirectory first = Folder("s1", "a.txt=A", "b.txt=B");
			IDirectory second = Folder("s2", "b.txt=B", "c.txt=C");
			MergeResultDetails details;
			Visitor progress = new Visitor();

			// With a null second folder, Merge copies the first folder alone.
			Assert.True(DirectoryHelper.Merge(Folder("copy"), first, null, null, out details));
			Assert.Equal(new[] { "a.txt=A", "b.txt=B" }, Listing("copy"));

			Assert.True(DirectoryHelper.Merge(Folder("merged"), first, second, progress, out details));
			Assert.Equal(MergeResultDetails.Ok, details);
			Assert.Equal(new[] { "a.txt=A", "b.txt=B", "c.txt=C" }, Listing("merged"));
			Assert.Equal(new long[] { 5, 5 }, new[] { progress.Volume, progress.Total });

			File.WriteAllText(m_Temp["s2/b.txt"], "X");
			// b.txt now differs between the two sources, so the merge stops with Conflict and
			// leaves the target empty.
			Assert.False(DirectoryHelper.Merge(Folder("conflict"), first, second, null, out details));
			Assert.Equal(MergeResultDetails.Conflict, details);
			Assert.Empty(Listing("conflict"));

			Folder("merged/sub/deeper", "d.txt=D");
			// Delete with true removes the folder together with its nested subfolders. Deleting
			// the folder again, once it is gone, returns false.
			Assert.True(DirectoryHelper.Delete(m_Directories.Create(m_Temp["merged"]), true));
			Assert.False(DirectoryEx.Exists(m_Temp["merged"]));
			Assert.False(DirectoryHelper.Delete(m_Directories.Create(m_Temp["merged"]), false));
		}
	}
}
