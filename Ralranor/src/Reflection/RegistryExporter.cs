/*
 * Writes an exported object tree into the registry under LocalMachine, with one subkey per node
 * and one string value per attribute. A stack of key paths tracks the current node. The
 * constructor pushes the root path, each CreateNode pushes the child path and creates that key,
 * AddAttribute writes into the key on top of the stack, and CloseNode pops it. Each call opens its
 * key and closes it again, so no registry handle is held between calls.
 */
using System;
using System.Collections;
using OpenNETCF.Win32;
using System.IO; 

namespace Ralranor.Reflection
{
	public class RegistryExporter : ObjectExporterBase
	{
		Stack m_NodeStack = new Stack();

        public RegistryExporter(string rootKey)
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

		public override void CreateNode(string nodeName)
		{
			RegistryKey registryKey = null;

			try
			{				
				// The path is pushed before the key is created, so it stays on the stack even if
				// creation throws. For example, root "Software\App" and node "Settings" push
				// "Software\App\Settings".
				AddNode( Path.Combine( GetCurrentNode(), nodeName ) );
				
				registryKey = Registry.LocalMachine.CreateSubKey( GetCurrentNode() );
                if (registryKey == null)
				{
					throw new ObjectIoException("Fehler beim Erstellen des Keys", "RegistryExporter.CreateNode");
				}
			}
			catch( ObjectIoException IoException )
			{
				throw IoException;
			}
			catch( Exception e )
			{
				throw new ObjectIoException("Fehler beim Erstellen des Keys", "RegistryExporter.CreateNode", e);
			}
			finally
			{
				if( registryKey != null )
				{
					registryKey.Close();
				}
			}
		}

		public override void AddAttribute(string attributeName, string attributeValue)
		{
			RegistryKey registryKey = null;

			try
			{				
				// CreateSubKey opens the key, or creates it if it is missing.
				registryKey = Registry.LocalMachine.CreateSubKey( GetCurrentNode() );
                if (registryKey == null)
				{
					throw new ObjectIoException("Fehler beim Erstellen des Keys", "RegistryExporter.AddAttribute");
				}

				registryKey.SetValue( attributeName, attributeValue ); 
			}
			catch( ObjectIoException IoException )
			{
				throw IoException;
			}
			catch( Exception e )
			{
				throw new ObjectIoException("Fehler beim Erstellen des Keys", "RegistryExporter.AddAttribute", e);
			}
			finally
			{
				if( registryKey != null )
				{
					registryKey.Close();
				}
			}
		}

		public override void CloseNode()
		{
			RemoveNode();
		}
    }
}
