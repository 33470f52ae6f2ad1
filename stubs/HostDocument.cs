// Stand-in for the host program's document (not in this repository): it hands out unit numbers
// and keeps the registry of the plug-ins' group managers, as a host document does.
using System.Collections.Generic;
using KTMidas.GroupManager;

namespace KTMidas
{
    public class CKT_HostDocument : IKT_Document3, IKT_UnitNumberGenerator, IKT_DocumentGroupManager
    {
        private readonly SortedSet<short> m_UsedNumbers = new SortedSet<short>();

        /// <summary>The group managers registered with this document.</summary>
        public readonly List<IKT_GroupManager> GroupManagers = new List<IKT_GroupManager>();

        public IKT_DocumentGroupManager DocumentGroupManager { get { return this; } }

        public void RegisterGroupManager(IKT_GroupManager GroupManager)
        {
            if (!GroupManagers.Contains(GroupManager)) GroupManagers.Add(GroupManager);
        }

        public void UnRegisterGroupManager(IKT_GroupManager GroupManager)
        {
            GroupManagers.Remove(GroupManager);
        }

        /// <summary>Takes the lowest free number from 1.</summary>
        public short GetNextFreeUnitNumber()
        {
            return GetNextFreeUnitNumber(0);
        }

        /// <summary>Takes the lowest free number above Start.</summary>
        public short GetNextFreeUnitNumber(short Start)
        {
            short Number = (short)(Start + 1);
            while (m_UsedNumbers.Contains(Number)) Number++;
            m_UsedNumbers.Add(Number);
            return Number;
        }

        /// <summary>Takes the highest free number below Start; Start itself when none is free.</summary>
        public short GetPreviousFreeUnitNumber(short Start)
        {
            for (short Number = (short)(Start - 1); Number >= 1; Number--)
            {
                if (m_UsedNumbers.Add(Number)) return Number;
            }
            return Start;
        }

        public short ReturnUnitNumber
        {
            set { m_UsedNumbers.Remove(value); }
        }

        public void SwapUnitNumber(short OldNumber, short NewNumber)
        {
            m_UsedNumbers.Remove(OldNumber);
            m_UsedNumbers.Add(NewNumber);
        }
    }
}
