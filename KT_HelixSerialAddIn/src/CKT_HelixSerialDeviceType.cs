using System;
using KTMidas;
using System.Reflection;
using System.Xml;
using System.Windows.Forms;

namespace KT_HelixSerialAddIn
{
	/// <summary>
	/// Description of CKT_HelixSerialDeviceType.
	/// </summary>
	///  YOU MUST MARK IT AS COM VISIBLE TO BE ABLE TO USE IT
	/// in KTMidas.
	/// 
	public class CKT_HelixSerialDeviceType : CKT_SerialCommsDeviceTypeBase2
	{
		#region Member variables

		/// <summary>
		/// This member holds a Radio button that can specify the echo 'behaviour'
		/// at run-time for the serial port. (Some flavours of USB/RS-232 converters)
		/// need this.
		/// This member is operating as a kind of 'transiet' thingee that exists
		/// to enable the contents of the PortConfiguration to be modified at run-time
		/// and transferred to the CommsDevicetypeSetup.xml on exit.
		/// </summary>
		private RadioButton rbEchoOff	= new RadioButton();

		/// <summary>
		/// As above for the off state.
		/// </summary>
		private RadioButton rbEchoOn	= new RadioButton();

		/// <summary>
		/// This label goes next to the systems 'EchoOn' setting.
		/// </summary>
		private Label lblEcho			= new Label();

		// duh
		private bool bInit				= false;

		#endregion
	
		#region Constructors
		public CKT_HelixSerialDeviceType()
		{
			// bInit suppresses the CheckedChanged handler while the buttons are set up, so
			// building the form does not write back into PortConfiguration.
			bInit						= true;
			// Allows this device type to be assigned to up to 32 ports.
			m_MaxAssignments			= 32;

			// Create a serial port configuration object when instantiating this class
			PortConfiguration			= new CKT_HelixSerialPortSettings();
			
			// this tells the base class what type we actually are
			m_sCommsDeviceTypeName		= "Helix Serial Port";
			// this specifies the progid of 'our' comms deviceType (this class)
			MyProgID					= "KT_HelixSerialAddIn.CKT_HelixSerialDeviceType";
			// this specifies the progid of the comms device we work with the (helper) class).
			ProgID						= "KT_HelixSerialAddIn.CKT_HelixSerialDevice";

			#region Serial Activatation Controls Setup

				rbEchoOff.Left			= 105;
				rbEchoOff.Top			= 60;
				rbEchoOff.Name			= "rbEchoOff";
				rbEchoOff.Width			= 120;
				rbEchoOff.Height		= 24;
				rbEchoOff.TabIndex		= 2;
				rbEchoOff.Text			= "Generic Echo Off";
				// Both buttons share one handler; it reads only rbEchoOn.Checked, which is enough
				// because the two buttons are exclusive.
				rbEchoOff.CheckedChanged += new System.EventHandler( this.rbEchoOn_CheckedChanged );

				rbEchoOn.Left			= 105;
				rbEchoOn.Top			= 84;
				rbEchoOn.Name			= "rbEchoOn";
				rbEchoOn.Width			= 120;
				rbEchoOn.Height			= 24;
				rbEchoOn.TabIndex		= 3;
				rbEchoOn.Text			= "Generic Echo On";
				rbEchoOn.CheckedChanged += new System.EventHandler( this.rbEchoOn_CheckedChanged );

				lblEcho.Left			= 0;
				lblEcho.Top				= 64;
				lblEcho.Name			= "lblEcho";
				lblEcho.Width			= 56;
				lblEcho.Height			= 16;
				lblEcho.TabIndex		= 4;
				lblEcho.Text			= "Echo";


				Controls.Add(rbEchoOff);
				Controls.Add(rbEchoOn);
				Controls.Add(lblEcho);

				// The configuration was just created, so with the default EchoOn of true this
				// always starts with rbEchoOn checked.
				if(((CKT_HelixSerialPortSettings)PortConfiguration).EchoOn)
				{
					rbEchoOn.Checked	= true;
				}
				else
				{
					rbEchoOff.Checked	= true;
				}

			#endregion

			// From here on, user clicks on the radio buttons are stored into PortConfiguration.
			bInit						= false;
		}

