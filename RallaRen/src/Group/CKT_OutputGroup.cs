/*
 * Keeps a group of output channels in step. The group manager decides which items belong to the
 * group, and this class copies them into fixed 128-slot tables of channels and their PEQ,
 * compressor, limiter, high-pass and low-pass objects. The constructor registers the group if
 * asked, subscribes to the manager's relationship events and fills the tables. Every relationship
 * add or remove rebuilds the tables through UpdateItems and then raises OnGroupChange. Bits 2 and
 * 3 of m_Sections control the InFiltersGroup and InPEQGroup flags on members and which unassigned
 * channels are offered. PEQNotify and FilterNotify push a value changed on one member to the other
 * members.
 */
namespace RallaRen.Group {
    using System;
    using RallaRen;

    public class CKT_OutputGroup : CKT_Group, IKT_OutputGroup, IKT_Group, System.IDisposable, KTMidas.IKT_XMLPersist {
        /// <summary>
        /// Slot count of every per-channel table (128); UpdateItems puts each item the manager
        /// returns at its own position, so this is the number of positions the tables can hold.
        /// </summary>
        private const int cMaxItems = 0x80;

        public event GroupChangedDelegate OnGroupChange;

        /// <summary>
        /// Members are indexed by their position in the manager's GetGroupItems result, and a null
        /// slot means no output channel at that position. The five arrays below use the same index,
        /// so m_PEQs[i], m_HPFs[i] and the rest belong to m_Items[i].
        /// </summary>
        private RallaRen.Unit.IKT_DN9848OutputChannel[] m_Items = null;
        private RallaRen.Unit.IKT_HPF[] m_HPFs = null;
        private RallaRen.Unit.IKT_LPF[] m_LPFs = null;
        private RallaRen.Unit.IKT_PEQFilters[] m_PEQs = null;
        private RallaRen.Unit.IKT_Compressor[] m_Compressors = null;
        private RallaRen.Unit.IKT_Limiter[] m_Limiters = null;

        public CKT_OutputGroup(byte GroupID, IKT_DN9848GroupManager Manager, bool RegisterGroup) : base() {
            m_ID = GroupID;
            m_GroupType = enGroupType.Output;
            m_Name = "OUTPUT GROUP";
            m_GroupManager = Manager;

            if (RegisterGroup == true) {
                // m_ID is passed by ref, so whatever ID the manager leaves in it becomes this
                // group's ID before UpdateItems reads the group's items.
                m_GroupManager.RegisterGroup(ref m_ID, this);
            }

            // Any relationship change the manager reports rebuilds this group's tables; Dispose
            // removes these same two handlers.
            m_GroupManager.OnRelationshipAdded += new RelationshipChanged(m_GroupManager_OnRelationshipAdded);
            m_GroupManager.OnRelationshipRemoved += new RelationshipChanged(m_GroupManager_OnRelationshipRemoved);

            // The tables must exist before UpdateItems runs, because it writes each slot directly
            // by index.
            m_Items = new RallaRen.Unit.IKT_DN9848OutputChannel[cMaxItems];
            m_PEQs = new RallaRen.Unit.IKT_PEQFilters[cMaxItems];
            m_Compressors = new RallaRen.Unit.IKT_Compressor[cMaxItems];
            m_Limiters = new RallaRen.Unit.IKT_Limiter[cMaxItems];
            m_HPFs = new RallaRen.Unit.IKT_HPF[cMaxItems];
            m_LPFs = new RallaRen.Unit.IKT_LPF[cMaxItems];

            UpdateItems();
        }

        /// <summary>
        /// Drops the sub-object tables, unhooks the manager events and unregisters the group;
        /// nulling m_GroupManager afterwards makes AddItem and RemoveItem do nothing.
        /// </summary>
        public void Dispose() {
            if (m_PEQs != null) {
                m_PEQs = null;
            }

            if (m_Compressors != null) {
                m_Compressors = null;
            }

            if (m_Limiters != null) {
                m_Limiters = null;
            }

            if (m_HPFs != null) {
                m_HPFs = null;
            }

            if (m_LPFs != null) {
                m_LPFs = null;
            }

            if (m_GroupManager != null) {
                // Removing a freshly built delegate works because delegates compare equal when
                // they wrap the same method on the same instance.
                m_GroupManager.OnRelationshipAdded -= new RelationshipChanged(m_GroupManager_OnRelationshipAdded);
                m_GroupManager.OnRelationshipRemoved -= new RelationshipChanged(m_GroupManager_OnRelationshipRemoved);

                m_GroupManager.UnRegisterGroup(m_ID);
                m_GroupManager = null;
            }
            base.Dispose();
        }

