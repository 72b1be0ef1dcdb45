namespace MsgWnd
{
  using System;
  using System.Windows.Forms;
  using Microsoft.WindowsCE.Forms;
  using System.Collections;
  using System.Runtime.CompilerServices;
  using CalbeDor;
  using Message = Microsoft.WindowsCE.Forms.Message;

  /// <summary>
  /// Delegate FilterMessage
  /// </summary>
  public delegate bool FilterMessageEvent(Message msg);

  /// <summary>
  /// Class MessageWindow
  /// </summary>
  public sealed class MessageWindow:Microsoft.WindowsCE.Forms.MessageWindow
  {
    /// The hotkey window message.
    private const int WM_HOTKEY = 0x0312;
    /// The key up.
    private const int KEY_UP = 0x1000;
    /// The filter message.
    private FilterMessageEvent filterMessage;

    /// The m_hot keys.
    private Hashtable m_HotKeys = new Hashtable();
    /// The m_hot keys up.
    private Hashtable m_HotKeysUp = new Hashtable();
    /// The m_hot keys down.
    private Hashtable m_HotKeysDown = new Hashtable();

    /// <summary>
    /// Constructor MessageWindow
    /// </summary>
    public MessageWindow()
    {
    }

    /// <summary>
    /// WndProcs the specified MSG.
    /// </summary>
    /// <param name="msg">The MSG.</param>
    protected override void WndProc(ref Message msg)
    {
      int key;      
			if(msg.Msg == WM_HOTKEY)
			{
				// wParam is the hotkey id, and the register methods always use the key code as
				// that id.
				key = msg.WParam.ToInt32();

        int param = msg.LParam.ToInt32();
        // The low word of lParam carries the modifier flags; KEY_UP (0x1000) there marks a
        // release. For example, lParam 0x00751000 gives modifier 0x1000, which counts as a
        // release.
        int modifier = param & 65535;
        KeyEventHandler hotkeyHandler = m_HotKeys[key] as KeyEventHandler;
        if (hotkeyHandler != null)
        {
          // The handler from RegisterHotKey runs on both press and release, and always before any
          // up or down handler for the same key.
          hotkeyHandler(this, new KeyEventArgs((Keys)key));
        }
        if ((modifier & KEY_UP) == KEY_UP)
        {
          hotkeyHandler = m_HotKeysUp[key] as KeyEventHandler;
          if (hotkeyHandler != null)
          {
            hotkeyHandler(this, new KeyEventArgs((Keys)key));
            // Hotkey messages never reach the filter or base.WndProc, whether or not a handler was
            // found.
            return;
          }
        }
        else
        {
          hotkeyHandler = m_HotKeysDown[key] as KeyEventHandler;
          if (hotkeyHandler != null)
          {
            hotkeyHandler(this, new KeyEventArgs((Keys)key));
            return;
          }
        }
			}
      else if(filterMessage == null || !filterMessage(msg))
      {
        base.WndProc(ref msg);
      }
    }

    /// <summary>
    /// Registers the hot key.
    /// </summary>
    /// <param name="key">The key.</param>
    /// <param name="hotkeyHandler">The hotkey handler.</param>
    /// <returns>Returns bool</returns>
    public bool RegisterHotKey(Keys key, KeyEventHandler hotkeyHandler)
    {
      lock (m_HotKeys)
      {
        // The key code serves as both id and virtual key, so one key shares a single system
        // registration across all three tables. Hashtable.Add throws if the key is already in this
        // table.
        bool registered = CalbeDor.WinApi.RegisterHotKey(Hwnd, (int)key, CalbeDor.WinApi.KeyModifiers.None, (int)key);
        if(registered) 
        {
          // The handler is stored only after the system accepted the hotkey, so the table never
          // lists a key the window does not own.
          m_HotKeys.Add((int)key, hotkeyHandler);
        }
        return registered;
      }
    }
    /// <summary>
    /// Registers the hot key up.
    /// </summary>
    /// <param name="key">The key.</param>
    /// <param name="hotkeyHandler">The hotkey handler.</param>
    /// <returns>Returns bool</returns>
    public bool RegisterHotKeyUp(Keys key, KeyEventHandler hotkeyHandler)
    {
      lock (m_HotKeysUp)
      {
        // Registering with the KEY_UP modifier asks the system to deliver the release as well,
        // which WndProc detects through the same bit.
        bool registered = CalbeDor.WinApi.RegisterHotKey(Hwnd, (int)key, (CalbeDor.WinApi.KeyModifiers)KEY_UP, (int)key);
        if (registered)
        {
          m_HotKeysUp.Add((int)key, hotkeyHandler);
        }
        return registered;
      }
    }
    /// <summary>
    /// Registers the hot key down.
    /// </summary>
    /// <param name="key">The key.</param>
    /// <param name="hotkeyHandler">The hotkey handler.</param>
    /// <returns>Returns bool</returns>
    public bool RegisterHotKeyDown(Keys key, KeyEventHandler hotkeyHandler)
    {
      lock (m_HotKeysDown)
      {
        bool registered = CalbeDor.WinApi.RegisterHotKey(Hwnd, (int)key, (CalbeDor.WinApi.KeyModifiers)KEY_UP, (int)key);
        if (registered)
        {
          m_HotKeysDown.Add((int)key, hotkeyHandler);
        }
        return registered;
      }
    }

    /// <summary>
    /// Unregisters the hot key.
    /// </summary>
    /// <param name="key">The key.</param>
    /// <returns>Returns bool</returns>
    public bool UnregisterHotKey(Keys key)
    {
      lock (m_HotKeys)
      {
        // The system call is made only for keys this table holds, and only when no up or down
        // handler of the key still needs the shared registration. If it fails, the entry stays
        // and false is returned.
        if (m_HotKeys.ContainsKey((int)key) && (m_HotKeysUp.ContainsKey((int)key) || m_HotKeysDown.ContainsKey((int)key) || CalbeDor.WinApi.UnregisterHotKey(Hwnd, (int)key)))
        {
          m_HotKeys.Remove((int)key);
          return true;
        }
        return false;
      }
    }
    /// <summary>
    /// Unregisters the hot key up.
    /// </summary>
    /// <param name="key">The key.</param>
    /// <returns>Returns bool</returns>
    public bool UnregisterHotKeyUp(Keys key)
    {
      lock (m_HotKeysUp)
      {
        if (m_HotKeysUp.ContainsKey((int)key) && (m_HotKeys.ContainsKey((int)key) || m_HotKeysDown.ContainsKey((int)key) || CalbeDor.WinApi.UnregisterHotKey(Hwnd, (int)key)))
        {
          m_HotKeysUp.Remove((int)key);
          return true;
        }
        return false;
      }
    }
    /// <summary>
    /// Unregisters the hot key down.
    /// </summary>
    /// <param name="key">The key.</param>
    /// <returns>Returns bool</returns>
    public bool UnregisterHotKeyDown(Keys key)
    {
      lock (m_HotKeysDown)
      {
        if (m_HotKeysDown.ContainsKey((int)key) && (m_HotKeys.ContainsKey((int)key) || m_HotKeysUp.ContainsKey((int)key) || CalbeDor.WinApi.UnregisterHotKey(Hwnd, (int)key)))
        {
          m_HotKeysDown.Remove((int)key);
          return true;
        }
        return false;
      }
    }

    /// <summary>
    /// Unregisters the hot key.
    /// </summary>
    /// <returns>Returns bool</returns>
    public bool UnregisterHotKey()
    {
      bool allUnregistered = true;
      lock (m_HotKeys)
      {
        // Every key is attempted even after a failure, so one bad key does not leave the rest
        // registered.
        foreach (Keys key in m_HotKeys.Keys)
        {
          if (!CalbeDor.WinApi.UnregisterHotKey(Hwnd, (int)key))
          {
            allUnregistered = false;
          }
        }
        // The table is cleared even when an unregister failed, and false then reports that
        // failure.
        m_HotKeys.Clear();
      }
      lock (m_HotKeysUp)
      {
        foreach (Keys key in m_HotKeysUp.Keys)
        {
          if (!CalbeDor.WinApi.UnregisterHotKey(Hwnd, (int)key))
          {
            allUnregistered = false;
          }
        }
        m_HotKeysUp.Clear();
      }
      lock (m_HotKeysDown)
      {
        foreach (Keys key in m_HotKeysDown.Keys)
        {
          if (!CalbeDor.WinApi.UnregisterHotKey(Hwnd, (int)key))
          {
            allUnregistered = false;
          }
        }
        m_HotKeysDown.Clear();
      }
      return allUnregistered;
    }

    /// <summary>
    /// Occurs when [filter message].
    /// </summary>
    public event FilterMessageEvent FilterMessage
    {
      // Synchronized locks the instance, so concurrent add and remove calls cannot lose a
      // delegate.
      [MethodImpl(MethodImplOptions.Synchronized)]
      add
      {
        filterMessage += value;
      }
      [MethodImpl(MethodImplOptions.Synchronized)]
      remove
      {
        filterMessage -= value;
      }
    }
  }
}
