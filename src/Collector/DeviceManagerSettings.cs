/*
 * Lists the services registered under the Services key as table drivers, with one ITEMS row per
 * subkey giving its name, Type, Start, ErrorControl and ImagePath. The value reads and the ITEM
 * writing reuse the SystemSummary helpers. When the Services key can't be opened, the TABLE is
 * written with no rows.
 */
using System.Xml;
using Microsoft.Win32;

namespace Source.Collector
{
    /// <summary>
    /// Section DEVICE_MANAGER_SETTINGS: one row of table drivers per subkey of
    /// HKEY_LOCAL_MACHINE\SYSTEM\CurrentControlSet\Services
    /// </summary>
    public class DeviceManagerSettings : Source.Provider.ICollector
    {
        public void Collect(XmlWriter writer)
        {
            writer.WriteStartElement("TABLE");
            writer.WriteAttributeString("ID", "drivers");
            RegistryKey services = Registry.LocalMachine.OpenSubKey(@"SYSTEM\CurrentControlSet\Services");
            if (services != null)
            {
                // Each subkey becomes its own ITEMS element, which Engine.Query reads as one row.
                // A missing value is written as "" because ReadValue returns "" for it.
                foreach (string strName in services.GetSubKeyNames())
                {
                    RegistryKey key = services.OpenSubKey(strName);
                    writer.WriteStartElement("ITEMS");
                    SystemSummary.WriteItem(writer, "name", strName);
                    SystemSummary.WriteItem(writer, "type", SystemSummary.ReadValue(key, "Type"));
                    SystemSummary.WriteItem(writer, "start", SystemSummary.ReadValue(key, "Start"));
                    SystemSummary.WriteItem(writer, "error_control", SystemSummary.ReadValue(key, "ErrorControl"));
                    SystemSummary.WriteItem(writer, "image_path", SystemSummary.ReadValue(key, "ImagePath"));
                    writer.WriteEndElement();
                    // The subkey is closed only after its ITEMS element is finished, and the
                    // Services key only after the loop.
                    key.Close();
                }
                services.Close();
            }
            writer.WriteEndElement();
        }
    }
}
