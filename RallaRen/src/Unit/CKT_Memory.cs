using KTMidas;
using System;
using System.Collections.Generic;
using System.Text;

namespace RallaRen.Unit
{
    /// <summary>
    /// MEMORY REPRESENTATION CLASS
    /// no need to deal with interprating the byte stream because the DN-9848 
    /// does that for us.  However, this will be a representation so that
    /// we can name the presets/maps successfully.
    /// </summary>
    public class CKT_Memory : IKT_Memory, IDisposable
    {
        #region LOCAL ATTRIBUTES

        /// <summary>
        /// delegate declaration
        /// </summary>
        public event MemoryDataChanged OnMemoryDataChanged;

        /// <summary>
        /// This is the 898-byte[] representation of the memory object.
        /// </summary>
        private byte[] m_MemoryStream;
        /// <summary> 
        /// This is the type of memory this represents (User, Preset or System).
        /// </summary>
        private enMemoryType m_MemoryType;
        /// <summary>
        /// This is the number of this memory map.  The UI handles this as a number 
        /// between 1 and the number of memories of that type.  This class stores the number as a contiguous starting from 0.
        /// </summary>
        private short m_sMemoryNumber = 0;
        /// <summary>
        /// This is a user friendly name that identifies the memory.
        /// </summary>
        private string m_MemoryName;
        #endregion

        #region CONSTRUCTION/CONCLUSION

        /// <summary>
        /// Create a memory map instance
        /// </summary>
        /// <param name="MemType">Memory type</param>
        /// <param name="Number">Number</param>
        public CKT_Memory(enMemoryType MemType, short Number)
        {
            // The image is 898 bytes. Byte 0 holds the memory number and bytes 873..896 hold the
            // 24-character name.
            m_MemoryStream = new byte[CKT_DN9848Constants.DN9848_MEMORYMAP_SIZE];
            m_MemoryType = MemType;
            m_sMemoryNumber = Number;
            // The byte cast keeps the low 8 bits, so the default constructor's -1 is stored as
            // 255.
            m_MemoryStream[0] = (byte)m_sMemoryNumber;
            ResetMemory();
        }

        public CKT_Memory()
        {
            m_MemoryStream = new byte[CKT_DN9848Constants.DN9848_MEMORYMAP_SIZE];
            m_MemoryType = enMemoryType.Unknown;
            m_sMemoryNumber = -1;
            ResetMemory();
        }
       
        public void Initialise(enMemoryType MemType, short Number)
        {
            m_MemoryType = MemType;
            m_sMemoryNumber = Number;
            m_MemoryStream[0] = (byte)m_sMemoryNumber;
        }

        /// <summary>
        /// Blank all of the memory components
        /// </summary>
        /// <returns></returns>
        public bool ResetMemory()
        {

            //This stores our blank memory version
            if (CKT_DN9848Constants.g_BLANKMEMORY != null)
            {
                // LoadMemory replaces the whole image with a copy of the blank array. The name it
                // reads is overwritten just below.
                int TempIndex = 0;
                LoadMemory(ref TempIndex, CKT_DN9848Constants.g_BLANKMEMORY);
            }
            //a useful name
            m_MemoryName = "DEFAULT";
            //stream
            m_MemoryStream[0] = (byte)m_sMemoryNumber;

            if (OnMemoryDataChanged != null)
            {
                OnMemoryDataChanged();
            }
            
            return true;
        }
        #endregion

        #region STREAM DATA AND FILE OPERATIONS

        /// <summary>
        /// Copy the data from the DataStream to our memory array
        /// and interpret the username
        /// </summary>
        /// <param name="Index"></param>
        /// <param name="DataStream"></param>
        /// <returns></returns>
        public bool LoadMemory(ref int Index, byte[] DataStream)
        {
            //keep a record of where we got it from
            int LocalIndex = Index;

            //store this memory's 898 bytes of the sequence to use at save time.
            m_MemoryStream = new byte[CKT_DN9848Constants.DN9848_MEMORYMAP_SIZE];
            Array.Copy(DataStream, Index, m_MemoryStream, 0, CKT_DN9848Constants.DN9848_MEMORYMAP_SIZE);

            //increment the index beyond the mixer part.
            //it will be covered when the UnitMixer creates a new
            //object and does the same thing.
            Index += 873;

            //interpret the username
            StringBuilder Str = new StringBuilder();
            // The name occupies 24 bytes starting 873 past Index. Zero bytes are dropped, each
            // other byte becomes one char, and trailing spaces are trimmed, so "LIVE" plus 20
            // spaces gives "LIVE".
            for (int indx = 0; indx < CKT_DN9848Constants.DN9848_MEMORYNAMELENGTH; indx++)
            {
                byte temp = DataStream[Index++];
                if (temp != 0)
                {
                    Str.Append((char)temp);
                }
            }
            m_MemoryName = Str.ToString().TrimEnd(' ');

            // The image kept is the 898 bytes from where Index started, and Index advances by
            // exactly 898.
            Index = LocalIndex + CKT_DN9848Constants.DN9848_MEMORYMAP_SIZE;

            if (OnMemoryDataChanged != null)
            {
                OnMemoryDataChanged();
            }
            return true;
        }

