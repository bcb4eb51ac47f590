using System;
using System.Configuration;
using Microsoft.Win32;

namespace Source.Util
{
    /// <summary>
    /// Settings of one run: the command line, the VPD values that -vpd wrote and the start time
    /// </summary>
    public class GlobalSetting
    {
        private static GlobalSetting instance = null;
        private string[] strParameters = new string[0];
        private string strTimestamp;

        /// <summary>
        /// The timestamp is taken when the instance is made
        /// </summary>
        private GlobalSetting()
        {
            strTimestamp = DateTime.Now.ToString("yyyyMMddHHmmss");
        }

        /// <summary>
        /// Return the single instance
        /// </summary>
        /// <returns></returns>
        public static GlobalSetting Instance()
        {
            if (instance == null)
            {
                instance = new GlobalSetting();
            }
            return instance;
        }

        /// <summary>
        /// Keep the command line
        /// </summary>
        /// <param name="strArgs"></param>
        public void SetParameter(string[] strArgs)
        {
            strParameters = strArgs;
        }

        public string GetVendor()
        {
            return ReadVPD("Vendor");
        }

        public string GetModel()
        {
            return ReadVPD("Model");
        }

        public string GetSerial()
        {
            return ReadVPD("Serial");
        }

        /// <summary>
        /// Return the time the instance was made, as yyyyMMddHHmmss
        /// </summary>
        /// <returns></returns>
        public string GetTimestamp()
        {
            return strTimestamp;
        }

        /// <summary>
        /// Read a value that -vpd wrote under HKEY_LOCAL_MACHINE\RegistryPathVPD, "" when absent
        /// </summary>
        /// <param name="strName"></param>
        /// <returns></returns>
        private string ReadVPD(string strName)
        {
            RegistryKey key = Registry.LocalMachine.OpenSubKey(ConfigurationSettings.AppSettings["RegistryPathVPD"]);
            if (key == null)
            {
                return "";
            }
            using (key)
            {
                object objValue = key.GetValue(strName);
                return objValue == null ? "" : objValue.ToString();
            }
        }
    }
}
