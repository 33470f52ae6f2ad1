using System;
using System.Collections;
using KTMidas;
using RallaRen.Group;
using RallaRen.Unit;

namespace RallaRen
{
	/// <summary>
	/// Summary description for CKT_DN9848App.
	/// </summary>
	public class CKT_DN9848App : IKT_DN9848App, IKT_ManagedProtocol, IDisposable
	{
		/// <summary>The Active Document's Units</summary>
		private ArrayList m_UnitList;
        private ArrayList m_InputGroupList;
        private ArrayList m_OutputGroupList;
        private CKT_DN9848GroupManager m_GroupManager;

		/// <summary>This variable is needed to implement the IKT_ManagedProtocol interface and is used to return the dirty
		/// state of the control</summary>
		private bool m_bIsDirty = true;

        /// <summary>The Event Handler for DN9848 Units being added to the file</summary>
        private DN9848DeviceAdded DN9848DeviceAddedEvent;

        /// <summary>The Event Handler for DN9848 Units being removed from the file</summary>
        private DN9848DeviceRemoved DN9848DeviceRemovedEvent;

        /// <summary>The Event Handler for changes to DN9848 Unit parameters</summary>
        private RallaRen.Unit.MemoryDataChanged MemoryDataChangedEvent;

        /// <summary>The Event Handler for DN9848 Groups on the file being read</summary>
        private DN9848GroupLoaded DN9848GroupLoadedEvent;

        /// <summary>The Event Handler for a change of the delay display option</summary>
        private static DN9848DelayDisplayChanged DelayDisplayChangedEvent;


        /// <summary>Event to signify Delay display has changed</summary>
        public static event DN9848DelayDisplayChanged OnDelayDisplayChanged
        {
            // This event is static, so handlers are shared by every instance and by all documents
            // in the process.
            add { DelayDisplayChangedEvent += value; }
            remove { DelayDisplayChangedEvent -= value; }
        }

         /// <summary>Option for Delay display</summary>
        public static DELAYDISPLAY_ID g_DisplayOption = DELAYDISPLAY_ID.TIME;

        /// <summary>The Event Handler for a change of the PEQ Bandwidth/Q display option</summary>
        private static DN9848DBandwidthQDisplayChanged DBandwidthQDisplayChangedEvent;


        /// <summary>Event to signify DB Bandwidth/Q display has changed</summary>
        public static event DN9848DBandwidthQDisplayChanged OnBandwidthQDisplayChanged
        {
            add { DBandwidthQDisplayChangedEvent += value; }
            remove { DBandwidthQDisplayChangedEvent -= value; }
        }

        /// <summary>
        /// DB Bandwidth/Q Display Option
        /// </summary>
        public PEQDISPLAY_ID PEQBandwidthQOption
        {
            get { return g_PEQBandwidtQDisplayOption;}
            set
            {
                // The option is static, and subscribers are notified only when the value actually
                // changes.
                if (value != g_PEQBandwidtQDisplayOption)
                {
                    g_PEQBandwidtQDisplayOption = value;
                    if (DBandwidthQDisplayChangedEvent != null)
                    {
                        DBandwidthQDisplayChangedEvent(value);
                    }
                }
            }
        }

        /// <summary>Option for PEQ Q/Bandwidth display</summary>
        public static PEQDISPLAY_ID g_PEQBandwidtQDisplayOption = PEQDISPLAY_ID.BANDWIDTH;

        /// <summary>
        /// Enables the Delay to display in seconds or meters
        /// </summary>
        public DELAYDISPLAY_ID DelayOption
        {
            get { return g_DisplayOption;}
            set
            {
                // The option is static, and subscribers are notified only when the value actually
                // changes. Assigning the same value raises nothing.
                if (value != g_DisplayOption)
                {
                    g_DisplayOption = value;
                    if (DelayDisplayChangedEvent != null)
                    {
                        DelayDisplayChangedEvent(value);
                    }
                }
            }
        }

        /// <summary>The Event Handler for a change in temperature of the file</summary>
        private static DN9848DefaultTemperatureChanged TemperatureChangedEvent;

