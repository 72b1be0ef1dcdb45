/*
 * Wraps the Windows CE service functions in Coredll.dll to register, deregister, start and stop a
 * service by name. Each public method first sleeps 100 ms and then calls GetServiceDeviceState.
 * That method resolves the name with GetServiceHandle and sends the IOCTL_SERVICE_STATUS control
 * code. If the service is already in the wanted state, the public method returns true without a
 * native call. Otherwise it issues the matching native call and turns its handle-sized result into
 * a bool, and any exception becomes an ApplicationException.
 */
#region Using statements

using System;
using System.Runtime.InteropServices;
using System.Threading;

#endregion


namespace Ralranor.WindowsCE
{
	/// <summary>
	/// Kapselt den Zugriff auf Services des WinCE.
	/// </summary>
	public class ServiceManager
	{
		#region Private Members

		/// <summary>
		/// Enum zur Darstellung des aktuellen status eines Servicegerätes.
		/// </summary>
		private enum ServiceDeviceState
		{
			
			/// <summary>
			/// The numeric values match the integers the status query returns.
			/// GetServiceDeviceState maps 0 to 5 directly and anything else to
			/// SERVICE_STATE_UNKNOWN, which is also what it reports when the query call returns
			/// zero.
			/// </summary>
			SERVICE_STATE_OFF = 0,
			SERVICE_STATE_ON = 1,
			SERVICE_STATE_STARTING_UP = 2,
			SERVICE_STATE_SHUTTING_DOWN = 3,
			SERVICE_STATE_UNLOADING = 4,
			SERVICE_STATE_UNINITIALIZED = 5,
			SERVICE_STATE_UNKNOWN = 6
		}

		[DllImport("Coredll.dll", SetLastError = true)]
		private static extern IntPtr ActivateService(string lpszDevKey, int dwClientInfo);

		[DllImport("Coredll.dll", SetLastError = true)]
		private static extern IntPtr RegisterService(string lpszType, uint dwIndex, string lpszLib, uint dwInfo);

		[DllImport("Coredll.dll", SetLastError = true)]
		private static extern IntPtr DeregisterService(IntPtr hDevice);

		/// <summary>
		/// Turns a service name into the handle that ServiceIoControl and DeregisterService take.
		/// Every caller here hands it a fresh 100-byte buffer with a ref size of 50 and reads
		/// nothing back from either.
		/// </summary>
		[DllImport("Coredll.dll", SetLastError = true)]
		private static extern IntPtr GetServiceHandle (string szPrefix, byte[] szDllName, ref int pdwDllBuf);

		/// <summary>
		/// The return is declared as IntPtr. Callers compare it with zero, and the start and stop
		/// paths also compare it with -1.
		/// </summary>
		[DllImport("Coredll.dll", SetLastError=true)]
		private static extern IntPtr ServiceIoControl (IntPtr hService, uint dwIoControlCode, byte[] lpInBuf, uint nInBufSize, byte[] lpOutBuf,
																uint nOutBufSize, ref int lpBytesReturned, IntPtr lpOverlapped);

		#region Control codes
		// CTL_CODE values used to manaully start and stop services

		private const uint FILE_ANY_ACCESS = 0;
		private const uint METHOD_BUFFERED = 0;

		// This value isn't significant, but non-conflicting 
		private const uint FILE_DEVICE_SERVICE = 260; //0x00000104;

		private const int ERROR_SERVICE_NOT_ACTIVE = 1062;

		private const int ERROR_INVALID_PARAMETER = 87;
		
		private const int ERROR_TRANSFORM_NOT_SUPPORTED = 2404;

