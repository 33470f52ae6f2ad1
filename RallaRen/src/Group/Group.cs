namespace RallaRen.Group {
	using System;
	using System.Windows.Forms;
	using KTMidas;
	using KTMidas.GroupManager;
	using RallaRen.Unit;
	using EthernetAddIn;

	public delegate void GroupNameChanged(string NewName);
	public interface IKT_DN9848GroupManager : IKT_GroupManager, IDisposable, IKT_XMLPersist {
		/// <summary>
		/// Registers a group
		/// </summary>
		/// <param name="GroupID">The ID the group will be registered under</param>
		/// <param name="Group">The group</param>
		void RegisterGroup(ref byte GroupID, IKT_Group Group);
		void UnRegisterGroup(byte GroupID);
		/// <summary>
		/// Links a group to a group item (a channel), both by their registered IDs.
		/// </summary>
		void AddRelationship(byte GroupID, byte GroupItemID);
		/// <summary>
		/// Type says whether ID identifies a group or a channel.
		/// </summary>
		void RemoveRelationship(enRelationshipType Type, byte GroupID, byte ChannelID);
		/// <summary>
		/// Registers a new <see cref="IKT_GroupItem">group item</see> (channel)
		/// </summary>
		void RegisterGroupItem(ref byte ChannelID, IKT_GroupItem GroupItem);
		/// <summary>
		/// Re-register a group item with a new ID reference
		/// </summary>
		/// <param name="OldChannelID">The registered ID of the item</param>
		/// <param name="NewChannelID">The (new) ID to register the item to</param>
		/// <param name="GroupItem">The <see cref="IKT_GroupItem">channel</see> to re-register</param>
		void ReRegisterGroupItem(byte OldChannelID, byte NewChannelID, IKT_GroupItem GroupItem);
		void UnRegisterGroupItem(byte ChannelID);
		/// <summary>
		/// Returns an array of items that are currently unassigned to the provided GroupID
		/// </summary>
		IKT_GroupItem[] UnassignedItems(byte GroupID);
		/// <summary>
		/// Returns an array of <see cref="IKT_Group">groups</see> that are related to the provided ChannelID
		/// </summary>
		IKT_Group[] GetGroups(byte ChannelID);
		/// <summary>
		/// Returns an array of <see cref="IKT_GroupItem">items</see> that are assigned to the provided GroupID
		/// </summary>
		IKT_GroupItem[] GetGroupItems(byte GroupID);

		#region Events
		event RelationshipChanged OnRelationshipAdded;
		event RelationshipChanged OnRelationshipRemoved;
		event DN9848GroupLoaded OnDN9848GroupLoaded;
		#endregion

		string ProgID
		{
			get;
		}
		/// <summary>
		/// Password and Locked together control locking of the group setup.
		/// </summary>
		string Password
		{
			get;set;
		}
		bool Locked
		{
			get;set;
		}
	}
	/// <summary>
	/// Type says whether ID refers to a group or to a channel.
	/// </summary>
	public delegate void RelationshipChanged(enRelationshipType Type, byte ID);

	public enum enGroupType{
		Input,
		Output
	}
	public enum enRelationshipType { 
		Group,
		Channel
	}

	public delegate void GroupChangedDelegate();

	/// <remarks>Groups contain <see cref="IKT_GroupItem">group items</see>, which in the case of the
	/// DN98 would be channels. Each channel is represented by an instance of a <see cref="KT_DN9848InputChannel"/>
	/// or <see cref="KT_DN9848OutputChannel"/>, depending on the <see cref="enGroupType"/>.</remarks>
	public interface IKT_Group : IDisposable, IKT_XMLPersist
	{
		event GroupNameChanged OnGroupNameChanged;

		#region Properties
		string Name 
		{
			get;set;
		}
		/// <summary>
		/// A byte ID, so no more than 256 distinct groups or items can be told apart.
		/// </summary>
		byte ID 
		{
			get;set;
		}
		/// <summary>
		/// Gets or sets whether the group is assigned to a section
		/// </summary>
		/// <example><para>A <see cref="IKT_OutputGroup">group</see> may only have a certain section assigned, such
		/// as PEQ</para>
		/// <para>It is critical to apply at least one bit, i.e. apply a group to have at least one
		/// section.</para>
		/// <para>The UI will generally handle whether to apply a group to a section or not.</para></example>
		byte Sections 
		{
			get;set;
		}
		enGroupType Type 
		{
			get;set;
		}
		#endregion

		void UnAssignChannelFlags();
		/// <summary>
		/// Index chooses the PEQ band; DataValue is untyped, so it has to match what MsgId implies.
		/// </summary>
		void PEQNotify(PEQGROUP_MESSAGE_ID MsgId, byte Channel_ID, int Index, object DataValue);
		/// <summary>
		/// DataValue is untyped and must match the kind of value MsgId names.
		/// </summary>
		void FilterNotify(FILTERGROUP_MESSAGE_ID MsgId, byte Channel_ID, object DataValue);
	}	

	public interface IKT_GroupItem {
		string Name 
		{
			get;set;
		}
		byte ID
		{
			get;
		}
	}

	/// <summary>
	/// Every array property here is read-only, so members are changed through AddItem and
	/// RemoveItem.
	/// </summary>
	public interface IKT_InputGroup : IKT_Group, IDisposable, IKT_XMLPersist
	{
		#region Properties
		IKT_DN9848InputChannel[] Items 
		{
			get;
		}
		IKT_DN9848InputChannel[] UnassignedItems 
		{
			get;
		}
		IKT_PEQFilters[] PEQs 
		{
			get;
		}
		IKT_Compressor[] Compressors 
		{
			get;
		}
		#endregion

		void AddItem(IKT_DN9848InputChannel Item);
		void RemoveItem(IKT_DN9848InputChannel Item);
		event GroupChangedDelegate OnGroupChange;
	}
	public interface IKT_OutputGroup : IKT_Group,IDisposable, IKT_XMLPersist
	{
		#region Properties
		IKT_DN9848OutputChannel[] Items 
		{
			get;
		}
		IKT_DN9848OutputChannel[] UnassignedItems 
		{
			get;
		}
		IKT_HPF[] HPF 
		{
			get;
		}
		IKT_LPF[] LPF
		{
			get;
		}
		IKT_PEQFilters[] PEQs 
		{
			get;
		}
		IKT_Compressor[] Compressors 
		{
			get;
		}
		IKT_Limiter[] Limiters 
		{
			get;
		}
		#endregion

		void AddItem(IKT_DN9848OutputChannel Item);
		void RemoveItem(IKT_DN9848OutputChannel Item);
		event GroupChangedDelegate OnGroupChange;
	}
}
