using System;

using RallaRen.Unit;

using KTMidas;
using KTMidas.GroupManager;

namespace RallaRen.Group
{
	/// <summary>
	/// Summary description for CKT_InputGroup.
	/// </summary>
	/// 
	public class CKT_InputGroup : CKT_Group, IKT_InputGroup
	{
		/// <summary>
		/// Holds at most 64 members. UpdateItems indexes these arrays by member position, so a
		/// group with more members throws.
		/// </summary>
		private		const int			cMaxItems = 64;
		/// <summary>
		/// Bit 2 of Sections marks PEQ grouping. While it is set, members are flagged as being in a
		/// PEQ group.
		/// </summary>
		private		const int			cSectionBias_PEQ = 2;
		private		IKT_DN9848InputChannel[]	m_Items = null;
		private		IKT_PEQFilters[]	m_PEQs = null;
		private		IKT_Compressor[]	m_Compressors = null;

		private		GroupChangedDelegate	m_GroupChanged;

		public event GroupChangedDelegate OnGroupChange
		{
			add
			{
				m_GroupChanged += value;
			}
			remove
			{
				m_GroupChanged -= value;
			}
		}


		#region Construction/Destruction

		/// <summary>
		/// Initializes a new instance of the <see cref="CKT_InputGroup"/> class.
		/// </summary>
		/// 
		public CKT_InputGroup(byte GroupID, IKT_DN9848GroupManager Manager, bool RegisterGroup)
		{
			// group id
			m_ID = GroupID;

			// type of group
			m_GroupType = enGroupType.Input;

			// pointer to the manger controlling this group
			m_GroupManager = Manager;

			// default name
			m_Name = "INPUT GROUP";

			// register this group with the manager and get a unique group id
			if(RegisterGroup)
			{
				m_GroupManager.RegisterGroup(ref m_ID, this);
			}

			// now hook up to the event listeners that deal with ANYONE changing the group items
			// link up all the events accordingly
			m_GroupManager.OnRelationshipAdded += new RelationshipChanged(m_GroupManager_OnRelationshipAdded);
			m_GroupManager.OnRelationshipRemoved += new RelationshipChanged(m_GroupManager_OnRelationshipRemoved);

			// set up the limiting section
			m_Items = new IKT_DN9848InputChannel[cMaxItems];
			m_PEQs = new IKT_PEQFilters[cMaxItems];
			m_Compressors = new IKT_Compressor[cMaxItems];

			UpdateItems();
		}
		#endregion

		
		/// <summary>
		/// Disposes this instance.
		/// </summary>
		/// 
		public new void Dispose()
		{
			if(m_Items != null)
			{
				m_Items = null;
			}

			if (m_PEQs != null)
			{
				m_PEQs = null;
			}

			if(m_Compressors != null)
			{
				m_Compressors = null;
			}

			if(m_GroupManager != null)
			{
				// Removal works because delegates built on the same method and target compare
				// equal.
				m_GroupManager.OnRelationshipAdded -= new RelationshipChanged(m_GroupManager_OnRelationshipAdded);
				m_GroupManager.OnRelationshipRemoved -= new RelationshipChanged(m_GroupManager_OnRelationshipRemoved);

				// This unregisters the group, which clears the PEQ flags on its members and then
				// removes the group's links.
				m_GroupManager.UnRegisterGroup(m_ID);
				m_GroupManager = null;
			}

			base.Dispose();
		}


		#region Implementation Methods


		/// <summary>
		/// Updates the items.
		/// </summary>
		/// 
		public void UpdateItems()
		{
			// get the group members
			IKT_GroupItem[]	GroupItems = m_GroupManager.GetGroupItems(m_ID);

			// Member slots follow the order of positions in GetGroupItems. A member that is not an
			// input channel leaves its slot empty.
			for(int i = 0 ; i < GroupItems.Length ; i++)
			{
				// cast and add to list
				if(GroupItems[i] is IKT_DN9848InputChannel)
				{
					// see if this channel has been added to our previous list, which will
					// indicate that the PEQ and Compressor asssociated with this channel 
					// is not in the proper group and needs updating
					m_Items[i] = (IKT_DN9848InputChannel)GroupItems[i];

					// need to update the PEQGroupFlags overriden PEQ section
					if(CKT_DN9848Constants.IsBitSet(m_Sections, cSectionBias_PEQ))
					{
						((IKT_DN9848InputChannel)GroupItems[i]).set_InPEQGroup(true, this);
					}

					// load items from channel
					m_PEQs[i] = m_Items[i].PEQFilters;
					m_Compressors[i] = m_Items[i].Compressor;
				}
				else
				{
					m_Items[i] = null;
					m_PEQs[i] = null;
					m_Compressors[i] = null;
				}
			}
			
			// kill off unused channels
			for(int i = GroupItems.Length ; i < m_Items.Length ; i++)
			{
				m_Items[i] = null;
				m_PEQs[i] = null;
				m_Compressors[i] = null;
			}

			// memory therapy
			GroupItems = null;
		}
		