		/// <summary>
		/// Built per instance through CTL_CODE. With device type 260, function 1 and zero access
		/// and method, START is (260 &lt;&lt; 16) | (1 &lt;&lt; 2) = 0x01040004.
		/// </summary>
		private uint IOCTL_SERVICE_START =					CTL_CODE(FILE_DEVICE_SERVICE, 1, METHOD_BUFFERED, FILE_ANY_ACCESS);
		private uint IOCTL_SERVICE_STOP =					CTL_CODE(FILE_DEVICE_SERVICE, 2, METHOD_BUFFERED, FILE_ANY_ACCESS);
		private uint IOCTL_SERVICE_REFRESH =				CTL_CODE(FILE_DEVICE_SERVICE, 3, METHOD_BUFFERED, FILE_ANY_ACCESS);
		private uint IOCTL_SERVICE_INSTALL =				CTL_CODE(FILE_DEVICE_SERVICE, 4, METHOD_BUFFERED, FILE_ANY_ACCESS);
		private uint IOCTL_SERVICE_UNINSTALL =				CTL_CODE(FILE_DEVICE_SERVICE, 5, METHOD_BUFFERED, FILE_ANY_ACCESS);
		private uint IOCTL_SERVICE_UNLOAD =					CTL_CODE(FILE_DEVICE_SERVICE, 6, METHOD_BUFFERED, FILE_ANY_ACCESS);
		private uint IOCTL_SERVICE_CONTROL =				CTL_CODE(FILE_DEVICE_SERVICE, 7, METHOD_BUFFERED, FILE_ANY_ACCESS);
		private uint IOCTL_SERVICE_STATUS =					CTL_CODE(FILE_DEVICE_SERVICE, 8, METHOD_BUFFERED, FILE_ANY_ACCESS);
		private uint IOCTL_SERVICE_DEBUG =					CTL_CODE(FILE_DEVICE_SERVICE, 9, METHOD_BUFFERED, FILE_ANY_ACCESS);
		private uint IOCTL_SERVICE_CONSOLE =				CTL_CODE(FILE_DEVICE_SERVICE, 10, METHOD_BUFFERED, FILE_ANY_ACCESS);
		private uint IOCTL_SERVICE_REGISTER_SOCKADDR =		CTL_CODE(FILE_DEVICE_SERVICE, 11, METHOD_BUFFERED, FILE_ANY_ACCESS);
		private uint IOCTL_SERVICE_DEREGISTER_SOCKADDR =	CTL_CODE(FILE_DEVICE_SERVICE, 12, METHOD_BUFFERED, FILE_ANY_ACCESS);
		private uint IOCTL_SERVICE_CONNECTION =				CTL_CODE(FILE_DEVICE_SERVICE, 13, METHOD_BUFFERED, FILE_ANY_ACCESS);
		private uint IOCTL_SERVICE_STARTED =				CTL_CODE(FILE_DEVICE_SERVICE, 14, METHOD_BUFFERED, FILE_ANY_ACCESS);
		private uint IOCTL_SERVICE_QUERY_CAN_DEINIT =		CTL_CODE(FILE_DEVICE_SERVICE, 15, METHOD_BUFFERED, FILE_ANY_ACCESS);
		private uint IOCTL_SERVICE_NOTIFY_ADDR_CHANGE =		CTL_CODE(FILE_DEVICE_SERVICE, 16, METHOD_BUFFERED, FILE_ANY_ACCESS);
		private uint IOCTL_SERVICE_CALLBACK_FUNCTIONS =		CTL_CODE(FILE_DEVICE_SERVICE, 17, METHOD_BUFFERED, FILE_ANY_ACCESS);
		private uint IOCTL_SERVICE_SUPPORTED_OPTIONS =		CTL_CODE(FILE_DEVICE_SERVICE, 18, METHOD_BUFFERED, FILE_ANY_ACCESS);

		/// <summary>
		/// Packs the fields by shifting: device type from bit 16, access from bit 14, function from
		/// bit 2, and method in bits 0 and 1. The parts are ORed, so an access above 3 or a
		/// function of 4096 or more would spill into the neighbouring field.
		/// </summary>
		static uint CTL_CODE(uint DeviceType, uint Function, uint Method, uint Access)
		{
			return ((DeviceType << 16) | (Access << 14) | (Function << 2) | (Method));
		}
		#endregion
		#endregion

		#region Life-Time