		#endregion

		#region Overrides

		/// <summary>
		/// This method is called when the comm port that this device type is assigned
		/// and needs to 'cast' itself as to what sort of device it is talking about.
		/// </summary>
		public override void ComPortChanged()
		{
			// first init the port value to an illegal value
			if(PortConfiguration != null)
			{
				((CKT_HelixSerialPortSettings)PortConfiguration).CommPort = 0;
				// only update the PortConfiguration object if port is not 'Not Assigned'
				if((CommsSettings != "Not Assigned")&&(CommsSettings != "Resource Missing")&&(CommsSettings != "Resource Missing (" + ComPortID + ")")&&(PortConfiguration != null)&&(PortConfiguration is CKT_HelixSerialPortSettings))
				{
					//Update the ComPort property of the serial port configuration 
					((CKT_HelixSerialPortSettings)PortConfiguration).CommPort = UInt32.Parse(CommsSettings.Remove(0,4));
				}
			}
		}


		/// <summary>
		/// This method is critical.
		/// We are obligated to provide a method that will create a clone of 'ourselves'
		/// so KTMidas can use a proxy of us without feeling funny.
		/// </summary>
		/// <returns></returns>
		protected override IKT_CommsDeviceType2 CreateClone()
		{
			// we must ensure that the clone has been assigned the right kind of class
			// it doesn;t matter that we don;t set the showform 
			CKT_HelixSerialDeviceType cloneCommsDevice = new CKT_HelixSerialDeviceType();
			// Any failure while copying is only reported; the clone is still returned, possibly
			// with default settings.
			try
			{
				// // this is very important, without this statemetn you must initialise at least
				// the PortConfiguration member, it is required because the Initialise call uses it
				// to initialise the cloned object.
				#region Initialise the Cloned Objects PortConfiguration

				if(PortConfiguration != null)
				{
					// Check that the PortConfiguration object is not null
					cloneCommsDevice.PortConfiguration = PortConfiguration.Clone();
				}

				#endregion
						
				// The clone receives the configuration before Initialise, because Initialise uses
				// PortConfiguration on the cloned object.
				cloneCommsDevice.Initialise(CommsDeviceTypeName, ProgID ,MaxAssignments);
				// CommsSettings is copied after Initialise, so it takes the source's port text
				// rather than any value Initialise may set.
				cloneCommsDevice.CommsSettings					= CommsSettings;
				cloneCommsDevice.MyProgID					    = MyProgID;
				// very very important
				cloneCommsDevice.CommsManager					= CommsManager;
				
			}
			catch(Exception e)
			{
				// this standard way to include items in the output back pane of midas when you got
				// oodles of dosh to pay for it :-)
				CKT_ErrorObject.AddError(KT_ErrorSeverity.NoBang,e.Message,"Create Helix Serial DeviceType Clone");
			}

			return cloneCommsDevice;
		}


