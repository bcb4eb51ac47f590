using System.Xml;
using Microsoft.Win32;

namespace Source.Collector
{
    /// <summary>
    /// Section system_summary: vendor, model, serial number and UUID as the firmware publishes
    /// them under HKEY_LOCAL_MACHINE\HARDWARE\DESCRIPTION\System\BIOS
    /// </summary>
    public class SystemSummary : Source.Provider.ICollector
    {
        public void Collect(XmlWriter writer)
        {
            RegistryKey key = Registry.LocalMachine.OpenSubKey(@"HARDWARE\DESCRIPTION\System\BIOS");
            writer.WriteStartElement("TABLE");
            writer.WriteAttributeString("ID", "system_summary");
            writer.WriteStartElement("ITEMS");
            WriteItem(writer, "system_vendor", ReadValue(key, "SystemManufacturer"));
            WriteItem(writer, "system_model", ReadValue(key, "SystemProductName"));
            WriteItem(writer, "system_serial_number", ReadValue(key, "SystemSerialNumber"));
            WriteItem(writer, "UUID", ReadValue(key, "SystemUUID"));
            writer.WriteEndElement();
            writer.WriteEndElement();
            if (key != null)
            {
                key.Close();
            }
        }

        /// <summary>
        /// Write one ITEM element
        /// </summary>
        internal static void WriteItem(XmlWriter writer, string strItem, string strValue)
        {
            writer.WriteStartElement("ITEM");
            writer.WriteAttributeString("ID", strItem);
            writer.WriteString(strValue);
            writer.WriteEndElement();
        }

        /// <summary>
        /// Return a value of the key as text, "" when the key or the value is missing
        /// </summary>
        internal static string ReadValue(RegistryKey key, string strValueName)
        {
            object objValue = key == null ? null : key.GetValue(strValueName);
            return objValue == null ? "" : objValue.ToString();
        }
    }
}
