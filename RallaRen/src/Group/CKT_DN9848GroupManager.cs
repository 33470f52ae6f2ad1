using System;
using System.Collections;
using System.Xml;

using KTMidas;
using KTMidas.GroupManager;

namespace RallaRen.Group
{
	/// <summary>
	/// One group-to-channel link. Being a struct of two bytes, it has value equality, so
	/// ArrayList.IndexOf and Contains find a link by matching both IDs.
	/// </summary>
	internal struct	Association
	{
		public byte	GroupID;
		public byte	ChannelID;

		public Association(byte		bytGroupID,
						   byte		bytChannelID)
		{
			GroupID	= bytGroupID;
			ChannelID = bytChannelID;
		}
	}

	/// <summary>
	/// Holds every group and every group item of a document, plus the links between them, and
	/// writes them to the project file. Group and channel IDs are single bytes, so each kind is
	/// limited to 256 distinct IDs.
	/// </summary>
	public class CKT_DN9848GroupManager : IKT_DN9848GroupManager
	{
		/// <summary>
		/// Maps a group ID byte to its IKT_Group.
		/// </summary>
		private		Hashtable	m_Groups = new Hashtable();
		/// <summary>
		/// Maps a channel ID byte to its IKT_GroupItem.
		/// </summary>
		private		Hashtable	m_GroupItems = new Hashtable();
		/// <summary>
		/// Holds Association values. AddRelationship does not check for an existing link, so the
		/// same pair can appear more than once.
		/// </summary>
		private		ArrayList	m_Associations = new ArrayList();

		private		string		m_Password = "PASSWORD";

		private		string		m_ProgID = "KT_DN9848App.CKT_DN9848GroupManager";
		
		private		bool		m_bIsDirty = false;

		/// <summary>
		/// This is the next group ID to hand out. ReadXML raises it past every loaded group ID.
		/// </summary>
		private		byte		m_lastGroupIDAllocated = 0;
		/// <summary>
		/// This is the last channel ID handed out. It is incremented before use, so the first item
		/// gets ID 1.
		/// </summary>
		private		byte		m_lastChannelIDAllocated = 0;

		private		bool		m_GroupingLocked = true;

		private		const byte	m_Version = 0;

		private		IKT_Document3		m_HostDocument = null;

		/// <summary>
		/// Each association is stored as two bytes, GroupID and then ChannelID.
		/// </summary>
		private		const int	AssociationSize = 2;
		private		const byte	MaxChannelID = 192;

		private		RelationshipChanged m_RelationshipAdded;
		private		RelationshipChanged m_RelationshipRemoved;
		private		DN9848GroupLoaded m_DN9848GroupLoaded;

		public event RelationshipChanged OnRelationshipAdded
		{
			add
			{
				m_RelationshipAdded += value;
			}
			remove
			{
				m_RelationshipAdded -= value;
			}
		}
		public event RelationshipChanged OnRelationshipRemoved
		{
			add
			{
				m_RelationshipRemoved += value;
			}
			remove
			{
				m_RelationshipRemoved -= value;
			}
		}
		public event DN9848GroupLoaded OnDN9848GroupLoaded
		{
			add
			{
				m_DN9848GroupLoaded += value;
			}
			remove
			{
				m_DN9848GroupLoaded -= value;
			}
		}
		#region Constructor/Destructor
		/// <summary>
		/// Initializes a new instance of the <see cref="CKT_DN9848GroupManager"/> class.
		/// </summary>
		/// 
		public CKT_DN9848GroupManager()
		{
		}


		/// <summary>
		/// Disposes this instance.
		/// </summary>
		/// 
		public void Dispose()
		{
			// Each collection is set to null once it is cleared, so any later call on this manager
			// will throw.
			if (m_Groups != null)
			{
				m_Groups.Clear();
				m_Groups = null;
			}

			if (m_GroupItems != null)
			{
				m_GroupItems.Clear();
				m_GroupItems = null;
			}

			if (m_Associations != null)
			{
				m_Associations.Clear();
				m_Associations = null;
			}

			// Unregistering from the host document keeps the document from calling back into a
			// disposed manager.
			if (m_HostDocument != null)
			{
				m_HostDocument.DocumentGroupManager.UnRegisterGroupManager(this);
				m_HostDocument = null;
			}

			GC.SuppressFinalize(this);
		}
		#endregion