		#endregion

		#region IKT_InputGroup Members

		/// <summary>
		/// Gets the items.
		/// </summary>
		/// <value>The items.</value>
		/// 
		public IKT_DN9848InputChannel[] Items
		{
			// Counts the non-null slots and copies them, in slot order, to the front.
			get
			{
				int		Count = 0;
				int		i;

				for(i = 0 ; i < m_Items.Length ; i++)
				{
					if(m_Items[i] != null)
					{
						Count++;
					}
				}

				IKT_DN9848InputChannel[]	Items = new IKT_DN9848InputChannel[Count];
				for(i = 0, Count = 0 ; i < m_Items.Length ; i++)
				{
					if(m_Items[i] != null)
					{
						Items[Count++] = m_Items[i];
					}
				}

				return Items;
			}
		}

		
		/// <summary>
		/// Gets the unassigned items.
		/// </summary>
		/// <value>The unassigned items.</value>
		/// 
		public IKT_DN9848InputChannel[] UnassignedItems
		{
			get
			{
				// get the unassigned items from the manager
				IKT_GroupItem[] GroupItems = m_GroupManager.UnassignedItems(m_ID);

				int		Count = 0;

				// iterate and see how many compatible items there are
				int i;
				for(i = 0 ; i < GroupItems.Length ; i++)
				{
					if(GroupItems[i] is IKT_DN9848InputChannel)
					{
						Count++;
					}
				}
				

				// now instantiate a type safe list
				IKT_DN9848InputChannel[]	UnassignedItems = new IKT_DN9848InputChannel[Count];
				int		Index = 0;

				// no PEQ constraint
				if(!CKT_DN9848Constants.IsBitSet(m_Sections, cSectionBias_PEQ))
				{
					for(i = 0 ; i < GroupItems.Length ; i++)
					{
						if(GroupItems[i] is IKT_DN9848InputChannel &&
							((IKT_DN9848InputChannel)GroupItems[i]).PanelLock == enPanelLock.Unlocked)
						{
							// create a new list
							UnassignedItems[Index++] = (IKT_DN9848InputChannel)GroupItems[i];
						}
					}
				}
				else
				{
					for(i = 0 ; i < GroupItems.Length ; i++)
					{
						if(GroupItems[i] is IKT_DN9848InputChannel &&
							!((IKT_DN9848InputChannel)GroupItems[i]).InPEQGroup &&
							((IKT_DN9848InputChannel)GroupItems[i]).PanelLock == enPanelLock.Unlocked)
						{
							// create a new list
							UnassignedItems[Index++] = (IKT_DN9848InputChannel)GroupItems[i];
						}
					}
				}
				// Input channels excluded by the filters above are left out of the list.
				Array.Resize(ref UnassignedItems, Index);
				return UnassignedItems;
			}
		}


		/// <summary>
		/// Gets the PEQs.
		/// </summary>
		/// <value>The PE qs.</value>
		/// 
		public IKT_PEQFilters[] PEQs
		{
			get
			{
				int		Count = 0;
				int		i;

				// The compressor and PEQ arrays always have the same length, so either bound
				// covers both.
				for(i = 0 ; i < m_Compressors.Length ; i++)
				{
					if(m_PEQs[i] != null)
					{
						Count++;
					}
				}
				IKT_PEQFilters[]	PEQs = new IKT_PEQFilters[Count];
				for(i = 0, Count = 0 ; i < m_PEQs.Length ; i++)
				{
					if(m_PEQs[i] != null)
					{
						PEQs[Count++] = m_PEQs[i];
					}
				}

				return PEQs;
			}
		}

		
		/// <summary>
		/// Gets the compressors.
		/// </summary>
		/// <value>The compressors.</value>
		/// 
		public IKT_Compressor[] Compressors
		{
			get
			{
				int		Count = 0;
				int		i;

				for(i = 0 ; i < m_Compressors.Length ; i++)
				{
					if(m_Compressors[i] != null)
					{
						Count++;
					}
				}
				IKT_Compressor[]	Compressors = new IKT_Compressor[Count];
				for(i = 0, Count = 0 ; i < m_Compressors.Length ; i++)
				{
					if(m_Compressors[i] != null)
					{
						Compressors[Count++] = m_Compressors[i];
					}
				}

				return Compressors;
			}
		}