        #region Properties

        /// <summary>
        /// Compacts the slot table into a new array of just the non-null members, in slot order:
        /// with members in slots 0 and 5 the result has length 2, holding slot 0 then slot 5. A
        /// fresh array is built on each call, so changing it leaves the group's slots alone. The
        /// five getters below use the same count-then-copy pattern on their own tables.
        /// </summary>
        public RallaRen.Unit.IKT_DN9848OutputChannel[] Items {
            get {
                int ItemsCount = 0;

                for (int lp = 0; lp < m_Items.Length; lp++) {
                    if (m_Items[lp] != null) {
                        ItemsCount++;
                    }
                }

                Unit.IKT_DN9848OutputChannel[] Result = new RallaRen.Unit.IKT_DN9848OutputChannel[ItemsCount];
                for (int lp = 0, Index = 0; lp < m_Items.Length; lp++) {
                    if (m_Items[lp] != null) {
                        Result[Index++] = m_Items[lp];
                    }
                }
                return (Result);
            }
        }

        public RallaRen.Unit.IKT_HPF[] HPF {
            get {
                int ItemsCount = 0;

                for (int lp = 0; lp < m_HPFs.Length; lp++) {
                    if (m_HPFs[lp] != null) {
                        ItemsCount++;
                    }
                }

                Unit.IKT_HPF[] Result = new RallaRen.Unit.IKT_HPF[ItemsCount];
                for (int lp = 0, Index = 0; lp < m_HPFs.Length; lp++) {
                    if (m_HPFs[lp] != null) {
                        Result[Index++] = m_HPFs[lp];
                    }
                }
                return (Result);
            }
        }

        public RallaRen.Unit.IKT_LPF[] LPF {
            get {
                int ItemsCount = 0;

                for (int lp = 0; lp < m_LPFs.Length; lp++) {
                    if (m_LPFs[lp] != null) {
                        ItemsCount++;
                    }
                }

                Unit.IKT_LPF[] Result = new RallaRen.Unit.IKT_LPF[ItemsCount];
                for (int lp = 0, Index = 0; lp < m_LPFs.Length; lp++) {
                    if (m_LPFs[lp] != null) {
                        Result[Index++] = m_LPFs[lp];
                    }
                }
                return (Result);
            }
        }

        public RallaRen.Unit.IKT_PEQFilters[] PEQs {
            get {
                int ItemsCount = 0;

                for (int lp = 0; lp < m_PEQs.Length; lp++) {
                    if (m_PEQs[lp] != null) {
                        ItemsCount++;
                    }
                }

                Unit.IKT_PEQFilters[] Result = new RallaRen.Unit.IKT_PEQFilters[ItemsCount];
                for (int lp = 0, Index = 0; lp < m_PEQs.Length; lp++) {
                    if (m_PEQs[lp] != null) {
                        Result[Index++] = m_PEQs[lp];
                    }
                }
                return (Result);
            }
        }

        public RallaRen.Unit.IKT_Compressor[] Compressors {
            get {
                int ItemsCount = 0;

                for (int lp = 0; lp < m_Compressors.Length; lp++) {
                    if (m_Compressors[lp] != null) {
                        ItemsCount++;
                    }
                }

                Unit.IKT_Compressor[] Result = new RallaRen.Unit.IKT_Compressor[ItemsCount];
                for (int lp = 0, Index = 0; lp < m_Compressors.Length; lp++) {
                    if (m_Compressors[lp] != null) {
                        Result[Index++] = m_Compressors[lp];
                    }
                }
                return (Result);
            }
        }

        public RallaRen.Unit.IKT_Limiter[] Limiters {
            get {
                int ItemsCount = 0;

                for (int lp = 0; lp < m_Limiters.Length; lp++) {
                    if (m_Limiters[lp] != null) {
                        ItemsCount++;
                    }
                }

                Unit.IKT_Limiter[] Result = new RallaRen.Unit.IKT_Limiter[ItemsCount];
                for (int lp = 0, Index = 0; lp < m_Limiters.Length; lp++) {
                    if (m_Limiters[lp] != null) {
                        Result[Index++] = m_Limiters[lp];
                    }
                }
                return (Result);
            }
        }

