using KTMidas;
using System;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using System.Reflection;
using System.Diagnostics;


namespace KT_HelixSerialAddIn

{
	/// <summary>
	/// This is the main class, it is desgined as a singleton style object in which a single instance 
	/// is created and persists for the lifetime of the KTMidas application.
	/// </summary>
	public class CKT_HelixSerialAddIn :  IKT_CommsAddIn
	{
		#region member variables

		// private members are defined here
		
		
		/// <summary>
		/// This is the internal reference to the top level application
		/// </summary>
		private IKT_Application m_appTheApp = null;
			

		/// <summary>
		/// This is the communucations infrastructure which is actually purely for monitoring
		/// purposes.
		/// </summary>
		private IKT_CommsManagerSetUp2 m_CommsManager = null;

		/// <summary>
		/// This is the item which encapsulates the instrument or commuincatiosn device.
		/// In normal situatiosn you must instantiate one of those.
		/// </summary>
		private CKT_HelixSerialDeviceType m_SerialCommsDeviceType = null;

		#endregion

		#region properties

		/// <summary>
		/// Sets and gets the application object. The setter is containerised, because the object
		/// doesn;t actually need anything when it's assigned, but by implementing this, you 
		/// are given the opportunity to put stuff into the object when it is set.
		/// </summary>
		public IKT_Application theApplication 
		{
		    set
		    {
				m_appTheApp			= value;
				
		    }
		    get
		    {
				return m_appTheApp;
			}
		}

		/// <summary>
		/// Sets and gets the comms manager object. The setter is containerised, because the 
		/// object doesn;t actually need anything when it's assigned, but by implementing 
		/// this, you are given the opportunity to put stuff into the object when it is set.
		/// </summary>

		public IKT_CommsManagerSetUp theCommsManager
		{
			set
			{
				// The cast is unchecked: a comms manager that does not also implement
				// IKT_CommsManagerSetUp2 throws InvalidCastException here rather than being
				// stored.
				m_CommsManager = (IKT_CommsManagerSetUp2)value;
				
				
			}
			get
			{
				return m_CommsManager;
			}
		}

		/// <summary>
		/// This returns info about the file contaiing the addin (this dll), which is useful
		/// for supporting purposes if someone reports a bug.
		/// </summary>
		public System.Diagnostics.FileVersionInfo fviFileInfo
		{
			get
			{
				// Location is the path of this add-in's own DLL, so the version reported is the
				// add-in's, not the host application's.
				string szFileName		= Assembly.GetExecutingAssembly().Location;
				return FileVersionInfo.GetVersionInfo(szFileName);
			}
		}

		#endregion

		#region Methods

		// public methods are defined here.

		/// <summary>
		/// This is effectively the addin destructor, put anything that needs to be
		/// removed or released, or anything that needs doign when the midas 
		/// application is shutting down.
		/// </summary>
		public  void Disconnect()
		{
			// Clearing the application reference first means nothing later in shutdown can reach
			// back into the host through this object.
			if(m_appTheApp!=null)
			{
				m_appTheApp = null;
			}
			// The device type is removed from the comms manager before it is disposed, so the
			// manager never holds a disposed device type.
			if(m_CommsManager!=null)
			{
				// dereference the comms device from the comms manager because we're going byebye
				m_CommsManager.RemoveCommsDeviceType(m_SerialCommsDeviceType);
				// and zap the reference locally also.
				m_CommsManager = null;
			}
			/// This AddIn might create one of these devices, anyway we must 
			/// zap it.
			if(m_SerialCommsDeviceType!=null)
			{
				// Dispose runs only after deregistration; the reference is then cleared so a
				// second Disconnect skips this block.
				m_SerialCommsDeviceType.Dispose();
				m_SerialCommsDeviceType = null;
			}

		}

		/// <summary>
		/// This is effectively the constructor, it must 'wire' your device into KTMidas
		/// by populating the fields in the CKT_CommsDeviceTypeBase member.
		/// We put the action to do this the ConnectComms method because:-
		///		- constructors shouldn;t do very much
		///		-we have a CommsManager (CommsManager is no longer null) and this is important 
		///		because sometimes you need to do stuff to the CommsManager during your own Connect
		///		method.
		/// </summary>
		public  void Connect()
		{
			// Any exception is reported to the output pane rather than rethrown, so a failed
			// Connect leaves m_SerialCommsDeviceType possibly created but unregistered.
			try
			{
				// Without a comms manager the device type is never created, so the add-in stays
				// unregistered until Connect runs again after the manager is assigned.
				if(m_CommsManager != null)
				{

					// If we already had a device type - get rid of it 
					if(m_SerialCommsDeviceType!=null)
					{
						// A repeated Connect first deregisters and disposes the old device type so
						// the manager never lists two Helix device types.
						m_CommsManager.RemoveCommsDeviceType(m_SerialCommsDeviceType);
						m_SerialCommsDeviceType.Dispose();
						m_SerialCommsDeviceType = null;
					}
					// Create the new one
					m_SerialCommsDeviceType = new CKT_HelixSerialDeviceType();
					
					// Set the CommsManager on the device
					m_SerialCommsDeviceType.CommsManager = (IKT_CommsManager)m_CommsManager;	
					
					/// NOTE YOU MUST NOT INITIALISE THE CKT_CommsDeviceTypeBase class if you use
					/// use CKT_SerialCommsDeviceTypeBase2
					m_CommsManager.AddCommsDeviceType(m_SerialCommsDeviceType);


				}
				else
				{
					// Can't assume that an assignment has been made, over to you !
					CKT_ErrorObject.AddError(KT_ErrorSeverity.Critical,"Error in Connecting to AddIN","Connect");
				}
				
			}
			catch(Exception e)
			{
				/// This is the way we put code exceptions into the output back pane
				CKT_ErrorObject.AddError(KT_ErrorSeverity.NoBang,e.Message,"Connect","HelixSerialComms.Connect","KT_HelixSerialAddIn");
			}
		}
		#endregion
	}	
}