        /// <summary>Event to signify temperature has changed</summary>
        public static event DN9848DefaultTemperatureChanged OnDefaultTemperatureChanged
        {
            add { TemperatureChangedEvent += value; }
            remove { TemperatureChangedEvent -= value; }
        }

       /// <summary>Indexer which returns a DN9848 Unit with a specific unit number</summary>
        public IKT_DN9848Unit this[int UnitNumber]
        {
            get
            {
                IKT_DN9848Unit pUnit = null;

                // Returns the first unit whose UnitNumber matches, or null when none does.
                foreach (IKT_DN9848Unit Unit in m_UnitList)
                {
                    if (UnitNumber == Unit.UnitNumber)
                    {
                        pUnit = Unit;
                        break;
                    }
                }

                return pUnit;
            }
        }

        /// <summary>Called to set the state of every DN9848 Unit on the document</summary>
        /// <param name="Online">True if units are set to online</param>
        public void AllUnitsOnline(bool Online)
        {
            int numUnits = m_UnitList.Count;
            eDeviceStatus status;

            if (Online)
            {
                status = eDeviceStatus.Online;
            }
            else
            {
                status = eDeviceStatus.Offline;
            }

            // Every unit gets the same status. Unavailable is never set from here.
            for (int i = 0; i < numUnits; i++)
            {
                ((IKT_DN9848Unit)m_UnitList[i]).Status = status;
            }

        }

        /// <summary>Called to mute or unmute all input and output chanels of every DN9848 Unit on the document</summary>
        /// <param name="MuteVal">True if the channels are to be muted</param>
        public void MuteAll(bool MuteVal)
        {
            int numUnits = m_UnitList.Count;
            for (int i = 0; i < numUnits; i++)
            {
                ((IKT_DN9848Unit)m_UnitList[i]).MuteAll(MuteVal);
            }
        }

        /// <summary>Removes all Units from the system</summary>
        public void Dispose()
        {
            // Any exception is logged at low severity and swallowed. Later steps in the block are
            // then skipped, but SuppressFinalize still runs.
            try
            {
                if (this.m_UnitList != null)
                {
                    foreach(IKT_DN9848Unit Unit in m_UnitList)
                    {
                        Unit.Dispose();
                    }

                    this.m_UnitList.Clear();
                    this.m_UnitList = null;
                }

                if (m_InputGroupList != null)
                {
                    m_InputGroupList.Clear();
                    m_InputGroupList = null;
                }
                if (m_OutputGroupList != null)
                {
                    m_OutputGroupList.Clear();
                    m_OutputGroupList = null;
                }
                if (m_GroupManager != null)
                {
                    // This must match the handler added in the constructor so the manager stops
                    // calling back into this instance.
                    m_GroupManager.OnDN9848GroupLoaded -= new DN9848GroupLoaded(m_GroupManager_OnDN9848GroupLoaded);
                    m_GroupManager.Dispose();
                    m_GroupManager = null;

                }

                // This detaches from the static constants event so this instance is no longer kept
                // alive by it.
                CKT_DN9848Constants.OnDefaultTemperatureChanged -= new DN9848DefaultTemperatureChanged(CKT_DN9848Constants_OnDefaultTemperatureChanged);
            }
            catch(Exception e)
            {
                CKT_ErrorObject.AddError(KT_ErrorSeverity.Low, e.Message, "Error Shutting Down DN9848");
            }

            GC.SuppressFinalize(this);

        }