        /// <summary>
        /// Lists the output channels the manager reports as unassigned that this group may take. A
        /// candidate must be panel-unlocked and not under SystemProtect; beyond that, bit 2 of
        /// m_Sections excludes channels already flagged InFiltersGroup and bit 3 excludes those
        /// flagged InPEQGroup.
        /// </summary>
        public RallaRen.Unit.IKT_DN9848OutputChannel[] UnassignedItems {
            get {
                IKT_GroupItem[] Source = m_GroupManager.UnassignedItems(m_ID);

                int ItemsCount = 0;
                for (int lp = 0; lp < Source.Length; lp++) {
                    if (Source[lp] is Unit.IKT_DN9848OutputChannel) {
                        ItemsCount++;
                    }
                }

                // Sized for every output channel in Source, then trimmed by Array.Resize to the
                // Count that passed the tests; for example, 6 output channels with 2 of them
                // locked gives a result of length 4.
                Unit.IKT_DN9848OutputChannel[] Items = new RallaRen.Unit.IKT_DN9848OutputChannel[ItemsCount];
                int Count = 0;
                // Neither bit set: only the lock and protect tests apply.
                if ((CKT_DN9848Constants.IsBitSet(m_Sections, 2) == false) && (CKT_DN9848Constants.IsBitSet(m_Sections, 3) == false)) {
                    for (int lp = 0; lp < Source.Length; lp++) {
                        if ((Source[lp] is Unit.IKT_DN9848OutputChannel) && (((Unit.IKT_DN9848OutputChannel)Source[lp]).PanelLock == enPanelLock.Unlocked) && (((Unit.IKT_DN9848OutputChannel)Source[lp]).SystemProtect == false)) {
                            Items[Count++] = (Unit.IKT_DN9848OutputChannel)Source[lp];
                        }
                    }
                } else if ((CKT_DN9848Constants.IsBitSet(m_Sections, 2) == true) && (CKT_DN9848Constants.IsBitSet(m_Sections, 3) == true)) {
                    // Both bits set: a channel already in either a PEQ group or a filters group is
                    // skipped.
                    for (int lp = 0; lp < Source.Length; lp++) {
                        if ((Source[lp] is Unit.IKT_DN9848OutputChannel) && (((Unit.IKT_DN9848OutputChannel)Source[lp]).InPEQGroup == false) && (((Unit.IKT_DN9848OutputChannel)Source[lp]).InFiltersGroup == false) && (((Unit.IKT_DN9848OutputChannel)Source[lp]).PanelLock == enPanelLock.Unlocked) && (((Unit.IKT_DN9848OutputChannel)Source[lp]).SystemProtect == false)) {
                            Items[Count++] = (Unit.IKT_DN9848OutputChannel)Source[lp];
                        }
                    }
                } else if (CKT_DN9848Constants.IsBitSet(m_Sections, 2) == true) {
                    // Only bit 2 set: channels already in a filters group are skipped, even if
                    // they also sit in a PEQ group.
                    for (int lp = 0; lp < Source.Length; lp++) {
                        if ((Source[lp] is Unit.IKT_DN9848OutputChannel) && (((Unit.IKT_DN9848OutputChannel)Source[lp]).InFiltersGroup == false) && (((Unit.IKT_DN9848OutputChannel)Source[lp]).PanelLock == enPanelLock.Unlocked) && (((Unit.IKT_DN9848OutputChannel)Source[lp]).SystemProtect == false)) {
                            Items[Count++] = (Unit.IKT_DN9848OutputChannel)Source[lp];
                        }
                    }
                } else {
                    // Only bit 3 set: channels already in a PEQ group are skipped.
                    for (int lp = 0; lp < Source.Length; lp++) {
                        if ((Source[lp] is Unit.IKT_DN9848OutputChannel) && (((Unit.IKT_DN9848OutputChannel)Source[lp]).InPEQGroup == false) && (((Unit.IKT_DN9848OutputChannel)Source[lp]).PanelLock == enPanelLock.Unlocked) && (((Unit.IKT_DN9848OutputChannel)Source[lp]).SystemProtect == false)) {
                            Items[Count++] = (Unit.IKT_DN9848OutputChannel)Source[lp];
                        }
                    }
                }
                Array.Resize(ref Items, Count);
                return (Items);
            }
        }
        #endregion

