using System;
using KTMidas;
using KT_SerialUnmanagedLib;
using System.Runtime.InteropServices;

namespace KT_HelixSerialAddIn

{
	/// <summary>
	/// This is the class that encapsulates the serial device, it must
	/// both be *marked as com visible* and fully implement some required interfaces.
	/// </summary>
	/// 
																				   
	public class CKT_HelixSerialDevice :
		  KTMidas.IKT_ManagedCommsDevice

	{
		#region member variables

		/// <summary>
		/// Reference to the KT_SerialUnmanaged dll which wraps the low level
		/// API calls.
		/// </summary>
		private CKT_SerialUnmanaged m_Port			= null;

		/// <summary>
		/// This hold the specific information about this serial port instance, 
		/// specifically for this serial port.
		/// </summary>
		private CKT_HelixSerialPortSettings m_CurrentConfig			= null;

		#endregion

		#region Constructors etc.

		/// <summary>
		/// Please supply a constructor in the *normal* style as this style is 
		/// NOT USED BY EXPECTED BY KTMidas.
		/// </summary>
		public CKT_HelixSerialDevice()
		{
			// The native port object is created eagerly; every member below treats a null m_Port,
			// after Dispose, as "port unavailable" and returns false or notOpen.
			m_Port				= new CKT_SerialUnmanagedClass();
		}

		/// <summary>
		/// The Dispose method should dereference any internal object that may hold references
		/// and or clean any other resources free.
		/// </summary>
		public void Dispose()
		{
			if(m_Port != null)
			{
				// We need to zap the reference; only a COM port object is released, a managed one is dropped
				if(Marshal.IsComObject(m_Port)) Marshal.ReleaseComObject(m_Port);
				// After release the reference is cleared so later calls take the null branches
				// instead of touching a released COM object.
				m_Port = null;
			}
		}
		#endregion

		#region ***** IKT_ManagedCommsDevice Methods Below Here *****

		#region Methods

		/// <summary>
		/// Receive or read the appropriate number of bytes from the device.
		/// </summary>
		public bool ReceiveMsg(ref byte[] pBuffer,Int16 Timeout)
		{
			bool bResult	= false;
			if(m_Port != null)
			{
				// The native call receives the first element by reference and the length as Int16,
				// so an empty buffer throws IndexOutOfRangeException and lengths above 32767
				// overflow the cast.
				bResult		= m_Port.Receive(ref pBuffer[0],(Int16)pBuffer.Length,Timeout);
			}
			return bResult;
		}

		/// <summary>
		/// Create a clone of this communication device 
		/// </summary>
		public KTMidas.IKT_ManagedCommsDevice Clone()
		{
			// Because this is obviously a null device, we return null
			return null;
		}

		/// <summary>
		/// Sends a command or a block of setting data to the device and also
		/// lets you request how many bytes you might want to receive back.
		/// </summary>
		/// <returns></returns>
		public bool SendMsg (byte[] pBuffer,int ReceiveLength)
		{
			bool bResult	= false;
			if(m_Port != null)
			{
				// Same buffer rules as ReceiveMsg: an empty array throws, and both the length and
				// ReceiveLength are narrowed to Int16.
				bResult		= m_Port.Send(ref pBuffer[0],(Int16)pBuffer.Length, (Int16)ReceiveLength);
			}
			return bResult;
		}

		/// <summary>
		/// Common manoeuvre to hand the port back to the system when you're nobody loves me
		/// any more.
		/// </summary>
		public bool Close()
		{
			bool bResult	= false;
			if(m_Port != null)
			{
				bResult = m_Port.Close();
			}
			return bResult;
		}

		/// <summary>
		/// This takes over control of the port for exchange of messages
		/// </summary>
		public bool Open()
		{
			bool bResult	= false;
			if(m_Port != null)
			{
				bResult = m_Port.Open();
			}
			return bResult;
		}

		#endregion

		#region Properties

		/// <summary>
		/// Reports the actual state of the port
		/// We actually delegate this to the unmanaged code.
		/// </summary>
		public KTMidas.enPortStatus Status
		{
			get
			{
				if(m_Port != null)
				{
					// Every native status other than noPortEnum is reported as open, so the host
					// sees only two states.
					return (m_Port.Status == KT_SerialUnmanagedLib.enPortStatus.noPortEnum ? KTMidas.enPortStatus.notOpen : KTMidas.enPortStatus.open);
				}			
				else
				{
					return KTMidas.enPortStatus.notOpen;
				}
			}
		}

		/// <summary>
		/// This method is effectively the constructor of the device once
		/// it has been instantiated, in a normal COM based situation this
		/// would have been the constructor but we can't because KTMidas
		/// is automatically setting the device into operation based on values it
		/// has read from the communicationsdevicesetup.xml
		/// </summary>
		/// <returns></returns>
		public bool Initialise(KTMidas.IKT_ManagedPortConfiguration PortConfiguration)
		{
			bool bResult                  = false;
			// The cast throws InvalidCastException if a configuration of another type is passed; a
			// null configuration gives false without touching the port.
			m_CurrentConfig               = (CKT_HelixSerialPortSettings)PortConfiguration;
			// Settings are copied to the native port here but the port is not opened; Open must be
			// called afterwards for them to take effect.
			if(m_CurrentConfig != null && m_Port != null)
			{
				// this is the actual Comm Port that we want to open.
				m_Port.PortNumber			= (Int16)m_CurrentConfig.CommPort;
				// this is a flag to the unmanaged code to hopefully hang off messages going out
				m_Port.EchoOn				= m_CurrentConfig.EchoOn;

				#region Serial Activatation and Config io settings

					/// This information is here to describe how you would set the settings up.

					// set to 2 is EVENPARITY
					m_Port.Parity				= (Byte)m_CurrentConfig.Parity;
					// not 100% sure of how this parameter is used but it makes nop dif on OR 512x
					m_Port.StopBits				= (byte) m_CurrentConfig.StopBits;
					// this is the actual baud rate at which we want to open the port
					m_Port.BaudRate				= m_CurrentConfig.BaudRate;
					// could also set Byte Size
					m_Port.ByteSize = m_CurrentConfig.ByteSize;

					// This comment is by a skeptic so read with caution.
					/// These settings don't make any difference because the port shows being  8 bits, 
					/// no parity bit and 1 stop bit, in a CommPort monitor they appear as 8n1 
					/// but auto control flow is off (CTS,RTS etc) there are 1011100 encoded bytes on the 
					/// boundaries ==> adding a stop bit of 2 doesn't give you a whole new 8 encoded data bytes,
					///  so you're not getting the bits that you're sending as control.

				#endregion							  

				bResult						= true;
			}
			
			// True only means the settings were copied, not that the port exists or opened.
			return bResult;
		}

		/// <summary>
		/// This tells the system if it is appropriate to echo any outgoing message back to the serial
		/// comms architecture.
		/// Please note that this is accessible from the class, we don;t just use it for internal communication
		/// within the class (but in this case we do use it for internal purpose in the class).
		/// </summary>
		public bool EchoOn
		{
			set
			{
				// This reaches the native port directly, so it throws NullReferenceException after
				// Dispose and does not update the stored configuration.
				m_Port.EchoOn		= value;
			}
			get
			{
				return m_Port.EchoOn;
			}
		}
		/// <summary>
		/// This property is how we convey the *Serial friendly* information about the port to
		/// the rest of the AddIn
		/// </summary>
		public CKT_HelixSerialPortSettings PortConfig
		{
			get
			{
				// Null until Initialise has been called with a configuration.
				if(m_CurrentConfig != null)
				{
					return m_CurrentConfig;
				}
				else
				{
					return null;
				}
			}
		}
		#endregion

		#endregion
	}
}
