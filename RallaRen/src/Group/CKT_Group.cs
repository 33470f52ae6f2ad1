using System;
using System.Collections;
using System.Xml;

using KTMidas;
using KTMidas.GroupManager;

namespace RallaRen.Group
{
	/// <summary>
	/// Summary description for CKT_Group.
	/// </summary>
	/// 
	public class CKT_Group : IKT_Group
	{
		/// <summary>
		/// Version 1 adds the Sect attribute. Version 0 files have no section byte.
		/// </summary>
		protected		const int		m_ClassVersion = 1;
		protected		enGroupType		m_GroupType;
		protected		string			m_Name;
		protected		byte			m_ID;
		protected		IKT_DN9848GroupManager		m_GroupManager = null;
		protected		byte			m_Sections = 0;

		public			event			GroupNameChanged		OnGroupNameChanged;


		#region Construction/Deletion

		public CKT_Group(enGroupType Type)
		{
			m_GroupType = Type;
		}

		public CKT_Group()
		{
		}

		#endregion

		#region IKT_Group


		/// <summary>
		/// Gets or sets the sections.
		/// </summary>
		/// <value>The sections.</value>
		/// 
		public byte Sections
		{
			get{return m_Sections;}

			set
			{
				if(m_Sections != value)
				{
					m_Sections = value;
				}
			}
		}


		/// <summary>
		/// Gets or sets the name.
		/// </summary>
		/// <value>The name.</value>
		/// 
		public string Name
		{
			get{return m_Name;}

			set
			{
				if(m_Name != value)
				{
					m_Name = value;

					// notify anyone who is interested
					if(OnGroupNameChanged != null)
					{
						OnGroupNameChanged(m_Name);
					}
				}
			}
		}


		/// <summary>
		/// Gets or sets the type.
		/// </summary>
		/// <value>The type.</value>
		/// 
		public enGroupType Type
		{
			get{return m_GroupType;}
			set{m_GroupType = value;}
		}


		/// <summary>
		/// Gets or sets the ID.
		/// </summary>
		/// <value>The ID.</value>
		/// 
		public byte ID
		{
			get{return m_ID;}
			set{m_ID = value;}
		}

		/// <summary>
		/// Unassigns the channel flags.
		/// This method is overloaded in concrete groups, because we do not want the abstract
		/// definition to adversly affect a document
		/// </summary>
		/// 
		public virtual void UnAssignChannelFlags()
		{
		}


		/// <summary>
		/// Disposes this instance.
		/// </summary>
		/// 
		public void Dispose()
		{

		}


		public virtual void FilterNotify(FILTERGROUP_MESSAGE_ID MsgId,
										 byte Channel_ID,
										 object DataValue)
		{
		}


		public virtual void PEQNotify(PEQGROUP_MESSAGE_ID MsgId,
										    byte Channel_ID,
										    int Index,
										    object DataValue)
		{
		}
		
		#endregion
	

		#region IKT_XMLPersist Members

		/// <summary>
		/// Writes the XML.
		/// </summary>
		/// <param name="xmlFileWriter">The XML file writer.</param>
		/// 
		public bool WriteXML(XmlWriter xmlFileWriter)
		{
			bool	bReturn = true;

			try
			{
				// create a node for this item
				xmlFileWriter.WriteStartElement("Group");
				// ReadXML reads these attributes by position: Ver, ID, Type, Name, then Sect.
				xmlFileWriter.WriteAttributeString("Ver", m_ClassVersion.ToString());
				xmlFileWriter.WriteAttributeString("ID", m_ID.ToString());
				if(m_GroupType == enGroupType.Input)
				{
					xmlFileWriter.WriteAttributeString("Type", "In");
				}
				else
				{
					xmlFileWriter.WriteAttributeString("Type", "Out");
				}
				xmlFileWriter.WriteAttributeString("Name", m_Name);
				xmlFileWriter.WriteAttributeString("Sect", m_Sections.ToString());
				xmlFileWriter.WriteEndElement();

				bReturn = true;
			}
			catch (Exception ex)
			{
				CKT_ErrorObject.AddError(KT_ErrorSeverity.Fatal, ex.Message, "Write File", "DocTemplate.WriteXML", "KTMidas");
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
				// If the reader is not on a Group element, nothing is read and the method still
				// returns true.
				if(xmlFileReader.IsStartElement("Group"))
				{
					xmlFileReader.MoveToNextAttribute();
					int ReadVersion = Int32.Parse(xmlFileReader.Value);

					if (ReadVersion > m_ClassVersion)
					{
						// report an error
						CKT_ErrorObject.AddError(0, 1, "Invalid DN9848 Class Version.  Download a more recent version of software please.", "AutoSoloPage.ReadXML", "DN9340 UI");
						bReturn = false;
					}
					else
					{
						// read the group id
						xmlFileReader.MoveToNextAttribute();
						m_ID = Byte.Parse(xmlFileReader.Value);

						// type
						xmlFileReader.MoveToNextAttribute();
						// Any Type value other than "In" loads as Output.
						if("In" == xmlFileReader.Value)
						{
							m_GroupType = enGroupType.Input;
						}
						else
						{
							m_GroupType = enGroupType.Output;
						}

						// name
						xmlFileReader.MoveToNextAttribute();
						m_Name = xmlFileReader.Value;

						// for compatibility of v0 -> vn.... change this to anything > 0
						if(ReadVersion != 0) 
						{
							// sections
							xmlFileReader.MoveToNextAttribute();
							m_Sections = Byte.Parse(xmlFileReader.Value);
						}
						bReturn = true;
					}
		
					// set the cursor down
					xmlFileReader.Read();
				}
			}
			catch (Exception ex)
			{
				CKT_ErrorObject.AddError(KT_ErrorSeverity.Fatal, ex.Message, "Read File", "DocTemplate.ReadXML", "KTMidas");
				bReturn = false;
			}

			return bReturn;
		}

		#endregion
	}


	/// <summary>
	/// Summary description for CKT_GroupComparer.
	/// </summary>
	/// 
	internal class CKT_GroupComparer : IComparer
	{
		public CKT_GroupComparer()
		{
		}


		/// <summary>
		/// Compares the specified x.
		/// </summary>
		/// <param name="x">The x.</param>
		/// <param name="y">The y.</param>
		/// 
		public int Compare(object x, object y)
		{
			// Zero means "equal" and is also returned when either argument is not an IKT_Group.
			int	Result = 0;				// defaults to no swap

			// instantiate local objects for readability later on
			IKT_Group GroupX = null;
			IKT_Group	GroupY = null;

			if(x is IKT_Group && y is IKT_Group)
			{
				GroupX = (IKT_Group)x;
				GroupY = (IKT_Group)y;

				if(GroupX.ID != GroupY.ID)
				{
					// +ve swap element with element before it in the queue,
					// -ve leave order as is
					Result = (GroupX.ID > GroupY.ID ? 1 : -1);
				}
			}

			// clean up
			GroupX = null;
			GroupY = null;

			return Result;
		}
	}
}