        /// <summary>
        /// Records the membership with the manager, then sets the channel flags that match this
        /// group's section bits, passing this group as the owner. Without a manager, as after
        /// Dispose, nothing happens.
        /// </summary>
        public void AddItem(Unit.IKT_DN9848OutputChannel Item) {
            if (m_GroupManager != null) {
                m_GroupManager.AddRelationship(m_ID, Item.ID);

                if (CKT_DN9848Constants.IsBitSet(m_Sections, 2) == true) {
                    Item.set_InFiltersGroup(true, this);
                }
                if (CKT_DN9848Constants.IsBitSet(m_Sections, 3) == true) {
                    Item.set_InPEQGroup(true, this);
                }
            }
        }

        /// <summary>
        /// Clears the InFiltersGroup and InPEQGroup flags, as the section bits select, on every
        /// output channel the manager still lists for this group, without removing any
        /// relationship.
        /// </summary>
        public override void UnAssignChannelFlags() {
            IKT_GroupItem[] Items = m_GroupManager.GetGroupItems(m_ID);

            for (int lp = 0; lp < Items.Length; lp++) {
                if (Items[lp] is RallaRen.Unit.IKT_DN9848OutputChannel) {
                    if (CKT_DN9848Constants.IsBitSet(m_Sections, 2) == true) {
                        ((RallaRen.Unit.IKT_DN9848OutputChannel)Items[lp]).set_InFiltersGroup(false, this);
                    }
                    if (CKT_DN9848Constants.IsBitSet(m_Sections, 3) == true) {
                        ((RallaRen.Unit.IKT_DN9848OutputChannel)Items[lp]).set_InPEQGroup(false, this);
                    }
                }
            }
        }

        /// <summary>
        /// Mirror of AddItem: removes the channel relationship, then clears the flags this group's
        /// section bits control.
        /// </summary>
        public void RemoveItem(Unit.IKT_DN9848OutputChannel Item) {
            if (m_GroupManager != null) {
                m_GroupManager.RemoveRelationship(enRelationshipType.Channel, m_ID, Item.ID);

                if (CKT_DN9848Constants.IsBitSet(m_Sections, 2) == true) {
                    Item.set_InFiltersGroup(false, this);
                }
                if (CKT_DN9848Constants.IsBitSet(m_Sections, 3) == true) {
                    Item.set_InPEQGroup(false, this);
                }
            }
        }

        #region Group EventHandlers
        /// <summary>
        /// The Type and ID arguments are ignored. Any relationship change rebuilds the whole table
        /// before OnGroupChange subscribers are told, so they read the updated Items.
        /// </summary>
        private void m_GroupManager_OnRelationshipAdded(enRelationshipType Type, byte ID) {
            UpdateItems();

            if (OnGroupChange != null) {
                OnGroupChange();
            }
        }

        /// <summary>
        /// Rebuilds the slot tables from the manager's current item list. Slot i takes the i-th
        /// returned item when it is an output channel, gets its section flags set and has its
        /// sub-objects cached at the same index. Any other item type leaves slot i empty in every
        /// table.
        /// </summary>
        public void UpdateItems() {
            IKT_GroupItem[] Source = m_GroupManager.GetGroupItems(m_ID);

            for (int lp = 0; lp < Source.Length; lp++) {
                if (Source[lp] is Unit.IKT_DN9848OutputChannel) {
                    m_Items[lp] = (Unit.IKT_DN9848OutputChannel)Source[lp];

                    if (CKT_DN9848Constants.IsBitSet(m_Sections, 3) == true) {
                        ((Unit.IKT_DN9848OutputChannel)Source[lp]).set_InPEQGroup(true, this);
                    }
                    if (CKT_DN9848Constants.IsBitSet(m_Sections, 2) == true) {
                        ((Unit.IKT_DN9848OutputChannel)Source[lp]).set_InFiltersGroup(true, this);
                    }

                    // These sub-object references are read once per rebuild; the getters such as
                    // PEQs and Compressors return what was cached here.
                    m_PEQs[lp] = m_Items[lp].PEQFilters;
                    m_Compressors[lp] = m_Items[lp].Compressor;
                    m_Limiters[lp] = m_Items[lp].Limiter;
                    m_HPFs[lp] = m_Items[lp].HPF;
                    m_LPFs[lp] = m_Items[lp].LPF;
                } else {
                    m_Items[lp] = null;
                    m_PEQs[lp] = null;
                    m_Compressors[lp] = null;
                    m_Limiters[lp] = null;
                    m_HPFs[lp] = null;
                    m_LPFs[lp] = null;
                }
            }
            // Clears the slots past the end of the list, so a group that shrinks from 3 items to 2
            // loses the stale entry in slot 2.
            for (int lp = Source.Length; lp < m_Items.Length; lp++) {
                m_Items[lp] = null;
                m_PEQs[lp] = null;
                m_Compressors[lp] = null;
                m_Limiters[lp] = null;
                m_HPFs[lp] = null;
                m_LPFs[lp] = null;
            }
            Source = null;
        }