		/// <summary>
		/// This member is called by the underlying class when it is reading its info from
		/// the XML file and it hits your specific data. You can do pretty much what you like.
		/// </summary>
		/// <param name="xmlFileReader"></param>
		/// <returns></returns>
		protected override bool DerivedReadXML(XmlReader xmlFileReader)
		{
			// The CommsSettings text is expected to begin with four characters before the port
			// number, so "COM3" gives CommPort 3; any other format throws and lands in the catch.
			bool bResult				= true;
			try
			{
				// let's hope that the port configuration isn;t null :-), if it is
				//we're in big trouble as we need to ensure that we only pull the data from the port configuration
				// object that we are operating with
				// one more check to make sure that the port config object is of the correct type too
				if(PortConfiguration != null && PortConfiguration is CKT_HelixSerialPortSettings)
				{
					// we're here (in the true part) because we're initialising this object, so we must
					// always revert to 'not assigned'
					if("Not Assigned" == CommsSettings)
					{
						// up the serial port settings please--very very important
						((CKT_HelixSerialPortSettings)PortConfiguration).CommPort	= 0;
					}
					else
					{
						// up the serial port settings please--very very important
						((CKT_HelixSerialPortSettings)PortConfiguration).CommPort	= UInt32.Parse(CommsSettings.Remove(0,4));
					}

					// the dad of all bodies. This is how we get the extra info from the XML file
					xmlFileReader.MoveToNextAttribute();

					// this is specifically how you interpret the 'Extra' information to suit your own needs.
					// very very important, store the value read back into comfortable local storage transiet 
					// variables as appropriate.
					((CKT_HelixSerialPortSettings)PortConfiguration).EchoOn	= Convert.ToBoolean(xmlFileReader.Value);
					// Reads the attribute following the current one as the echo flag, so the XML
					// must keep Echo immediately after the base attributes, matching
					// DerivedWriteXML.
					bResult				    = true;
				}
				else
				{
					/// If you get here, you're onto a real looser--your coding is up the swannie 
					/// because you're trying to write serial info into a GPIB, or socket configuration
					/// block, so huge error.
					bResult = false;
				}
			}
			catch(Exception)
			{
				// if anything goes wrong reset the state of your local state variables.
				((CKT_HelixSerialPortSettings)PortConfiguration).CommPort	= 0;
				((CKT_HelixSerialPortSettings)PortConfiguration).EchoOn = true;
				// On failure the settings fall back to no port and echo on; if PortConfiguration
				// is not this settings type, the casts here throw out of the catch.
				bResult					= false;
			}
			return bResult;
		}


		/// <summary>
		/// This readding symmetrically to the above, is how you add any extra data to the
		/// XML file you are interested in working with, if your processing all goes as planned
		/// the same method named above will be called the next time you initialise and the
		/// data will be being (re)read from the file.
		/// </summary>
		/// <param name="xmlFileWriter"></param>
		/// <returns></returns>
		protected override bool DerivedWriteXML(XmlWriter xmlFileWriter)
		{
			// you could do this anywhere but it would be *devastatingly* in correct to do this
			// outside the confines of this member.

			xmlFileWriter.WriteAttributeString("Echo",((CKT_HelixSerialPortSettings)PortConfiguration).EchoOn.ToString()); 
			
			// Written as True or False by bool.ToString, which Convert.ToBoolean reads back in
			// DerivedReadXML.
			return true;
		}

		/// <summary>
		/// This method gets called specifically when the form is being initialised, this method
		/// is provided specifically for you to use and += more controls into the form.
		/// </summary>
		protected override void DerivedFormLoad(object sender,System.EventArgs e)
		{
			/// we do have to fiddle with a local routing flag otherwise we sometimes have
			/// the wring one set.
			bInit = true;
			// Check which echo setting is set and activate the appropriate radio button
			if(((CKT_HelixSerialPortSettings)PortConfiguration).EchoOn)
			{
				// bInit is set around this so loading the form reflects the stored setting without
				// re-storing it.
				rbEchoOn.Checked	= true;
			}
			else
			{
				rbEchoOff.Checked	= true;
			}
			bInit	= false;
		}

		#endregion

		#region Private Methods etc.

		/// <summary>
		/// This is a necessary evil which future proofs a common error conditoin
		/// which will send you into a windlost froth at the gob:-
		/// 
		/// It was common that the FormLoad method would *fire twice*.
		/// </summary>


		private void rbEchoOn_CheckedChanged(object sender, System.EventArgs e)
		{
			// Ignores changes made programmatically during construction or form load.
			if(!bInit)
			{
				if(rbEchoOn.Checked)
				{
					// store the change of EchoOn to the serial port configuration member
					((CKT_HelixSerialPortSettings)PortConfiguration).EchoOn = true;
				}
				else
				{
					// store the change of EchoOn to the serial port configuration member
					((CKT_HelixSerialPortSettings)PortConfiguration).EchoOn = false;
				}
			}
		}

		#endregion
	}
}
