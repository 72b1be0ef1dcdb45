/*
 * Converts power manager settings between an ordinary .NET object and a fixed 60-byte buffer made
 * of fifteen consecutive four-byte slots. PowerManagerConfiguration keeps twelve settings in plain
 * fields. GetConfiguration writes them into a fresh nested struct, whose properties encode each
 * value at a fixed offset of its byte array. SetConfiguration reads such a struct back into the
 * fields. Neither direction checks ranges, so any int or bool passes through unchanged.
 */
using System;
using System.Text;


namespace Ralranor.PowerManagement
{
    // A class to simplify the calls to set and get the configuration.
    // Allowing the user to utilize a .NET class rather than a C type structure.
    public class PowerManagerConfiguration
    {
        // internal helper structure
        internal struct PowerManagerConfigurationStruct
        {
            /// <summary>
            /// Fifteen slots of sizeof(Int32) bytes (15 × 4 = 60): slot 0 is the size, slots 1–4
            /// hold the four flags and slots 5–14 hold the ten integers. Every offset below is slot
            /// index × 4, so the last slot ends exactly at byte 60.
            /// </summary>
            private const int STRUCTURE_LENGTH = 60;

            /// <summary>
            /// This array is the only storage the struct has: every property reads and writes it
            /// directly, and no separate per-value fields exist. Because the struct copies only the
            /// array reference, copies made after the first Buffer access share one array, while a
            /// copy made before that access allocates its own.
            /// </summary>
            private byte[] m_Buffer;
            /// <summary>
            /// A default-constructed struct has a null array, so the first get allocates a
            /// zero-filled 60-byte buffer. Values read before any write therefore come back as 0 or
            /// false.
            /// </summary>
            public byte[] Buffer
            {
                get
                {
                    if (m_Buffer == null)
                    {
                        m_Buffer = new byte[STRUCTURE_LENGTH];
                    }
                    return m_Buffer;
                }
            }
            /// <summary>
            /// Static and independent of any instance, so callers can learn the buffer length
            /// without allocating.
            /// </summary>
            public static int StructSize
            {
                get
                {
                    return STRUCTURE_LENGTH;
                }
            }
            /// <summary>
            /// Slot 0. BitConverter uses the machine's byte order, so the buffer layout follows the
            /// host's endianness and is not fixed to one byte order.
            /// </summary>
            public int dwSize
            {
                get
                {
                    return BitConverter.ToInt32(this.Buffer, 0);
                }
                set
                {
                    Array.Copy(BitConverter.GetBytes(value), 0, Buffer, 0, sizeof(Int32));
                }
            }
            /// <summary>
            /// Slot 1, offset 4. Each flag takes a full four-byte slot, but only its first byte is
            /// written or read.
            /// </summary>
            public bool bEnabled
            {
                get
                {
                    // ToBoolean looks at one byte and treats any non-zero value as true. So a slot
                    // holding 2, or a non-zero value in this byte from a bigger number, still
                    // reads as true.
                    return BitConverter.ToBoolean(this.Buffer, sizeof(Int32));
                }
                set
                {
                    // Writes only the low byte. The other three bytes of the slot keep whatever
                    // they held, which is zero in a freshly allocated buffer.
                    Buffer[sizeof(Int32)] = (value) ? (byte)1 : (byte)0;
                }
            }
            public bool bPlaySoundOnStartup
            {
                get
                {
                    return BitConverter.ToBoolean(this.Buffer, 2 * sizeof(Int32));
                }
                set
                {
                    Buffer[2 * sizeof(Int32)] = (value) ? (byte)1 : (byte)0;
                }
            }
            public bool bRemountSdMMC
            {
                get
                {
                    return BitConverter.ToBoolean(this.Buffer, 3 * sizeof(Int32));
                }
                set
                {
                    Buffer[3 * sizeof(Int32)] = (value) ? (byte)1 : (byte)0;
                }
            }
            public bool bDeviceLockApproved
            {
                get
                {
                    return BitConverter.ToBoolean(this.Buffer, 4 * sizeof(Int32));
                }
                set
                {
                    Buffer[4 * sizeof(Int32)] = (value) ? (byte)1 : (byte)0;
                }
            }
            /// <summary>
            /// Slots 5 through 14 each hold one Int32. For example, this one sits at offset 5 × 4 =
            /// 20 and uses bytes 20–23.
            /// </summary>
            public int dwSystemIdleTime
            {
                get
                {
                    return BitConverter.ToInt32(Buffer, 5 * sizeof(Int32));
                }
                set
                {
                    // GetBytes always yields four bytes for an int, so exactly the slot's four
                    // bytes are overwritten and its neighbours are untouched.
                    Array.Copy(BitConverter.GetBytes(value), 0, Buffer, 5 * sizeof(Int32), sizeof(Int32));
                }
            }
            public int dwPowerOffScreenTime
            {
                get
                {
                    return BitConverter.ToInt32(Buffer, 6 * sizeof(Int32));
                }
                set
                {
                    Array.Copy(BitConverter.GetBytes(value), 0, Buffer, 6 * sizeof(Int32), sizeof(Int32));
                }
            }
            public int dwPowerOnScreenTime
            {
                get
                {
                    return BitConverter.ToInt32(Buffer, 7 * sizeof(Int32));
                }
                set
                {
                    Array.Copy(BitConverter.GetBytes(value), 0, Buffer, 7 * sizeof(Int32), sizeof(Int32));
                }
            }
            public int dwWaitForDeviceAttachTime
            {
                get
                {
                    return BitConverter.ToInt32(Buffer, 8 * sizeof(Int32));
                }
                set
                {
                    Array.Copy(BitConverter.GetBytes(value), 0, Buffer, 8 * sizeof(Int32), sizeof(Int32));
                }
            }
            public int dwWaitForActivityTimeout
            {
                get
                {
                    return BitConverter.ToInt32(Buffer, 9 * sizeof(Int32));
                }
                set
                {
                    Array.Copy(BitConverter.GetBytes(value), 0, Buffer, 9 * sizeof(Int32), sizeof(Int32));
                }
            }
            public int dwInactivityTime
            {
                get
                {
                    return BitConverter.ToInt32(Buffer, 10 * sizeof(Int32));
                }
                set
                {
                    Array.Copy(BitConverter.GetBytes(value), 0, Buffer, 10 * sizeof(Int32), sizeof(Int32));
                }
            }
            public int dwWaitForApplicationTime
            {
                get
                {
                    return BitConverter.ToInt32(Buffer, 11 * sizeof(Int32));
                }
                set
                {
                    Array.Copy(BitConverter.GetBytes(value), 0, Buffer, 11 * sizeof(Int32), sizeof(Int32));
                }
            }
            public int dwIdleTimeDelayAfterEnableAPO
            {
                get
                {
                    return BitConverter.ToInt32(Buffer, 12 * sizeof(Int32));
                }
                set
                {
                    Array.Copy(BitConverter.GetBytes(value), 0, Buffer, 12 * sizeof(Int32), sizeof(Int32));
                }
            }
            /// <summary>
            /// Slots 13 and 14 are the only ones GetConfiguration and SetConfiguration never touch.
            /// In a struct built by GetConfiguration they stay zero.
            /// </summary>
            public int dwReserved1
            {
                get
                {
                    return BitConverter.ToInt32(Buffer, 13 * sizeof(Int32));
                }
                set
                {
                    Array.Copy(BitConverter.GetBytes(value), 0, Buffer, 13 * sizeof(Int32), sizeof(Int32));
                }
            }
            public int dwReserved2
            {
                get
                {
                    return BitConverter.ToInt32(Buffer, 14 * sizeof(Int32));
                }
                set
                {
                    Array.Copy(BitConverter.GetBytes(value), 0, Buffer, 14 * sizeof(Int32), sizeof(Int32));
                }
            }
        };

