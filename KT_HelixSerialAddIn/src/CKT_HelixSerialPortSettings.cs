using KTMidas;

namespace KT_HelixSerialAddIn
{
	#region Constants

	/// <summary>
	/// These constants are used to determine in the port settings dialog to 
	/// just what the port can cope with
	/// </summary>
	public abstract class SerialCommsConstants
    {
		/// <summary>
		/// Parity codes 0 to 4; Initialise narrows them to a byte for the native port.
		/// </summary>
		public const uint NOPARITY	= 0;
		public const uint ODDPARITY	= 1;
		public const uint EVENPARITY	= 2;
		public const uint MARKPARITY	= 3;
		public const uint SPACEPARITY	= 4;


        /// <summary>
        /// These are codes, not counts: 2 means two stop bits, 1 means one and a half.
        /// </summary>
        public const uint ONESTOPBIT	= 0;
        public const uint ONE5STOPBITS	= 1;
		public const uint TWOSTOPBITS	= 2;
    }
	#endregion

	#region Interface

	/// <summary>
	/// This is the description of the actual 'serial interest' carrying components of a serial
	/// port, this differs from what we need at a run-time level.
	/// </summary>
	public interface IKT_SerialPortConfiguration : IKT_ManagedPortConfiguration
	{
		/// <summary>
		/// StopBits and Parity take the codes from SerialCommsConstants, not literal counts.
		/// </summary>
		uint StopBits{get;set;}
		uint Parity{get;set;}
		uint BaudRate{get;set;}
		byte ByteSize{get;set;}
		uint CommPort{get;set;}
		bool EchoOn{get;set;}
	}

	#endregion

	/// <summary>
	/// Description of CKT_HelixSerialPortSettings.
	/// This class performs the specific definition of the *normal* serial port
	/// parameters because it is expected by a serial instrument (device) and also
	/// it is predefined that all KTMidas serial instruments use.
	/// 
	/// </summary>
	public sealed class CKT_HelixSerialPortSettings:
		IKT_SerialPortConfiguration
	{
		#region Class level memebrs (readable by derived classes)

		/// <summary>
		/// Holds the (encoded) CommPort Number
		/// </summary>
		private uint m_CommPort			= 0;
		// Serial Port settings
		/// <summary>
		/// Holds the baud rate as an encoded bit
		/// </summary>
		private uint m_BaudRate			= 38400;

		/// <summary>
		/// Holds the Parity as an encoded number (see serialcommsconstants)
		/// </summary>
		private uint m_Parity			= SerialCommsConstants.NOPARITY;

		/// <summary>
		/// Holds the number of stop bits assigned (encoded).
		/// </summary>
		private uint m_StopBits			= SerialCommsConstants.TWOSTOPBITS;

		/// <summary>
		/// We need to ensure we get a response from the Helix by default.
		/// </summary>
		private bool m_EchoOn			= true;

		/// <summary>
		/// Holds the byte length for the comms
		/// </summary>
		private byte m_ByteSize  = 8;
		#endregion

		#region Constructors etc.
		/// <summary>
		/// obvious, no need to pass the comport from the CKT_HelixSerialAddin object anymore as the 
		/// PortConfigObject is handling all this
		/// </summary>
		public CKT_HelixSerialPortSettings()
		{
		}

		#endregion

		#region IKT_SerialPortConfiguration Interface properties

		public uint StopBits
		{
			get
			{
				return m_StopBits;
			}
			set
			{
				m_StopBits = value;
			}
		}

		public uint Parity
		{
			get
			{
				return m_Parity;
			}
			set
			{
				m_Parity = value;
			}
		}

		// Serial Port settings
		public uint BaudRate
		{
			get
			{
				return m_BaudRate;
			}
			set
			{
				m_BaudRate = value;
			}
		}

		public uint CommPort
		{
			get
			{
				return m_CommPort;
			}
			set
			{
				m_CommPort = value;
			}
		}

		public byte ByteSize
		{
			get
			{
				return m_ByteSize;
			}
			set
			{
				m_ByteSize = value;
			}
		}

		public bool EchoOn
		{
			get
			{
				return m_EchoOn;
			}
			set
			{
				m_EchoOn = value;
			}
		}

		#endregion

		#region IKT_SerialPortConfiguration Interface Methods

		/// <summary>
		/// Only the port number and echo flag are copied; baud rate, parity, stop bits and byte
		/// size in the clone revert to their defaults of 38400, 0, 2 and 8.
		/// </summary>
		public IKT_ManagedPortConfiguration Clone()
		{
			CKT_HelixSerialPortSettings PortSettings	= new CKT_HelixSerialPortSettings();
			PortSettings.m_CommPort			= m_CommPort;
			PortSettings.EchoOn				= this.EchoOn;
			return PortSettings;
		}

		#endregion
	}
}
