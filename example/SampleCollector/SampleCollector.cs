/*
 * Supplies the body of a section as a plug-in collector: one TABLE "machine" with a single ITEMS
 * row holding the machine name, operating system and processor count from Environment.
 * SnapshotManager opens the SECTION element before Collect and closes it after, so Collect only
 * writes the TABLE.
 */
using System;
using System.Xml;

namespace SampleCollector
{
    /// <summary>
    /// A custom collector: one row of table machine with this machine's name, operating system
    /// and processor count
    /// </summary>
    public class SampleCollector : Source.Provider.ICollector
    {
        public void Collect(XmlWriter writer)
        {
            writer.WriteStartElement("TABLE");
            writer.WriteAttributeString("ID", "machine");
            writer.WriteStartElement("ITEMS");
            WriteItem(writer, "machine_name", Environment.MachineName);
            WriteItem(writer, "os_version", Environment.OSVersion.ToString());
            WriteItem(writer, "processor_count", Environment.ProcessorCount.ToString());
            // The first end closes ITEMS and the second closes TABLE, which leaves the writer back
            // at the SECTION level its caller opened.
            writer.WriteEndElement();
            writer.WriteEndElement();
        }

        private static void WriteItem(XmlWriter writer, string strItem, string strValue)
        {
            writer.WriteStartElement("ITEM");
            writer.WriteAttributeString("ID", strItem);
            writer.WriteString(strValue);
            writer.WriteEndElement();
        }
    }
}