        /// <summary>
        /// save the data to the data stream to upload to the processor
        /// or to file.
        /// </summary>
        /// <param name="Index"></param>
        /// <param name="DataStream"></param>
        /// <returns></returns>
        public bool SaveMemory(ref int Index, byte[] DataStream)
        {
            bool RetVal = true;
            try
            {
                int STR_Index = 873;
                m_MemoryStream[0] = (byte)m_sMemoryNumber;
                
                //update the Stream with the new name
                
                for (int indx = 0; indx < CKT_DN9848Constants.DN9848_MEMORYNAMELENGTH; indx++)
                {
                    // Names are padded with spaces to 24 and cut at 24. For example, "Stage" is
                    // written as 5 bytes followed by 19 spaces, which LoadMemory trims away again.
                    if (indx >= m_MemoryName.Length)
                    {
                        m_MemoryStream[STR_Index++] = (byte)32;
                    }
                    else
                    {
                        m_MemoryStream[STR_Index++] = (byte)m_MemoryName[indx];
                    }
                }
                //copy the memory map to the stream
               m_MemoryStream.CopyTo(DataStream, Index);

                Index += CKT_DN9848Constants.DN9848_MEMORYMAP_SIZE;
            }
            catch (Exception )
            {
                RetVal = false;
            }
            return RetVal;
        }
        #endregion

        /// <summary>
        /// Create a copy
        /// </summary>
        /// <returns></returns>
        public IKT_Memory CloneMemory()
        {
            // The constructor's ResetMemory runs first, and its image and name are then replaced.
            CKT_Memory temp = new CKT_Memory(this.m_MemoryType, this.m_sMemoryNumber);
            temp.m_MemoryStream = (byte[])m_MemoryStream.Clone();
            temp.m_MemoryName = m_MemoryName;
            return temp;
        }

        /// <summary>
        /// Create a copy
        /// </summary>
        /// <param name="Source"></param>
        /// <returns></returns>
        public bool CopyMemory(IKT_Memory Source)
        {
            // Source must be a CKT_Memory. Type and number are not copied, so byte 0 holds the
            // source's number until SaveMemory stamps it again.
            CKT_Memory TempSource = (CKT_Memory)Source;
            m_MemoryStream = (byte[])TempSource.m_MemoryStream.Clone();
            m_MemoryName = TempSource.m_MemoryName.TrimEnd(' ');

            TempSource = null;
            if (OnMemoryDataChanged != null)
            {
                OnMemoryDataChanged();
            }
            return true;
        }

        /// <summary>
        /// Get/Set: Name of this Memory Map
        /// </summary>
        public string MemoryName
        {
            get { return m_MemoryName; }
            set
            {
                if (value != m_MemoryName)
                {
                    m_MemoryName = value;
                }

                // The event is raised even when the name is unchanged.
                if (OnMemoryDataChanged != null)
                {
                    OnMemoryDataChanged();
                }
            }
        }


        /// <summary>
        /// Get: e.g. U01, S01, P01....
        /// </summary>
        public string MemoryNumberString
        {
            get
            {
                string sRetVal = "";
                switch (m_MemoryType)
                {
                    case enMemoryType.User:     sRetVal = "U"; break;
                    case enMemoryType.System:   sRetVal = "S"; break;
                    case enMemoryType.Preset:   sRetVal = "P"; break;
                }
                //append the number
                if (9 > m_sMemoryNumber)
                {
                    sRetVal += "0" + (m_sMemoryNumber + 1).ToString();
                }
                else
                {
                    sRetVal += (m_sMemoryNumber + 1).ToString();
                }

                return sRetVal;
            }
        }

        /// <summary>
        /// Get: e.g. 0, 1, 2, 3, ... 18
        /// </summary>
        public short MemoryNumber
        {
            get { return m_sMemoryNumber; }
        }

        /// <summary>
        /// Return a COPY of the current data stream
        /// </summary>
        public byte[] RawMemory
        {
            get
            {
                int Index = 0;
                // The getter returns a fresh array, but SaveMemory also writes the name and number
                // into the internal image.
                byte[] DataStream = (byte[])m_MemoryStream.Clone();
                SaveMemory(ref Index, DataStream);
                return DataStream;
            }
            set
            {
                int Index = 0;
                LoadMemory(ref Index, value);
            }
        }


        public void Dispose()
        {
            m_MemoryStream = null;
        }
    }
}