		/// <summary>
		/// Gets the prog ID.
		/// </summary>
		/// <value>The prog ID.</value>
		/// 
		public string ProgID
		{
			get{return m_ProgID;}
		}


		/// <summary>
		/// Registers the Input/Ouput Group
		/// </summary>
		/// 
		public void RegisterGroup(ref byte GroupID, IKT_Group Group)
		{
			// The post-increment hands out the current value and then advances it. Once 255 has
			// been handed out the counter wraps to 0, and the Add on the next line then throws on
			// an ID already in use. The error is only logged, and GroupID still holds the new
			// value.
			try
			{
				// allocate the next group id
				GroupID = m_lastGroupIDAllocated++;
				// register the group
				m_Groups.Add(GroupID, Group);

				// make manager dirty
				m_bIsDirty = true;
			}
			catch(Exception ex)
			{
				CKT_ErrorObject.AddError(KT_ErrorSeverity.Fatal, ex.Message, "Group Manager RegisterGroup");
			}
		}


		/// <summary>
		/// Un-Registers the Input/Output Group
		/// </summary>
		/// 
		public void UnRegisterGroup(byte GroupID)
		{
			try
			{
				// An unknown GroupID is ignored, and the dirty flag is left as it was.
				if(m_Groups.Contains(GroupID))
				{
					// unassign all the group members
					((IKT_Group)m_Groups[GroupID]).UnAssignChannelFlags();

					// un-register the group
					m_Groups.Remove(GroupID);

					// remove all associations between items and this group
					IKT_GroupItem[] GroupItems = GetGroupItems(GroupID);
					for(int i = 0 ; i < GroupItems.Length ; i++)
					{
						RemoveRelationship(enRelationshipType.Channel, GroupID, GroupItems[i].ID);
					}

					// make manager dirty
					m_bIsDirty = true;
				}
			}
			catch(Exception ex)
			{
				CKT_ErrorObject.AddError(KT_ErrorSeverity.Fatal, ex.Message, "Group Manager UnRegisterGroup");
			}
		}

		
		/// <summary>
		/// Adds a Relationship between the specified group and item
		/// an event is thrown to notify the group that and item has been added
		/// </summary>
		/// <param name="GroupID">The group id.</param>
		/// <param name="ChannelID">ID of the channel.</param>
		/// 
		public void AddRelationship(byte GroupID, byte ChannelID)
		{
			try
			{
				// Links are not checked for duplicates or for IDs that are not registered.
				Association	A;
				A.GroupID = GroupID;
				A.ChannelID = ChannelID;

				// add a group->item association
				m_Associations.Add(A);

				// notify the group that something added
				if(m_RelationshipAdded != null)
				{
					m_RelationshipAdded(enRelationshipType.Channel, ChannelID);
				}

				// make manager dirty
				m_bIsDirty = true;
			}
			catch(Exception ex)
			{
				CKT_ErrorObject.AddError(KT_ErrorSeverity.Fatal, ex.Message, "Group Manager AddRelationship");
			}
		}


		/// <summary>
		/// Removes a Relationship between the specified group and item
		/// an event is thrown to notify the group that and item has been removed
		/// </summary>
		/// <param name="GroupID">The group id.</param>
		/// <param name="ChannelID">ID of the channel.</param>
		/// 
		public void RemoveRelationship(enRelationshipType Type,  byte GroupID, byte ChannelID)
		{
			try
			{
				// The lookup matches by value on both bytes, and only the first matching link is
				// removed.
				Association	A = new Association(GroupID, ChannelID);

				// associate index
				int index = m_Associations.IndexOf(A);
				if(index > -1)
				{
					// remove a group->item association
					m_Associations.RemoveAt(index);

					// notify the group that something was removed
					if(m_RelationshipRemoved != null)
					{
						// Listeners get the channel ID for Channel-type removals and the group ID
						// for every other type.
						byte	ID = 0;
						if(Type == enRelationshipType.Channel)
						{
							ID = ChannelID;
						}
						else
						{
							ID = GroupID;
						}
						m_RelationshipRemoved(Type, ID);
					}

					// make manager dirty
					m_bIsDirty = true;
				}
			}
			catch(Exception ex)
			{
				CKT_ErrorObject.AddError(KT_ErrorSeverity.Fatal, ex.Message, "Group Manager RemoveRelationship");
			}
		}


