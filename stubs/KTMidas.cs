// Stand-in for the host program's KTMidas library (not in this repository): only the members
// that the two add-ins call, as listed in ../shared/HOST.md. Plain behaviour, enough to run them.
using System;
using System.Collections.Generic;
using System.Xml;
using System.Windows.Forms;

namespace KTMidas
{
    public enum KT_ErrorSeverity
    {
        Low, Err, Sys, Error, Warning, Critical, NotImplemented, Severe, HighSeverity, Fatal, FatalErr, NoBang,
        proAssert, proError, proCritical,
        KT_SEVERITY_WARNING, KT_SEVERITY_ERROR, KT_SEVERITY_CRITICAL, KT_ERR_SUGGEST_INSTR_RESTART
    }

    /// <summary>The host's error pane: every report is kept in Errors, in order.</summary>
    public static class CKT_ErrorObject
    {
        public static readonly List<string> Errors = new List<string>();

        public static void AddError(KT_ErrorSeverity Severity, string Message, string Source)
        {
            AddError((int)Severity, 0, Message, Source, "");
        }

        public static void AddError(KT_ErrorSeverity Severity, string Message, string Source, string Method, string Module)
        {
            AddError((int)Severity, 0, Message, Source + " " + Method, Module);
        }

        public static void AddError(int Severity, ushort Code, string Message, string Source, string Module)
        {
            lock (Errors)
            {
                Errors.Add(((KT_ErrorSeverity)Severity) + ": " + Message + " [" + Source + "] " + Module);
            }
        }
    }

    /// <summary>Brings a value into [Min, Max] and says whether it already was.</summary>
    public static class CKT_Ranges
    {
        public static bool InRange(ref byte Val, byte Min, byte Max) { return Clamp(ref Val, Min, Max); }
        public static bool InRange(ref short Val, short Min, short Max) { return Clamp(ref Val, Min, Max); }
        public static bool InRange(ref int Val, int Min, int Max) { return Clamp(ref Val, Min, Max); }
        public static bool InRange(ref long Val, long Min, long Max) { return Clamp(ref Val, Min, Max); }
        public static bool InRange(ref float Val, float Min, float Max) { return Clamp(ref Val, Min, Max); }

        private static bool Clamp<T>(ref T Val, T Min, T Max) where T : IComparable<T>
        {
            if (Val.CompareTo(Min) < 0) { Val = Min; return false; }
            if (Val.CompareTo(Max) > 0) { Val = Max; return false; }
            return true;
        }
    }

    public interface IKT_XMLPersist
    {
        bool ReadXML(XmlReader xmlFileReader);
        bool WriteXML(XmlWriter xmlFileWriter);
    }

    public interface IKT_Document { }

    /// <summary>The document's registry of group managers.</summary>
    public interface IKT_DocumentGroupManager
    {
        void RegisterGroupManager(GroupManager.IKT_GroupManager GroupManager);
        void UnRegisterGroupManager(GroupManager.IKT_GroupManager GroupManager);
    }

    public interface IKT_Document3 : IKT_Document
    {
        IKT_DocumentGroupManager DocumentGroupManager { get; }
    }

    public interface IKT_UnitNumberGenerator
    {
        short GetNextFreeUnitNumber();
        short GetNextFreeUnitNumber(short Start);
        short GetPreviousFreeUnitNumber(short Start);
        short ReturnUnitNumber { set; }
        void SwapUnitNumber(short OldNumber, short NewNumber);
    }

    /// <summary>Closed and notOpen, Open, open and PORT_OK each name one value.</summary>
    public enum enPortStatus
    {
        notOpen = 0, Closed = 0,
        open = 1, Open = 1, PORT_OK = 1
    }

    public interface IKT_ManagedPortConfiguration
    {
        IKT_ManagedPortConfiguration Clone();
    }

    public interface IKT_ManagedCommsDevice
    {
        bool ReceiveMsg(ref byte[] pBuffer, Int16 Timeout);
        bool SendMsg(byte[] pBuffer, int ReceiveLength);
        bool Open();
        bool Close();
        enPortStatus Status { get; }
        bool Initialise(IKT_ManagedPortConfiguration PortConfiguration);
        IKT_ManagedCommsDevice Clone();
    }