        /// <summary>
        /// Plain backing fields for the public properties. They default to false and 0 until they
        /// are set, either directly or through SetConfiguration.
        /// </summary>
        private bool m_EnablePowerManager;
        private bool m_PlaySoundOnStartUp;
        private bool m_RemountSdMMC;
        private bool m_DeviceLockApproved;
        private int m_SystemIdleTime;
        private int m_PowerOffScreenTime;
        private int m_PowerOnScreenTime;
        private int m_WaitForDeviceAttachTime;
        private int m_WaitForActivityTimeout;
        private int m_WaitForApplicationTime;
        private int m_InactivityTime;
        private int m_IdleTimeDelayAfterEnableAPO;

        /// <summary>
        /// Leaves every setting at its default (false or 0), so an unset object encodes to an
        /// all-zero buffer.
        /// </summary>
        public PowerManagerConfiguration()
        {
        }

        /// <summary>
        /// Builds a new struct and writes the twelve settings into it. Each property writes a
        /// different offset, so the order of the assignments does not matter. The size slot and the
        /// two reserved slots are not assigned, so they keep the zeros of the newly allocated
        /// buffer. Each call returns a struct with its own new array.
        /// </summary>
        internal PowerManagerConfigurationStruct GetConfiguration()
        {
            // The first property set here goes through Buffer, which allocates this struct's
            // 60-byte array.
            PowerManagerConfigurationStruct config = new PowerManagerConfigurationStruct();
            config.dwWaitForDeviceAttachTime = this.WaitForDeviceAttachTime;
            config.dwPowerOffScreenTime = this.PowerOffScreenTime;
            config.dwPowerOnScreenTime = this.PowerOnScreenTime;
            config.dwSystemIdleTime = this.SystemIdleTime;
            config.dwWaitForActivityTimeout = this.WaitForActivityTimeout;
            config.dwWaitForApplicationTime = this.WaitForApplicationTime;
            config.dwInactivityTime = this.InactivityTime;
            config.dwIdleTimeDelayAfterEnableAPO = this.IdleTimeDelayAfterEnableAPO;

            // Flags go into slots 1–4, while the times above go into slots 5–12.
            config.bEnabled = this.EnablePowerManager;
            config.bPlaySoundOnStartup = this.PlaySoundOnStartUp;
            config.bRemountSdMMC = this.RemountSdMMC;
            config.bDeviceLockApproved = this.DeviceLockApproved;

            
            return config;
        }