        /// <summary>
        /// Same full rebuild and notification as for an added relationship.
        /// </summary>
        private void m_GroupManager_OnRelationshipRemoved(enRelationshipType Type, byte ID) {
            UpdateItems();

            if (OnGroupChange != null) {
                OnGroupChange();
            }
        }
        #endregion

        #region Notifiers
        /// <summary>
        /// Forwards a PEQ change to every member except the one whose ID equals Channel_ID, so the
        /// sending channel is not given its own value again. For example, members 3, 4 and 7 with
        /// Channel_ID 4 update 3 and 7. Empty slots are skipped.
        /// </summary>
        public override void PEQNotify(PEQGROUP_MESSAGE_ID MsgId, byte Channel_ID, int Index, object DataValue) {
            if (m_Items.Length > 0) {
                for (short lp = 0; lp < m_Items.Length; lp++) {
                    if (m_Items[lp] != null && Channel_ID != m_Items[lp].ID) {
                        m_Items[lp].PEQFilters.UpdateAbsolutes(MsgId, Channel_ID, Index, DataValue);
                    }
                }
            }
        }

        /// <summary>
        /// Routes a filter change to the matching sub-object of every other member: APF messages go
        /// to AllPassFilter, HPF to HPF, LPF to LPF and the phase message to Phase. Message IDs
        /// outside these groups are ignored.
        /// </summary>
        public override void FilterNotify(FILTERGROUP_MESSAGE_ID MsgId, byte Channel_ID, object DataValue) {
            if (m_Items.Length > 0) {
                switch (MsgId) {
                    case FILTERGROUP_MESSAGE_ID.APF_TYPE:
                    case FILTERGROUP_MESSAGE_ID.APF_FREQUENCY:
                    case FILTERGROUP_MESSAGE_ID.APF_Q:
                        for (short lp = 0; lp < m_Items.Length; lp++) {
                            if (m_Items[lp] != null && Channel_ID != m_Items[lp].ID) {
                                // In CKT_AllPass, UpdateAbsolutes applies the value through its
                                // click setters while suppressing its own group event, so this
                                // fan-out does not raise the group change again.
                                m_Items[lp].AllPassFilter.UpdateAbsolutes(MsgId, DataValue);
                            }
                        }
                        break;
                    case FILTERGROUP_MESSAGE_ID.HPF_TYPE:
                    case FILTERGROUP_MESSAGE_ID.HPF_FREQUENCY:
                    case FILTERGROUP_MESSAGE_ID.HPF_SLOPE:
                    case FILTERGROUP_MESSAGE_ID.HPF_PEAKGAIN:
                        for (short lp = 0; lp < m_Items.Length; lp++) {
                            if (m_Items[lp] != null && Channel_ID != m_Items[lp].ID) {
                                m_Items[lp].HPF.UpdateAbsolutes(MsgId, DataValue);
                            }
                        }
                        break;
                    case FILTERGROUP_MESSAGE_ID.LPF_TYPE:
                    case FILTERGROUP_MESSAGE_ID.LPF_FREQUENCY:
                    case FILTERGROUP_MESSAGE_ID.LPF_SLOPE:
                    case FILTERGROUP_MESSAGE_ID.LPF_PEAKGAIN:
                        for (short lp = 0; lp < m_Items.Length; lp++) {
                            if (m_Items[lp] != null && Channel_ID != m_Items[lp].ID) {
                                m_Items[lp].LPF.UpdateAbsolutes(MsgId, DataValue);
                            }
                        }
                        break;
                    case FILTERGROUP_MESSAGE_ID.PHASE_REFEREMCE:
                        for (short lp = 0; lp < m_Items.Length; lp++) {
                            if (m_Items[lp] != null && Channel_ID != m_Items[lp].ID) {
                                m_Items[lp].Phase.UpdateAbsolutes(MsgId, DataValue);
                            }
                        }
                        break;
                    default:
                        break;
                }
            }
        }
        #endregion
    }
}