    public interface IKT_ManagedProtocol
    {
        IKT_ManagedCommsDevice CommsDevice { set; }
        void RequiredCommsPortTypes(ref string[] Types);
        IKT_ManagedPortConfiguration CommsPortConfiguration(string DeviceTypeName);
        bool IsDirty { get; set; }
    }

    public interface IKT_DevicePortConfiguration2
    {
        string DeviceType { get; set; }
        string UnitName { get; set; }
        List<string> CommsDeviceTypes { get; }
        short UnitAddress { get; set; }
        string AssignedPort { get; set; }
        bool UnitOffLine { set; }
        IKT_ManagedCommsDevice CommsDevice { get; }
    }

    public interface IKT_Application { }

    public interface IKT_CommsManager { }

    public interface IKT_CommsDeviceType2
    {
        IKT_CommsDeviceType2 Clone();
    }

    public interface IKT_CommsManagerSetUp
    {
        void AddCommsDeviceType(IKT_CommsDeviceType2 DeviceType);
        void RemoveCommsDeviceType(IKT_CommsDeviceType2 DeviceType);
    }

    public interface IKT_CommsManagerSetUp2 : IKT_CommsManagerSetUp { }

    public interface IKT_CommsAddIn
    {
        IKT_Application theApplication { get; set; }
        IKT_CommsManagerSetUp theCommsManager { get; set; }
        System.Diagnostics.FileVersionInfo fviFileInfo { get; }
        void Connect();
        void Disconnect();
    }

    /// <summary>
    /// The host's settings panel for a serial comms device type: a form whose Load hands over to
    /// DerivedFormLoad, and whose XML holds the base attributes followed by the derived ones.
    /// </summary>
    public abstract class CKT_SerialCommsDeviceTypeBase2 : Form, IKT_CommsDeviceType2, IDisposable
    {
        protected int m_MaxAssignments = 1;
        protected string m_sCommsDeviceTypeName = "";
        private string m_CommsSettings = "Not Assigned";

        protected CKT_SerialCommsDeviceTypeBase2()
        {
            Load += new EventHandler(DerivedFormLoad);
        }

        public IKT_ManagedPortConfiguration PortConfiguration { get; set; }
        public string MyProgID { get; set; }
        public string ProgID { get; set; }
        public string ComPortID { get; set; }
        public IKT_CommsManager CommsManager { get; set; }
        public string CommsDeviceTypeName { get { return m_sCommsDeviceTypeName; } }
        public int MaxAssignments { get { return m_MaxAssignments; } }

        /// <summary>"Not Assigned" or the assigned port: a four-character prefix and its number, such as "COM 3".</summary>
        public string CommsSettings
        {
            get { return m_CommsSettings; }
            set
            {
                m_CommsSettings = value;
                ComPortChanged();
            }
        }

        public void Initialise(string CommsDeviceTypeName, string ProgID, int MaxAssignments)
        {
            m_sCommsDeviceTypeName = CommsDeviceTypeName;
            this.ProgID = ProgID;
            m_MaxAssignments = MaxAssignments;
        }

        public IKT_CommsDeviceType2 Clone()
        {
            return CreateClone();
        }

        public bool ReadXML(XmlReader xmlFileReader)
        {
            xmlFileReader.MoveToAttribute("Name");
            m_sCommsDeviceTypeName = xmlFileReader.Value;
            xmlFileReader.MoveToAttribute("ProgID");
            ProgID = xmlFileReader.Value;
            xmlFileReader.MoveToAttribute("Port");
            m_CommsSettings = xmlFileReader.Value;
            return DerivedReadXML(xmlFileReader);
        }

        public bool WriteXML(XmlWriter xmlFileWriter)
        {
            xmlFileWriter.WriteAttributeString("Name", m_sCommsDeviceTypeName);
            xmlFileWriter.WriteAttributeString("ProgID", ProgID);
            xmlFileWriter.WriteAttributeString("Port", m_CommsSettings);
            return DerivedWriteXML(xmlFileWriter);
        }

        public abstract void ComPortChanged();
        protected abstract IKT_CommsDeviceType2 CreateClone();
        protected abstract bool DerivedReadXML(XmlReader xmlFileReader);
        protected abstract bool DerivedWriteXML(XmlWriter xmlFileWriter);
        protected abstract void DerivedFormLoad(object sender, EventArgs e);
    }
}