		/// <summary>
		/// Registers the group item.
		/// </summary>
		/// <param name="ChannelID">ID of the channel.</param>
		/// <param name="GroupItem">The group item.</param>
		/// 
		public void RegisterGroupItem(ref byte ChannelID, IKT_GroupItem GroupItem)
		{
			try
			{
				// we could overload another dictionary to access the vendors private
				// data but it would take up a HELL of alot of space considering that
				// the group manager is global
				// for the time being, there can only be 255 group items connected to the group
				// manager

				m_lastChannelIDAllocated++;
				while(m_GroupItems.ContainsKey(m_lastChannelIDAllocated))
				{
					m_lastChannelIDAllocated++;
				}

				ChannelID = m_lastChannelIDAllocated;
			
				m_GroupItems.Add(ChannelID, GroupItem);

				// make manager dirty
				m_bIsDirty = true;
			}
			catch(Exception ex)
			{
				CKT_ErrorObject.AddError(KT_ErrorSeverity.Fatal, ex.Message, "Group Manager RegisterGroupItem");
			}
		}


		/// <summary>
		/// Reregisters the group item if the id has changed, ie; an input item has just been created
		/// in this case we have to bind a proper id to the item for identification purposes
		/// </summary>
		/// <param name="OldChannelID">The old channel ID.</param>
		/// <param name="NewChannelID">The new channel ID.</param>
		/// <param name="GroupItem">The group item.</param>
		/// 
		public void ReRegisterGroupItem(byte OldChannelID, byte NewChannelID, IKT_GroupItem GroupItem)
		{
			try
			{
				if(OldChannelID != NewChannelID)
				{
					// first remove the group item and then add it
					m_GroupItems.Remove(OldChannelID);
					// Add throws if NewChannelID is already taken. The old entry has already been
					// removed by then, so the item ends up unregistered.
					m_GroupItems.Add(NewChannelID, GroupItem);
				}
			}
			catch(Exception ex)
			{
				CKT_ErrorObject.AddError(KT_ErrorSeverity.Fatal, ex.Message, "Group Manager ReRegisterGroupItem");
			}
		}


		/// <summary>
		/// Un-registers the group item.
		/// </summary>
		/// <param name="ChannelID">ID of the channel.</param>
		/// 
		public void UnRegisterGroupItem(byte ChannelID)
		{
			try
			{
				// first remove the group item
				m_GroupItems.Remove(ChannelID);

				// now we have to find out which group(s) this item belonged to
				IKT_Group[]	Groups = GetGroups(ChannelID);
				for(int i = 0 ; i < Groups.Length ; i++)
				{
					// remove all associations between this item and any groups
					RemoveRelationship(enRelationshipType.Channel, Groups[i].ID, ChannelID);
				}
			}
			catch(Exception ex)
			{
				CKT_ErrorObject.AddError(KT_ErrorSeverity.Fatal, ex.Message, "Group Manager UnRegisterGroupItem");
			}
		}


		/// <summary>
		/// Gets a value indicating whether this instance is dirty.
		/// </summary>
		/// <value><c>true</c> if this instance is dirty; otherwise, <c>false</c>.</value>
		/// 
		public bool IsDirty
		{
			get{return m_bIsDirty;}
			set{m_bIsDirty = value;}
		}


		/// <summary>
		/// Gets the groups.
		/// </summary>
		/// <param name="ChannelID">ID of the channel.</param>
		/// 
		public IKT_Group[] GetGroups(byte ChannelID)
		{
			// The array is sized to the total number of links because that is the most that can
			// match. Only the first count entries get filled.
			byte[]			GroupIDs = new byte[m_Associations.Count];
			Association		A;
			int				count = 0;

			// local
			IKT_Group[]		Groups = null;

			try
			{
				// iterate through the associations
				for(int i = 0 ; i < m_Associations.Count ; i++)
				{
					A = (Association)m_Associations[i];
					if(A.ChannelID == ChannelID)
					{
						GroupIDs[count++] = A.GroupID;
					}
				}

				// instantiate a new list
				Groups = new IKT_Group[count];
				for(int i = 0 ; i < count ; i++)
				{
					// A link whose group is no longer registered yields a null entry. If an
					// exception is logged, the method returns null instead of an array.
					Groups[i] = (IKT_Group)m_Groups[GroupIDs[i]];
				}
			}
			catch(Exception ex)
			{
				CKT_ErrorObject.AddError(KT_ErrorSeverity.Fatal, ex.Message, "Group Manager GetGroups");
			}

			// return our list
			return Groups;
		}