		/// <summary>
		/// Initialisiert eine neue Instanz.
		/// </summary>
		public ServiceManager()
		{
		}

		#endregion

		#region Public Methods

        /// <summary>
		/// Registiert einen Dienst.
		/// </summary>
		public bool RegisterServiceDevice(string servicePrefix, string serviceName, string serviceDllName, uint serviceIndex)
		{
			// Anything thrown inside, including from the state query, ends in an
			// ApplicationException without the original exception attached.
			try
			{
				// Eine kleine Pause damit der ServiceManager zu Atem kommt
				Thread.Sleep(100);
				// SERVICE_STATE_UNKNOWN covers both a failed status query and an unmapped state,
				// and is read as not registered yet. Any other state counts as already registered
				// and returns true without calling RegisterService.
				if(GetServiceDeviceState(serviceName)== ServiceDeviceState.SERVICE_STATE_UNKNOWN)
				{
					// The state is checked by serviceName, while registration uses servicePrefix
					// and serviceIndex with 0 as the info value. Only whether the returned handle
					// is nonzero is used.
					if( RegisterService(servicePrefix, serviceIndex, serviceDllName, 0) != IntPtr.Zero)
					{
						return true;
					}
					else
					{
						return false;
					}
				}
				else
				{
					return true;
				}
			}
			catch
			{
				throw new ApplicationException("Fehler beim Registrieren des Service!");
			} 
		}
        
		/// <summary>
		/// Deregistriert einen Dienst.
		/// </summary>
		public bool DeregisterServiceDevice(string servicePrefix, string serviceName)
		{
			try
			{
				// Eine kleine Pause damit der ServiceManager zu Atem kommt
				Thread.Sleep(100);
				// Scratch buffer for GetServiceHandle; its size is passed as half the byte length,
				// 100 / 2 = 50.
				byte[] dllBuf = new byte[100];
				int dllBufSize = dllBuf.Length / 2;

				// Only a service whose state could be read is deregistered. For
				// SERVICE_STATE_UNKNOWN there is nothing found to remove, and the method reports
				// success.
				if(GetServiceDeviceState(serviceName)!= ServiceDeviceState.SERVICE_STATE_UNKNOWN)
				{
					if(DeregisterService(GetServiceHandle(serviceName, dllBuf, ref dllBufSize)) != IntPtr.Zero)
					{
						return true;
					}
					else
					{
						return false;
					}
				}
				else
				{
					return true;
				}
			}
			catch
			{
				throw new ApplicationException("Fehler beim Deregistrieren des Service!");
			}
		}

		/// <summary>
		/// Startet einen Dienst.
		/// </summary>
		public bool StartServiceDevice(string serviceName)
		{
			try
			{
				// Eine kleine Pause damit der ServiceManager zu Atem kommt
				Thread.Sleep(100);

				// Only SERVICE_STATE_ON skips the call; OFF, STARTING_UP, UNKNOWN and the other
				// states all send the start code.
				if(GetServiceDeviceState(serviceName)== ServiceDeviceState.SERVICE_STATE_ON)
				{
					// Schon gestartet! Also schnell zurück
					return true;
				}
				else
				{
					byte[] inBuf = new byte[10];
					byte[] outBuf = new byte[10];
					byte[] dllBuf = new byte[100];
					int bytesReturned = 0;
					int dllBufSize = dllBuf.Length / 2;
					IntPtr serviceHandle;

					serviceHandle = GetServiceHandle(serviceName, dllBuf, ref dllBufSize);
				
					// The input length is 0, so inBuf's contents are not sent. The output buffer
					// offers 10 bytes.
					IntPtr retVal = ServiceIoControl(serviceHandle, IOCTL_SERVICE_START, inBuf, 0, outBuf, (uint)outBuf.Length, ref bytesReturned, (System.IntPtr)0);
					// Both -1 and zero mean failure; any other value counts as success.
					if (retVal.ToInt32() == -1 || retVal == System.IntPtr.Zero)
					{
						return false;
					}
					return true;
				}
			}
			catch(Exception ex)
			{
				// Unlike register and deregister, start and stop keep the caught exception as
				// InnerException, so a failure from GetServiceDeviceState arrives wrapped twice.
				throw new ApplicationException("Fehler beim Starten des Dienstes!", ex);
			}
		}

