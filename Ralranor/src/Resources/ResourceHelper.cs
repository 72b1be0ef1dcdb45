using System;
using System.Reflection;
using System.IO;

namespace Ralranor.Resources
{
	/// <summary>
	/// Helper class to easily get to embedded resources.
	/// </summary>
	public class ResourceHelper
	{
		/// <summary>
		/// Checks whether an embedded resource extists.
		/// </summary>
		/// <param name="name">The identifier of the resource stream to check for.</param>
		/// <returns>true -> resource exists, false -> resource not available.</returns>
		/// <remarks>This checks for an resource in a namespace called "Ralranor".</remarks>
		public static bool ExistsResource(string name)
		{
			// GetCallingAssembly is taken here so that it names the caller's assembly rather than
			// this library. The probe stream is closed at once.
			Stream stream = GetStreamInternal(name, "Ralranor", Assembly.GetCallingAssembly());

			if (stream != null)
			{
				stream.Close();
				return true;
			}

			return false;
		}

		/// <summary>
		/// Checks whether an embedded resource extists.
		/// </summary>
		/// <param name="name">The identifier of the resource stream to check for.</param>
		/// <param name="Namespace">The namespace the resource resists in.</param>
		/// <returns>true -> resource exists, false -> resource not available.</returns>
		public static bool ExistsResource(string name, string Namespace)
		{
			// An empty or null Namespace means name is used as the full resource name.
			Stream stream = GetStreamInternal(name, Namespace, Assembly.GetCallingAssembly());

			if (stream != null)
			{
				stream.Close();
				return true;
			}

			return false;
		}
		
		/// <summary>
		/// Gets an embedded resource as a stream.
		/// </summary>
		/// <param name="name">The identifier of the embedded resource stream to get.</param>
		/// <returns>The resource stream. If no resource with the given identifier could be found, 
		/// the function returns <b>null</b>.</returns>
		/// <remarks>This pulls the resource from a namespace called "Ralranor".</remarks>
		public static Stream GetStream(string name)
		{
			// The caller owns the returned stream and must dispose it.
			return GetStreamInternal(name, "Ralranor", Assembly.GetCallingAssembly());
		}

		/// <summary>
		/// Gets an embedded resource as a stream.
		/// </summary>
		/// <param name="name">The identifier of the embedded resource stream to get.</param>
		/// <param name="Namespace">The namespace the resource resists in.</param>
		/// <returns>The resource stream. If no resource with the given identifier could be found, 
		/// the function returns <b>null</b>.</returns>
		public static Stream GetStream(string name, string Namespace)
		{
			return GetStreamInternal(name, Namespace, Assembly.GetCallingAssembly());
		}

		/// <summary>
		/// Gets an embedded image resource.
		/// </summary>
		/// <param name="name">The identifier of the embedded resource image to get.</param>
		/// <returns>The resource as an <b>Image</b> object any object derived from <b>Image</b>.
		/// Attention: The returned object contains valid information only during the lifetime of the
		/// stream object and it's owning instance.</returns>
		/// <remarks>Be sure to call <b>Dispose()</b> on the result when you are done with it otherwise
		/// it would cause memory leaks.</remarks>
		/// <remarks>This pulls the resource from a namespace called "Ralranor".</remarks>
		public static System.Drawing.Image GetImage(string name)
		{
			return GetImageInternal(name, "Ralranor", Assembly.GetCallingAssembly());
		}

		/// <summary>
		/// Gets an embedded image resource.
		/// </summary>
		/// <param name="name">The identifier of the embedded resource image to get.</param>
		/// <param name="Namespace">The namespace the resource resists in.</param>
		/// <returns>The resource as an <b>Image</b> object any object derived from <b>Image</b>.
		/// Attention: The returned object contains valid information only during the lifetime of the
		/// stream object and it's owning instance.</returns>
		public static System.Drawing.Image GetImage(string name, string Namespace)
		{
			return GetImageInternal(name, Namespace, Assembly.GetCallingAssembly());
		}

		/// <summary>
		/// Gets an embedded resource.
		/// </summary>
		/// <param name="name">The identifier of the embedded resource to get.</param>
		/// <returns>The resource as an <b>Array</b> of bytes. 
		/// Attention: The returned object contains valid information only during the lifetime of the
		/// stream object and it's owning instance.</returns>
		/// <remarks>This pulls the resource from a namespace called "Ralranor".</remarks>
		public static byte[] GetData(string name)
		{
			return GetDataInternal(name, "Ralranor", Assembly.GetCallingAssembly());
		}