		public CKT_DN9848App()
		{
			try
			{
				// Initial capacities match DN9848MAXNUMBERINDOC (16), DN9848MAXINPUTGROUPS (16)
				// and DN9848MAXOUTPUTGROUPS (32). These are starting sizes only, since an
				// ArrayList grows past them.
				m_UnitList = new ArrayList(CKT_DN9848Constants.DN9848MAXNUMBERINDOC);
                m_GroupManager = new CKT_DN9848GroupManager();
                m_GroupManager.OnDN9848GroupLoaded +=new DN9848GroupLoaded(m_GroupManager_OnDN9848GroupLoaded);
                m_InputGroupList = new ArrayList(CKT_DN9848Constants.DN9848MAXINPUTGROUPS);
                m_OutputGroupList = new ArrayList(CKT_DN9848Constants.DN9848MAXOUTPUTGROUPS);
                // This subscription is static, so it keeps this instance reachable until Dispose
                // removes it with an equal delegate.
                CKT_DN9848Constants.OnDefaultTemperatureChanged += new DN9848DefaultTemperatureChanged(CKT_DN9848Constants_OnDefaultTemperatureChanged);
			}
			catch(Exception e)
			{
				CKT_ErrorObject.AddError(KT_ErrorSeverity.Low, e.Message, "Error creating DN9848 Application");
			}
		}
        /// <summary>Called to get or set the default unit temperature</summary>
        public int  DefaultUnitTemperature
        {
            get
            {
                return CKT_DN9848Constants.DefaultUnitTemperature;
            }
            set
            {
                   // The value is narrowed to short with an unchecked cast, and only a changed
                   // value is stored. Setting the constants property also raises its own event,
                   // which this class handles below.
                   if (value != CKT_DN9848Constants.DefaultUnitTemperature)
                   {
                        CKT_DN9848Constants.DefaultUnitTemperature = (short) value;
                       if (TemperatureChangedEvent != null)
                       {
                           TemperatureChangedEvent(value);
                       }
                   }
            }
        }

		/// <summary>Creates a new DN9848 Unit from scratch</summary>
		/// <param name="HostDocument">The document running the DN9848 Unit's addin</param>
		/// <returns>A reference to the newly created Unit</returns>
		public IKT_DN9848Unit CreateUnit(IKT_Document HostDocument)
		{
			IKT_DN9848Unit  newDevice = null;
			try
			{
				// If the host document cannot generate unit numbers, no unit is made, no event
				// fires and null is returned.
				if (HostDocument is IKT_UnitNumberGenerator)
				{
					newDevice = new CKT_DN9848Unit((IKT_UnitNumberGenerator)HostDocument, m_GroupManager);
                    
					// The first unit added is the template for the shared blank memory image.
					// Later units reuse g_BLANKMEMORY rather than rebuilding it.
					if (m_UnitList.Count == 0)
					{
                        CKT_DN9848Constants.InitialiseBlankMemory((IKT_Memory)newDevice);
                        ((CKT_DN9848Unit)newDevice).ReloadBlankMemories();

                        // set the doc for the group manager only when we add the first unit
						if (m_GroupManager != null && HostDocument is IKT_Document3)
						{
							// allow the group manager to get the filename
							m_GroupManager.HostDocument = (IKT_Document3)HostDocument;
						}
					}
                    // Every new unit starts at the current document-wide default temperature, not
                    // at DEFAULT_UNIT_TEMPERATURE.
                    newDevice.Temperature = CKT_DN9848Constants.DefaultUnitTemperature;

					// The unit is listed and wired for change notifications before the added event
					// fires, so handlers can already find it through Units or the indexer.
					m_UnitList.Add(newDevice);
					newDevice.OnMemoryDataChanged +=new MemoryDataChanged(newDevice_OnMemoryDataChanged);
					if (DN9848DeviceAddedEvent != null)
					{
						DN9848DeviceAddedEvent();
					}
				}	
			}
			catch(Exception e)
			{
				// Failures are logged, not thrown. The caller may then get null or a unit that was
				// built but not listed.
				CKT_ErrorObject.AddError(KT_ErrorSeverity.Low, e.Message, "Error Creating New DN9848");
			}
			return newDevice;
		}

