/*
 * Turns an app into XML text and back. Save writes every unit and then the group manager inside
 * one Document element. Load walks that text, making a new unit in the given document for each
 * DN9848Unit element and handing the element named by the group manager's ProgID to the group
 * manager.
 */
using System.IO;
using System.Text;
using System.Xml;
using KTMidas;
using RallaRen;
using RallaRen.Unit;

namespace KTAddInsExample
{
    /// <summary>Saves and loads a document's DN9848 part as the host does.</summary>
    public static class HostDocumentXml
    {
        public static string Save(IKT_DN9848App app)
        {
            var xml = new StringBuilder();
            using (var writer = XmlWriter.Create(xml, new XmlWriterSettings { Indent = true }))
            {
                writer.WriteStartElement("Document");
                foreach (IKT_DN9848Unit unit in app.Units)
                {
                    unit.WriteXML(writer);
                }
                // Because this element comes after the units, Load reaches it only after every
                // saved unit has been created.
                app.GroupManager.WriteXML(writer);
                writer.WriteEndElement();
            }
            // The builder is read only after the writer is disposed, and so flushed; reading it
            // inside the using block could miss buffered output.
            return xml.ToString();
        }

        public static void Load(IKT_DN9848App app, IKT_Document doc, string xml)
        {
            using (var reader = XmlReader.Create(new StringReader(xml), new XmlReaderSettings { IgnoreWhitespace = true }))
            {
                // Only the else branch calls Read, so each ReadXML must leave the reader past its
                // element, or the loop meets the same element again.
                while (!reader.EOF)
                {
                    if (reader.NodeType == XmlNodeType.Element && reader.LocalName == "DN9848Unit")
                    {
                        app.CreateUnit(doc).ReadXML(reader);
                    }
                    else if (reader.NodeType == XmlNodeType.Element && reader.LocalName == app.GroupManager.ProgID)
                    {
                        app.GroupManager.ReadXML(reader);
                    }
                    else
                    {
                        reader.Read();
                    }
                }
            }
        }
    }
}