		/// <summary>
		/// Gets an embedded resource.
		/// </summary>
		/// <param name="name">The identifier of the embedded resource to get.</param>
		/// <param name="Namespace">The namespace the resource resists in.</param>
		/// <returns>The resource as an <b>Array</b> of bytes. 
		/// Attention: The returned object contains valid information only during the lifetime of the
		/// stream object and it's owning instance.</returns>
		public static byte[] GetData(string name, string Namespace)
		{
			return GetDataInternal(name, Namespace, Assembly.GetCallingAssembly());
		}

		/// <summary>
		/// Extracts a file from embedded resources and saves it to a file.
		/// </summary>
		/// <param name="filename">The name of the file result file.</param>
		/// <param name="name">The identifier of the embedded resource to extract.</param>
		/// <remarks>This pulls the resource from a namespace called "Ralranor".</remarks>
		public static void SaveAsFile(string filename, string name)
		{
			// A missing resource throws before the target file is created.
			using (Stream resource = GetStreamInternal(name, "Ralranor", Assembly.GetCallingAssembly()))
			{
				if (resource == null)
				{
					throw new FileNotFoundException("Resource not found.", name);
				}

				using (Io.FileStreamEx file = Io.FileEx.Create(filename))
				{
					// Copies in 4096-byte blocks until Read returns 0.
					byte[] buffer = new byte[4096];

					while (true)
					{
						int size = resource.Read(buffer, 0, buffer.Length);

						if (size <= 0)
						{
							break;
						}

						file.Write(buffer, 0, size);
					}
				}
			}
		}

		/// <summary>
		/// Extracts a file from embedded resources and saves it to a file.
		/// </summary>
		/// <param name="filename">The name of the file result file.</param>
		/// <param name="name">The identifier of the embedded resource to extract.</param>
		/// <param name="Namespace">The namespace the resource resists in.</param>
		public static void SaveAsFile(string filename, string name, string Namespace)
		{
			using (Stream resource = GetStreamInternal(name, Namespace, Assembly.GetCallingAssembly()))
			{
				if (resource == null)
				{
					throw new FileNotFoundException("Resource not found.", name);
				}

				using (Io.FileStreamEx file = Io.FileEx.Create(filename))
				{
					byte[] buffer = new byte[4096];

					while (true)
					{
						int size = resource.Read(buffer, 0, buffer.Length);

						if (size <= 0)
						{
							break;
						}

						file.Write(buffer, 0, size);
					}
				}
			}
		}

		/// <summary>
		/// Builds "Namespace.name" as the manifest resource name; for example "Ralranor" and
		/// "logo.png" give "Ralranor.logo.png". Any exception is turned into null.
		/// </summary>
		private static Stream GetStreamInternal(string name, string Namespace, Assembly assembly)
		{
			try
			{
				string resourceName;

				if ((Namespace != null) && Namespace.Length > 0)
				{
					resourceName = string.Format ("{0}.{1}", Namespace, name);
				}
				else
				{
					resourceName = name;
				}

				return assembly.GetManifestResourceStream (resourceName);
			}
			catch
			{
				return null;
			}
		}

		private static System.Drawing.Image GetImageInternal(string name, string Namespace, Assembly assembly)
		{
			try
			{
				// The stream is not disposed: the Bitmap keeps a reference to that stream and
				// reads from it for its lifetime.
				Stream stream = GetStreamInternal(name, Namespace, assembly);

				// A missing resource and an undecodable image both return null.
				return (stream != null) ? new System.Drawing.Bitmap(stream) : null;
			}
			catch
			{
				return null;
			}
		}

		private static byte[] GetDataInternal(string name, string Namespace, Assembly assembly)
		{
			try
			{
				using (Stream stream = GetStreamInternal(name, Namespace, assembly))
				{
					if (stream != null)
					{
						// The buffer is sized from stream.Length and filled by a single Read call,
						// whose return value is not checked.
						byte[] data = new byte[stream.Length];
						stream.Read(data, 0, data.Length);
						return data;
					}
					else
					{
						return null;
					}
				}
			}
			catch
			{
				return null;
			}
		}		

	}
}