		/// <summary>
		/// Stoppt einen Dienst.
		/// </summary>
		public bool StopServiceDevice(string serviceName, int serviceIndex)
		{
			try
			{
				// Eine kleine Pause damit der ServiceManager zu Atem kommt
				Thread.Sleep(100);

				// Only SERVICE_STATE_OFF skips the call; SHUTTING_DOWN and UNKNOWN still send the
				// stop code.
				if(GetServiceDeviceState(serviceName)== ServiceDeviceState.SERVICE_STATE_OFF)
				{
					// Schon gestopped! Also schnell zurück
					return true;
				}
				else
				{
					byte[] inBuf = new byte[20];
					byte[] outBuf = new byte[20];
					byte[] dllBuf = new byte[100];
					int bytesReturned = 0;
					int dllBufSize = dllBuf.Length / 2;

					IntPtr retVal = ServiceIoControl(GetServiceHandle(serviceName, dllBuf, ref dllBufSize), IOCTL_SERVICE_STOP, inBuf, 0, outBuf, (uint)outBuf.Length, ref bytesReturned, (System.IntPtr)0);
					if (retVal.ToInt32() == -1 || retVal == System.IntPtr.Zero)
					{
						return false;
					}
					return true;
				}
			}
			catch(Exception ex)
			{
				throw new ApplicationException("Fehler beim Stoppen des Dienstes!", ex);
			}
		}

		#endregion

		#region Private Methods

		/// <summary>
		/// Ermittelt den aktuellen Status eines Dienstes.
		/// </summary>
		private ServiceDeviceState GetServiceDeviceState(string serviceName)
		{
			byte[] inBuf = new byte[4];
			byte[] outBuf = new byte[4];
			byte[] dllBuf = new byte[100];
			int bytesReturned = 0;
			int dllBufferSize = dllBuf.Length / 2;

			int intServiceState;
			ServiceDeviceState retVal;

			try
			{
				if(ServiceIoControl(GetServiceHandle(serviceName, dllBuf, ref dllBufferSize), IOCTL_SERVICE_STATUS, inBuf, 0, outBuf, (uint)outBuf.Length, ref bytesReturned, (System.IntPtr)0)!= System.IntPtr.Zero)
				{
					// Decodes the four output bytes with the Little option; bytes 01 00 00 00 give
					// 1, which maps to SERVICE_STATE_ON.
					intServiceState = BitConverterEx.ToInt32(outBuf, 0, BitConverterEndiness.Little);

					switch(intServiceState)
					{
						case 0:
							retVal = ServiceDeviceState.SERVICE_STATE_OFF;
							break;
						case 1:
							retVal = ServiceDeviceState.SERVICE_STATE_ON;
							break;
						case 2:
							retVal = ServiceDeviceState.SERVICE_STATE_STARTING_UP;
							break;
						case 3:
							retVal = ServiceDeviceState.SERVICE_STATE_SHUTTING_DOWN;
							break;
						case 4:
							retVal = ServiceDeviceState.SERVICE_STATE_UNLOADING;
							break;
						case 5:
							retVal = ServiceDeviceState.SERVICE_STATE_UNINITIALIZED;
							break;
						default:
							retVal = ServiceDeviceState.SERVICE_STATE_UNKNOWN;
							break;
					}
				}
				else
				{
					// A failed query reports SERVICE_STATE_UNKNOWN rather than throwing, which the
					// public methods then read as an absent or unregistered service.
					retVal = ServiceDeviceState.SERVICE_STATE_UNKNOWN;
				}
			}
			catch
			{
				// Any exception here is replaced by a new ApplicationException that carries only a
				// message.
				throw new ApplicationException("Fehler beim Ermitteln des Dienststatus!");
			}
			return retVal;
		}

		#endregion
	} // Ende class
}	// Ende namespace
