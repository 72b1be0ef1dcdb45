/*
 * Reads an object tree back from registry keys under LocalMachine, using the same layout
 * RegistryExporter writes: subkeys are nodes and values are attributes. A stack of key paths holds
 * the current node. The constructor pushes the root path, a successful EnterNode pushes the child
 * path and CloseNode pops it. Each read opens the current key read-only and closes it again.
 * GetAttributes, GetAttribute and GetNodes turn a missing key or any exception into an empty
 * result instead of throwing.
 */
using System.Collections;
using OpenNETCF.Win32;
using System.IO; 

namespace Ralranor.Reflection
{
	public class RegistryImporter : ObjectImporterBase
	{
		Stack m_NodeStack = new Stack();

        public RegistryImporter(string rootKey)
        {
            if (rootKey == null)
            {
                AddNode("");
            }
            else
            {
                AddNode(rootKey);
            }
        }

		public void AddNode( string nodeName )
		{
			m_NodeStack.Push( nodeName );
		}

		public void RemoveNode()
		{
			m_NodeStack.Pop();
		}

		public string GetCurrentNode()
		{
			return m_NodeStack.Peek() as string;
		}

		/// <summary>
		/// Returns false for a missing key; then nothing is pushed, so CloseNode must not be called.
		/// </summary>
		public override bool EnterNode( string nodeName )
		{		
			// The key is opened only to test that it exists; the handle is closed at once and only
			// the combined path is kept.
			RegistryKey registryKey = Registry.LocalMachine.OpenSubKey( Path.Combine( GetCurrentNode(), nodeName ), false );
			if( registryKey == null )
				return false;
			registryKey.Close();
			AddNode( Path.Combine( GetCurrentNode(), nodeName ) );				
			return true;
		}

		public override int GetAttributes(out string[] attributeNames, out string[] attributeValues)
		{
			RegistryKey registryKey = null;

			try
			{				
				registryKey = Registry.LocalMachine.OpenSubKey( GetCurrentNode(), false );
                if (registryKey != null)
				{
					attributeNames = registryKey.GetValueNames(); 
					attributeValues = new string[ attributeNames.Length ];
					for( int i = 0; i < attributeNames.Length; i++ )
					{
						// The as cast turns values that are not strings into null, but they still
						// count toward the returned length.
						attributeValues[i] = registryKey.GetValue( attributeNames[i] ) as string;
					}
				}
				else
				{
					attributeNames = new string[0];
					attributeValues = new string[0];
				}
			}
			catch
			{
				attributeNames = new string[0];
				attributeValues = new string[0];
			}
			finally
			{
				if( registryKey != null )
				{
					registryKey.Close();
				}
			}

			return attributeNames.Length;
		}

		public override string GetAttribute(string attributeName)
		{
			RegistryKey registryKey = null;
			string attributeValue = null;

			try
			{				
				registryKey = Registry.LocalMachine.OpenSubKey( GetCurrentNode(), false );
                if (registryKey != null)
				{
					// Returns null alike for a missing key, a missing value, a non-string value or
					// any exception.
					attributeValue = registryKey.GetValue( attributeName ) as string; 
				}
			}
			catch
			{
			}
			finally
			{
				if( registryKey != null )
				{
					registryKey.Close();
				}
			}

			return attributeValue; 
		}

		public override int GetNodes(out string[] nodeNames)
		{
			RegistryKey registryKey = null;

			try
			{				
				registryKey = Registry.LocalMachine.OpenSubKey( GetCurrentNode(), false );

                if (registryKey != null)
				{
					nodeNames = registryKey.GetSubKeyNames();
				}
				else
				{
					nodeNames = new string[0];
				}
			}
			catch
			{
				nodeNames = new string[0];
			}
			finally
			{
				if( registryKey != null )
				{
					registryKey.Close();
				}
			}

			return nodeNames.Length;
		}

		/// <summary>
		/// Must pair with each successful EnterNode.
		/// </summary>
		public override void CloseNode()
		{
			RemoveNode();
		}
    }
}