        /// <summary>
        /// Decodes a struct back into this object, overwriting all twelve settings; dwSize and the
        /// reserved slots are ignored. The struct arrives by value. If it has never had its buffer
        /// allocated, the reads allocate a zero buffer only in this local copy, and every setting
        /// becomes 0 or false.
        /// </summary>
        internal void SetConfiguration(PowerManagerConfigurationStruct config)
        {
            // Each assignment goes through the public setter, which stores the value as is, with
            // no range check; negative times are kept.
            this.WaitForDeviceAttachTime = config.dwWaitForDeviceAttachTime;
            this.PowerOffScreenTime = config.dwPowerOffScreenTime;
            this.PowerOnScreenTime = config.dwPowerOnScreenTime;
            this.SystemIdleTime = config.dwSystemIdleTime;
            this.WaitForActivityTimeout = config.dwWaitForActivityTimeout;
            this.WaitForApplicationTime = config.dwWaitForApplicationTime;
            this.InactivityTime = config.dwInactivityTime;
            this.IdleTimeDelayAfterEnableAPO = config.dwIdleTimeDelayAfterEnableAPO;

            // A flag reads true whenever the first byte of its slot is non-zero, even if the
            // buffer holds a value other than 1.
            this.EnablePowerManager = config.bEnabled;
            this.PlaySoundOnStartUp = config.bPlaySoundOnStartup;
            this.RemountSdMMC = config.bRemountSdMMC;
            this.DeviceLockApproved = config.bDeviceLockApproved;

        }

        

