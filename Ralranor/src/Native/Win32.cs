namespace Ralranor.Native
{
    /// <summary>
    /// Konstanten der Win32-API für Events und Wait-Funktionen.
    /// </summary>
    public sealed class Win32
    {
        private Win32()
        { }

        public const uint EVENT_ALL_ACCESS = 0x001F0003;
        public const int WAIT_OBJECT_0 = 0;
        public const int WAIT_TIMEOUT = 0x102;
        public const int INFINITE = -1;
    }
}