		/// <summary>
		/// Gets the available items.
		/// </summary>
		/// <param name="GroupID">The group id.</param>
		/// 
		public IKT_GroupItem[] UnassignedItems(byte GroupID)
		{
			// Only GroupID is set here. ChannelID is assigned on each pass before the struct is
			// used.
			Association			A;
			A.GroupID = GroupID;

			ArrayList			ItemList = new ArrayList();

			// local
			IKT_GroupItem[]		GroupItems = null;

			try
			{
				IKT_GroupItem	GroupItem = null;

				// iterate through the items
				for(byte i = 0 ; i <= 255 ; i++)
				{
					// has this channel ever been registered
					GroupItem = (IKT_GroupItem)m_GroupItems[i];
					if(GroupItem != null)
					{
						// create a relationship id using the group id and the specified channel id
						A.ChannelID = i;
						if(!m_Associations.Contains(A))
						{
							// this item has not been assigned to the group
							// add to the list
							ItemList.Add(GroupItem);
						}
					}

					// reset
					GroupItem = null;

					// make sure that we dont exit right off the 8 bit boundary
					if(i == 255)
					{
						break;
					}
				}

				// instantiate a new list
				GroupItems = new IKT_GroupItem[ItemList.Count];
				for(int i = 0 ; i < GroupItems.Length ; i++)
				{
					GroupItems[i] = (IKT_GroupItem)ItemList[i];
				}
			}
			catch(Exception ex)
			{
				CKT_ErrorObject.AddError(KT_ErrorSeverity.Fatal, ex.Message, "Group Manager Unassignedtems");
			}

			// return our list
			return GroupItems;
		}


		/// <summary>
		/// Gets the group items.
		/// </summary>
		/// <param name="GroupID">The group id.</param>
		/// 
		public IKT_GroupItem[] GetGroupItems(byte GroupID)
		{
			// Sized to the total link count, the most that can match. Only the first count entries
			// are used.
			byte[]			ChannelIDs = new byte[m_Associations.Count];
			Association		A;
			int				count = 0;

			// local
			IKT_GroupItem[]	GroupItems = null;

			try
			{
				// iterate through the associations
				for(int i = 0 ; i < m_Associations.Count ; i++)
				{
					A = (Association)m_Associations[i];
					if(A.GroupID == GroupID)
					{
						ChannelIDs[count++] = A.ChannelID;
					}
				}

				// instantiate a new list
				GroupItems = new IKT_GroupItem[count];
				for(int i = 0 ; i < count ; i++)
				{
					// A link to a channel that is no longer registered gives a null entry. If an
					// exception is logged, the method returns null.
					GroupItems[i] = (IKT_GroupItem)m_GroupItems[ChannelIDs[i]];
				}
			}
			catch(Exception ex)
			{
				CKT_ErrorObject.AddError(KT_ErrorSeverity.Fatal, ex.Message, "Group Manager GetGroupItems");
			}

			// return our list
			return GroupItems;
		}


		#region IKT_XMLPersist Members

		/// <summary>
		/// Loads the specified data.
		/// </summary>
		/// <param name="Index">The index.</param>
		/// <param name="DataStream">The data stream.</param>
		/// 
		public bool	Load(ref int Index, byte[] DataStream)
		{
			m_bIsDirty = false;

			return true;
		}