		/// <summary>Removes the supplied Unit from the system</summary>
		/// <param name="Unit">The DN9848 Unit to be removed</param>
		public void RemoveUnit(IKT_DN9848Unit Unit)
		{
			try
			{
				// Unhooking uses a new delegate on the same method, which is equal to the one
				// added in CreateUnit, so the handler is removed.
				Unit.OnMemoryDataChanged -= new MemoryDataChanged(newDevice_OnMemoryDataChanged);

				// Unit must be GoOffline so that it is cleanly removed from Comms document
				if (eDeviceStatus.Online == Unit.Status  || eDeviceStatus.Unavailable == Unit.Status)
				{
					// Both Online and Unavailable units are taken offline before removal. Offline
					// units are removed directly.
					Unit.GoOffline();
					// This blocks the calling thread for one second on every removal of an online
					// or unavailable unit.
					System.Threading.Thread.Sleep(1000); //allow time to tidy up resources
				}

				// Removing references to the device
				// this will cause it to be garbage collected eventually
				m_UnitList.Remove(Unit);		// remove from local list
				Unit.Dispose();
				// Only the local parameter is cleared here; the caller's reference is unaffected.
				Unit = null;

				// Once the last unit is gone, the group manager drops its document. The next first
				// unit from CreateUnit sets it again.
				if (m_UnitList.Count == 0 && m_GroupManager != null)
				{
					// clear the group manager when we remove all the units
					m_GroupManager.HostDocument = null;
				}
			
				if (DN9848DeviceRemovedEvent != null)
				{
					DN9848DeviceRemovedEvent();
				}
			}
			catch(Exception e)
			{
				CKT_ErrorObject.AddError(KT_ErrorSeverity.Low, e.Message, "Error Removing DN9848 E Unit");
			}
		}

		/// <summary>The comms device which is used by the active SoundWeb II Channel, going off-line here clears the comms device
		/// if the Comms device going off-line relates to the DN9848 comms device</summary>
		public IKT_ManagedCommsDevice CommsDevice
		{
			// Assigned values are ignored.
			set	{ }
		}

		/// <summary>Returns an array of incomming DeviceTypes</summary>
		/// <param name="arrRequiredTypes">Supported device types</param>
		/// <remarks>Returns no list</remarks>
		public void RequiredCommsPortTypes(ref string[] arrRequiredTypes) { }

		/// <summary>This method generates a port configuration for the supplied comms device type</summary>
		/// <param name="DeviceTypeName">The device type name which requires a port configuration</param>
		/// <returns>A default comms port configuration for DN9848</returns>
		public IKT_ManagedPortConfiguration CommsPortConfiguration(string DeviceTypeName)
		{
			// No port configuration is supplied for any device type.
			return null;
		}

		/// <summary>This property is used to track whether the Document has changed since the last save</summary>
		public bool IsDirty
		{
			// Starts true, so a new instance reports unsaved changes until a caller clears it.
			get { return m_bIsDirty;}
			set	{ m_bIsDirty = value;}
		}
		
		/// <summary>Handle the change of temperature from DN9848 Constants. Fire event to update UI where needed.
		/// Set all units temperatures.</summary>
		/// <param name="newDefaultTemp">The new Default temperature</param>
		private void CKT_DN9848Constants_OnDefaultTemperatureChanged(int newDefaultTemp)
		{
			if (TemperatureChangedEvent != null)
			{
                TemperatureChangedEvent(newDefaultTemp);
			}
			foreach (IKT_DN9848Unit Unit in m_UnitList)
			{
				Unit.Temperature = (short) newDefaultTemp;
			}
		}

		/// <summary>Accessor to the list of Units the system contains</summary>
		public System.Collections.ArrayList Units
		{
			get	{ return m_UnitList; }
		}
		
		/// <summary>If a Unit has a memory data change(e.g. parameter change), pass that on to interested parties</summary>
		private void newDevice_OnMemoryDataChanged()
		{
			// Layer the events within the application and address user interface
			if (MemoryDataChangedEvent != null)
			{
				MemoryDataChangedEvent();
			}
		}

        /// <summary> Creates a new group </summary>
        /// <param name="GroupType">The type of group to be made</param>
        /// <returns>A reference to the newly created group</returns>
        public IKT_Group CreateGroup(enGroupType GroupType)
        {
            CKT_Group pGroup = null;
            // Any group type other than grInput is treated as an output group.
            if (GroupType == enGroupType.Input)
            {
                // New groups are created with number 0; the other arguments are passed through
                // unchanged.
                pGroup = new CKT_InputGroup(0, m_GroupManager, true);
            }
            else
            {
                pGroup = new CKT_OutputGroup(0, m_GroupManager, true);
            }

            if (GroupType == enGroupType.Input)
            {
                m_InputGroupList.Add(pGroup);
            }
            else
            {
                m_OutputGroupList.Add(pGroup);
            }

            return pGroup;
        }

