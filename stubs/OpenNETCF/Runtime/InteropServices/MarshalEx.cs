// Stand-in for OpenNETCF.Runtime.InteropServices.MarshalEx (OpenNETCF Smart Device Framework),
// written from its callers in Ralranor; hands on to System.Runtime.InteropServices.Marshal.
using System;
using System.Runtime.InteropServices;

namespace OpenNETCF.Runtime.InteropServices
{
	public sealed class MarshalEx
	{
		private MarshalEx()
		{ }

		/// <summary>
		/// Allocates cb bytes of unmanaged memory (freed with Marshal.FreeHGlobal).
		/// </summary>
		public static IntPtr AllocHGlobal(int cb)
		{
			return Marshal.AllocHGlobal(cb);
		}

		/// <summary>
		/// Copies length bytes of source from startIndex to destination.
		/// </summary>
		public static void Copy(byte[] source, int startIndex, IntPtr destination, int length)
		{
			Marshal.Copy(source, startIndex, destination, length);
		}
	}
}