		/// <summary>
		/// Writes the XML.
		/// </summary>
		/// <param name="xmlFileWriter">The XML file writer.</param>
		/// 
		public bool WriteXML(XmlWriter xmlFileWriter)
		{
			// The Groups element carries the password as plain text, then NoG, which ReadXML reads
			// by position. The groups are written sorted by ID.
			bool	bReturn = false;

			try
			{
				// class
				xmlFileWriter.WriteStartElement(this.ProgID);
				xmlFileWriter.WriteAttributeString("Ver", m_Version.ToString());

				// Write out the specified groups
				xmlFileWriter.WriteStartElement("Groups");
				xmlFileWriter.WriteAttributeString("Password", m_Password);
				xmlFileWriter.WriteAttributeString("NoG", m_Groups.Count.ToString());

				ArrayList	GroupsSorted = new ArrayList(m_Groups.Count);
				foreach(IKT_Group Group in m_Groups.Values)
				{
					GroupsSorted.Add(Group);
				}
				// Sorting by ID makes the output independent of Hashtable ordering.
				GroupsSorted.Sort(new CKT_GroupComparer());

				foreach(IKT_Group Group in GroupsSorted)
				{
					Group.WriteXML(xmlFileWriter);
				}

				// Write out any GroupItemList->ChannelList Associations
				xmlFileWriter.WriteEndElement();
				xmlFileWriter.WriteStartElement("GroupAssociations");
				xmlFileWriter.WriteAttributeString("No", m_Associations.Count.ToString());

				// for performance and space reasons we will serialize and compress the association data
				// as an array of bytes
				byte[] Data = new byte[m_Associations.Count * AssociationSize];
				Association Association;
				int Index = 0;
				for (int i = 0; i < m_Associations.Count; i++)
				{
					Association = (Association)m_Associations[i];
					Data[Index++] = Association.GroupID;
					Data[Index++] = Association.ChannelID;
				}

				xmlFileWriter.WriteAttributeString("Ass", Convert.ToBase64String(Data));
				xmlFileWriter.WriteEndElement();

				xmlFileWriter.WriteEndElement();

				m_bIsDirty = false;
				bReturn = true;
			}
			catch(Exception ex)
			{
				CKT_ErrorObject.AddError(KT_ErrorSeverity.Fatal, ex.Message, "Write DN9848 Group Manager to File");
				bReturn = false;
			}

			return bReturn;
		}

		
		/// <summary>
		/// Reads the XML.
		/// </summary>
		/// <param name="xmlFileReader">The XML file reader.</param>
		/// 
		public bool ReadXML(XmlReader xmlFileReader)
		{
			bool bReturn = true;

			try
			{
				// Attributes are read by position, not by name. Reordering any attribute written
				// by WriteXML breaks loading.
				if(xmlFileReader.LocalName == this.ProgID)
				{
					if(xmlFileReader.HasAttributes)
					{
						// check the version, this tells us which CKT_GroupManager will handle the loading
						// better than the global KTMidas version
						xmlFileReader.MoveToNextAttribute();
						byte ReadVersion = Convert.ToByte(xmlFileReader.Value);
					
						// read the pointer down to the next node
						xmlFileReader.Read();

						// Files from a newer format version are rejected, but the method still
						// returns through the path that clears the dirty flag.
						if (ReadVersion > m_Version)
						{
							// report an error
							CKT_ErrorObject.AddError(0,
													 1,
													 "Invalid DN9848 Class Version.  Download a more recent version of software please.",
													 "AutoSoloPage.ReadXML",
													 "DN9340 UI");
							bReturn = false;
							
						}
						else
						{
							// verify that groups are indeed specified
							if(xmlFileReader.LocalName == "Groups" && xmlFileReader.HasAttributes)
							{
								// we need to read the password so that we can unlock the group manager
								xmlFileReader.MoveToNextAttribute();
								m_Password = xmlFileReader.Value.ToString();

								// and the number of groups
								xmlFileReader.MoveToNextAttribute();
								// NoG comes before the groups themselves and tells the loop how
								// many Group elements to read.
								int No = int.Parse(xmlFileReader.Value);

								// reset the document pointer
								xmlFileReader.Read();

								// now we can read each group
								for(int i = 0 ; i < No ; i++)
								{
									// instantiate a new group
									CKT_Group Group = new CKT_Group();

									// read into the group
									if(Group.ReadXML(xmlFileReader))
									{
										// instantiate a new group and register it
										IKT_Group NewGroup = null;
										if(Group.Type == enGroupType.Input)
										{
											// Passing false keeps the group's ID as stored in the
											// file instead of taking a fresh one from the counter.
											CKT_InputGroup CKTGrp = new CKT_InputGroup(Group.ID, this, false);
											CKTGrp.Name = Group.Name;
											CKTGrp.Sections = Group.Sections;
											Group = null;
											NewGroup = CKTGrp;
											CKTGrp = null;
										}
										else
										{
											CKT_OutputGroup CKTGrp = new CKT_OutputGroup(Group.ID, this, false);
											CKTGrp.Name = Group.Name;
											CKTGrp.Sections = Group.Sections;
											Group = null;
											NewGroup = CKTGrp;
											CKTGrp = null;
										}

										if(NewGroup != null)
										{
											// A file holding two groups with the same ID makes Add
											// throw. The whole load is then reported as failed.
											m_Groups.Add(NewGroup.ID, NewGroup);

											// notify anyone listening
											if(m_DN9848GroupLoaded != null)
											{
												m_DN9848GroupLoaded(NewGroup.Type, NewGroup);
											}

											// guarantees that we will _never_ have two (2) etherlink
											// windows with the same id
											if(m_lastGroupIDAllocated <= NewGroup.ID)
											{
												// Example: once groups 0 and 4 are loaded, the next
												// group created gets ID 5.
												m_lastGroupIDAllocated = (byte)(NewGroup.ID + 1);
											}
										}
									}

									// lost of garbage and memory for having to do this at startup
									// but it just cant be helped
									Group = null;
								}
							}

							// load any group to channel|output assocaiations
							xmlFileReader.Read();
							if(xmlFileReader.LocalName == "GroupAssociations" && xmlFileReader.HasAttributes)
							{
								// get the number of items that were saved
								xmlFileReader.MoveToNextAttribute();
								int No = int.Parse(xmlFileReader.Value);

								// get the associations, which are compressed into one byte array
								xmlFileReader.MoveToNextAttribute();
								byte[] Data = Convert.FromBase64String(xmlFileReader.Value);

								// now loop through the data creating and storing
								int Index = 0;
								// Each link takes two bytes. The arguments are evaluated left to
								// right, so Data[Index++] yields GroupID and then ChannelID. A
								// "No" value larger than half the decoded length throws.
								for (int i = 0; i < No; i++)
								{
									Association Association = new Association(Data[Index++], Data[Index++]);
									m_Associations.Add(Association);
								}
							}

							// now special handling is required for group item list
							// were we have to construct a unique linkage from the group | output
							// to the items themselves
							if(m_Groups.Count > 0)
							{
								foreach(IKT_Group Group in m_Groups.Values)
								{
									if(Group.Type == enGroupType.Input)
									{
										((CKT_InputGroup)Group).UpdateItems();
									}
									else
									{
										((CKT_OutputGroup)Group).UpdateItems();
									}
								}
							}
						}
					}
				}

				// set to false if all previous elements passed
				m_bIsDirty = false;
			}
			catch(Exception ex)
			{
				CKT_ErrorObject.AddError(KT_ErrorSeverity.Fatal, ex.Message, "Reading DN9848 Group Manager from File");
				bReturn = false;
			}

			return bReturn;
		}

		#endregion



		/// <summary>
		/// Gets or sets the password.
		/// </summary>
		/// <value>The password.</value>
		/// 
		public string Password
		{
			get{return m_Password;}
			set{m_Password = value;}
		}

		/// <summary>
		/// Gets or sets a value indicating whether [grouping locked].
		/// </summary>
		/// <value><c>true</c> if [grouping locked]; otherwise, <c>false</c>.</value>
		/// 
		public bool Locked
		{
			get{return m_GroupingLocked;}
			set{m_GroupingLocked = value;}
		}


		/// <summary>
		/// Sets the host document.
		/// </summary>
		/// <value>The host document.</value>
		/// 
		public IKT_Document3 HostDocument
		{
			set
			{
				if(m_HostDocument != null)
				{
					m_HostDocument.DocumentGroupManager.UnRegisterGroupManager(this);
				}

				m_HostDocument = value;

				if(m_HostDocument != null)
				{
					m_HostDocument.DocumentGroupManager.RegisterGroupManager(this);
				}
			}
		}
	}
}