        /// <summary>Removes a group</summary>
        /// <param name="OldGroup">The group to be removed</param>
        public void RemoveGroup(IKT_Group OldGroup)
        {
            // The list is chosen by the group's Type. A group that is not in that list is still
            // disposed.
            if (OldGroup.Type == enGroupType.Input)
            {
                m_InputGroupList.Remove(OldGroup);
            }
            else
            {
                m_OutputGroupList.Remove(OldGroup);
            }
            OldGroup.Dispose();
            OldGroup = null;
        }

        /// <summary>Shuts down the DN9848 Addin</summary>
        public void Shutdown()
        {
            // This walks backwards so removing items does not shift the indexes still to be
            // visited.
            for (int i = this.m_InputGroupList.Count - 1; i >= 0; i--)
            {
                IKT_Group OldGroup = (IKT_Group)m_InputGroupList[i];
                m_InputGroupList.Remove(OldGroup);
                OldGroup.Dispose();
                OldGroup = null;
              }

            for (int i = this.m_OutputGroupList.Count - 1; i >= 0; i--)
            {
                IKT_Group OldGroup = (IKT_Group)m_OutputGroupList[i];
                m_OutputGroupList.Remove(OldGroup);
                OldGroup.Dispose();
                OldGroup = null;
            }

        }

        /// <summary>If a group is loaded from a file inform interested parties</summary>
        /// <param name="GroupType">The type of group that was loaded</param>
        /// <param name="TheGroup">The group that was loaded</param>
        private void m_GroupManager_OnDN9848GroupLoaded(enGroupType GroupType, IKT_Group TheGroup)
        {
            // Layer the events within the application and address user interface
            if (DN9848GroupLoadedEvent != null)
            {
                DN9848GroupLoadedEvent(GroupType, TheGroup);
            }
        }

        /// <summary>Event to signify that a DN9848 Unit has been added to the file model</summary>
        public event DN9848DeviceAdded OnDN9848DeviceAdded
        {
            add
            {
                DN9848DeviceAddedEvent += value;
            }
            remove
            {
                DN9848DeviceAddedEvent -= value;
            }
        }

        /// <summary>Event to signify a DN9848 Unit has been removed from the model</summary>
        public event DN9848DeviceRemoved OnDN9848DeviceRemoved
        {
            add
            {
                DN9848DeviceRemovedEvent += value;
            }
            remove
            {
                DN9848DeviceRemovedEvent -= value;
            }
        }

        /// <summary>Event to signify changes to a DN9848 Unit parameters</summary>
        public event RallaRen.Unit.MemoryDataChanged OnMemoryDataChanged
        {
            add
            {
                MemoryDataChangedEvent += value;
            }
            remove
            {
                MemoryDataChangedEvent -= value;
            }
        }

        /// <summary>Event to signify a group has been read from a file</summary>
       public event DN9848GroupLoaded OnDN9848GroupLoaded
        {
            add
            {
                DN9848GroupLoadedEvent += value;
            }
            remove
            {
                DN9848GroupLoadedEvent -= value;
            }
        }

        /// <summary>Gets the groups a unit is on</summary>
        /// <param name="UnitID">The unit ID</param>
        /// <returns>An array containing the groups the Unit is on</returns>
        public IKT_Group[] GroupDetails(int UnitID)
        {
            try
            {
                if (m_GroupManager != null)
                {
                    // UnitID is narrowed to byte, so values above 255 wrap. For example, 257
                    // becomes 1. Any exception here yields null rather than an empty array.
                    return m_GroupManager.GetGroups((byte)UnitID);
                }
                else
                {
                    return null;
                }
            }
            catch (Exception)
            {
                return null;
            }
        }

        public IKT_DN9848GroupManager GroupManager
        {
            get
            {
                return m_GroupManager;
            }
        }
	}

}