        /// <summary>
        /// Encoded as the flag in slot 1 (offset 4) of the struct's buffer.
        /// </summary>
        public bool EnablePowerManager
        {
            get
            {
                return m_EnablePowerManager;
            }
            set
            {
                m_EnablePowerManager = value;
            }
        }
        /// <summary>
        /// Encoded as the flag in slot 2 (offset 8) of the struct's buffer.
        /// </summary>
        public bool PlaySoundOnStartUp
        {
            get
            {
                return m_PlaySoundOnStartUp;
            }
            set
            {
                m_PlaySoundOnStartUp = value;
            }
        }
        /// <summary>
        /// Encoded as the flag in slot 3 (offset 12) of the struct's buffer.
        /// </summary>
        public bool RemountSdMMC
        {
            get
            {
                return m_RemountSdMMC;
            }
            set
            {
                m_RemountSdMMC = value;
            }
        }
        /// <summary>
        /// Encoded as the flag in slot 4 (offset 16) of the struct's buffer.
        /// </summary>
        public bool DeviceLockApproved
        {
            get
            {
                return m_DeviceLockApproved;
            }
            set
            {
                m_DeviceLockApproved = value;
            }
        }
        /// <summary>
        /// Encoded in slot 5, bytes 20–23. The value is stored as given, and this file attaches no
        /// unit to it.
        /// </summary>
        public int SystemIdleTime
        {
            get
            {
                return m_SystemIdleTime;
            }
            set
            {
                m_SystemIdleTime = value;
            }
        }
        /// <summary>
        /// Encoded in slot 6, bytes 24–27.
        /// </summary>
        public int PowerOffScreenTime
        {
            get
            {
                return m_PowerOffScreenTime;
            }
            set
            {
                m_PowerOffScreenTime = value;
            }
        }
        /// <summary>
        /// Encoded in slot 7, bytes 28–31.
        /// </summary>
        public int PowerOnScreenTime
        {
            get
            {
                return m_PowerOnScreenTime;
            }
            set
            {
                m_PowerOnScreenTime = value;
            }
        }
        /// <summary>
        /// Encoded in slot 8, bytes 32–35.
        /// </summary>
        public int WaitForDeviceAttachTime
        {
            get
            {
                return m_WaitForDeviceAttachTime;
            }
            set
            {
                m_WaitForDeviceAttachTime = value;
            }
        }
        /// <summary>
        /// Encoded in slot 9, bytes 36–39.
        /// </summary>
        public int WaitForActivityTimeout
        {
            get
            {
                return m_WaitForActivityTimeout;
            }
            set
            {
                m_WaitForActivityTimeout = value;
            }
        }
        /// <summary>
        /// Encoded in slot 11, bytes 44–47. That is after InactivityTime, not in the order the
        /// properties are declared here.
        /// </summary>
        public int WaitForApplicationTime
        {
            get
            {
                return m_WaitForApplicationTime;
            }
            set
            {
                m_WaitForApplicationTime = value;
            }
        }
        /// <summary>
        /// Encoded in slot 10, bytes 40–43.
        /// </summary>
        public int InactivityTime
        {
            get
            {
                return m_InactivityTime;
            }
            set
            {
                m_InactivityTime = value;
            }
        }
        /// <summary>
        /// Encoded in slot 12, bytes 48–51, the last slot either conversion method writes.
        /// </summary>
        public int IdleTimeDelayAfterEnableAPO
        {
            get
            {
                return m_IdleTimeDelayAfterEnableAPO;
            }
            set
            {
                m_IdleTimeDelayAfterEnableAPO = value;
            }
        }


    }

}