		/// <summary>
		/// Adds the item.
		/// </summary>
		/// <param name="Item">The item.</param>
		/// 
		public void AddItem(IKT_DN9848InputChannel Item)
		{
			if(m_GroupManager != null)
			{
				m_GroupManager.AddRelationship(m_ID, Item.ID);
				if(CKT_DN9848Constants.IsBitSet(m_Sections, cSectionBias_PEQ))
				{
					Item.set_InPEQGroup(true, this);
				}
			}
		}

		/// <summary>
		/// Unassigns the channel flags.
		/// </summary>
		/// 
		public override void UnAssignChannelFlags()
		{
			// get the group members
			IKT_GroupItem[]	GroupItems = m_GroupManager.GetGroupItems(m_ID);

			for(int i = 0 ; i < GroupItems.Length ; i++)
			{
				if(GroupItems[i] is IKT_DN9848InputChannel && CKT_DN9848Constants.IsBitSet(m_Sections, cSectionBias_PEQ))
				{
					((IKT_DN9848InputChannel)GroupItems[i]).set_InPEQGroup(false, this);
				}
			}
		}


		/// <summary>
		/// Removes the item.
		/// </summary>
		/// <param name="Item">The item.</param>
		/// 
		public void RemoveItem(IKT_DN9848InputChannel Item)
		{
			if(m_GroupManager != null)
			{
				// The link is removed before the flag is cleared. Listening groups rebuild during
				// the removal, while this channel is still marked as being in a PEQ group.
				m_GroupManager.RemoveRelationship(enRelationshipType.Channel, m_ID, Item.ID);
				if(CKT_DN9848Constants.IsBitSet(m_Sections, cSectionBias_PEQ))
				{
					Item.set_InPEQGroup(false, this);
				}
			}
		}
		#endregion




		/// <summary>
		/// Handles the OnRelationshipRemoved event of the m_GroupManager control.
		/// </summary>
		/// <param name="Type">The type.</param>
		/// <param name="ID">The ID.</param>
		/// 
		private void m_GroupManager_OnRelationshipRemoved(enRelationshipType Type, byte ID)
		{
			// update our group of items
			UpdateItems();

			if(m_GroupChanged != null)
			{
				m_GroupChanged();
			}
		}


		/// <summary>
		/// Handles the OnRelationshipAdded event of the m_GroupManager control.
		/// </summary>
		/// <param name="Type">The type.</param>
		/// <param name="ID">The ID.</param>
		/// 
		private void m_GroupManager_OnRelationshipAdded(enRelationshipType Type, byte ID)
		{
			// update our group of items
			UpdateItems();

			if (m_GroupChanged != null)
			{
				m_GroupChanged();
			}
		}


		/// <summary>
		/// Peqs the notify.
		/// a PEQ has sent an event
		/// so go and update each member PEQ to have the same changes
		/// </summary>
		/// <param name="MsgId">The MSG id.</param>
		/// <param name="Channel_ID">The channel_ ID.</param>
		/// <param name="Index">The index.</param>
		/// <param name="DataValue">The data value.</param>
		/// 
		public override void PEQNotify(PEQGROUP_MESSAGE_ID MsgId, byte Channel_ID, 
									int Index, 
									object DataValue)
		{
			// Copies a PEQ change from one channel to every other member. The channel that sent
			// the change is skipped so the update does not bounce back to it.
			if(m_Items.Length > 0)
			{
				// we need to window the group item currently being updated because if
				// not it will compile to a circular references
				for(short count = 0 ; count < m_Items.Length ; count ++)
				{
					// issue updates
					if((m_Items[count] != null) &&
						(Channel_ID != m_Items[count].ID))
					{
						// update the associates
						m_Items[count].PEQFilters.UpdateAbsolutes(
							MsgId, Channel_ID, Index, 
							DataValue);
					}
				}
			}
		}
	}
}
