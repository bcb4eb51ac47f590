using System;
using System.Collections;
using System.Configuration;
using System.IO;
using System.Reflection;
using System.Xml;

namespace Source.Provider
{
    /// <summary>
    /// Runs the collectors of sections into snapshot files and keeps the store of numbered
    /// snapshots in the folder Snapshot beside IA.exe
    /// </summary>
    public class SnapshotManager
    {
        private static SnapshotManager instance = null;
        private const string strStoreFolder = "Snapshot";
        private ArrayList consumers = new ArrayList();

        private SnapshotManager()
        {
        }

        /// <summary>
        /// Return the single instance
        /// </summary>
        /// <returns></returns>
        public static SnapshotManager Instance()
        {
            if (instance == null)
            {
                instance = new SnapshotManager();
            }
            return instance;
        }

        public void RegisterConsumer(ISnapshotConsumer consumer)
        {
            if (!consumers.Contains(consumer))
            {
                consumers.Add(consumer);
            }
        }

        public void UnregisterConsumer(ISnapshotConsumer consumer)
        {
            consumers.Remove(consumer);
        }

        /// <summary>
        /// Collect the given sections into the file at strPath
        /// </summary>
        /// <param name="strNames"></param>
        /// <param name="strPath"></param>
        public void SnapSections(string[] strNames, string strPath)
        {
            WriteSnapshot(strNames, strPath);
        }

        /// <summary>
        /// Collect the sections of a level into the file at strPath. Returns -1, as a file outside
        /// the store has no index, or -2 when the run was stopped or the file could not be written.
        /// </summary>
        /// <param name="intLevel"></param>
        /// <param name="strPath"></param>
        /// <returns></returns>
        public int CreateSnapshot(int intLevel, string strPath)
        {
            try
            {
                XmlDocument doc = new XmlDocument();
                doc.Load(ConfigurationSettings.AppSettings["LevelFileName"]);
                XmlNodeList nodeList = doc.SelectNodes("DEFINE/LEVEL[@ID='" + intLevel + "']/SECTION");
                string[] strNames = new string[nodeList.Count];
                for (int i = 0; i < strNames.Length; i++)
                {
                    strNames[i] = ((XmlElement)nodeList[i]).GetAttribute("ID");
                }
                return WriteSnapshot(strNames, strPath) ? -1 : -2;
            }
            catch (Exception)
            {
                return -2;
            }
        }

        /// <summary>
        /// Collect the sections of a level into the store; returns the new snapshot's index
        /// </summary>
        /// <param name="intLevel"></param>
        /// <returns></returns>
        public int CreateSnapshot(int intLevel)
        {
            Directory.CreateDirectory(strStoreFolder);
            int[] intIndexes = GetSnapIndexs();
            int intIndex = intIndexes.Length == 0 ? 1 : intIndexes[intIndexes.Length - 1] + 1;
            int intResult = CreateSnapshot(intLevel, GetPath(intIndex));
            return intResult == -1 ? intIndex : intResult;
        }

        /// <summary>
        /// Return the indexes of the stored snapshots, ascending
        /// </summary>
        /// <returns></returns>
        public int[] GetSnapIndexs()
        {
            ArrayList list = new ArrayList();
            if (Directory.Exists(strStoreFolder))
            {
                foreach (string strFile in Directory.GetFiles(strStoreFolder, "*.xml"))
                {
                    int intIndex;
                    if (int.TryParse(Path.GetFileNameWithoutExtension(strFile), out intIndex))
                    {
                        list.Add(intIndex);
                    }
                }
            }
            list.Sort();
            return (int[])list.ToArray(typeof(int));
        }

        /// <summary>
        /// Return the lowest stored index, or -1 when the store is empty
        /// </summary>
        /// <returns></returns>
        public int GetBaseline()
        {
            int[] intIndexes = GetSnapIndexs();
            return intIndexes.Length == 0 ? -1 : intIndexes[0];
        }

        public string GetPath(int intIndex)
        {
            return Path.GetFullPath(Path.Combine(strStoreFolder, intIndex + ".xml"));
        }

        /// <summary>
        /// Write the sections into a GATHERED_DATA file. A section that fails is reported with -1
        /// and left out. Returns false when a consumer stopped the run.
        /// </summary>
        private bool WriteSnapshot(string[] strNames, string strPath)
        {
            XmlDocument meta = new XmlDocument();
            meta.Load(ConfigurationSettings.AppSettings["MetaDataFileName"]);

            XmlWriterSettings settings = new XmlWriterSettings();
            settings.Indent = true;
            XmlWriter writer = XmlWriter.Create(strPath, settings);
            try
            {
                writer.WriteStartDocument();
                writer.WriteStartElement("GATHERED_DATA");
                for (int i = 0; i < strNames.Length; i++)
                {
                    if (!Report(strNames[i], 1, i * 100 / strNames.Length))
                    {
                        return false;
                    }
                    int intStatus = 0;
                    try
                    {
                        writer.WriteNode(XmlReader.Create(new StringReader(CollectSection(meta, strNames[i]))), false);
                    }
                    catch (Exception)
                    {
                        intStatus = -1;
                    }
                    if (!Report(strNames[i], intStatus, (i + 1) * 100 / strNames.Length))
                    {
                        return false;
                    }
                }
                writer.WriteEndDocument();
                return true;
            }
            finally
            {
                writer.Close();
            }
        }

        /// <summary>
        /// Run the collector of a section and return its SECTION element as text
        /// </summary>
        private string CollectSection(XmlDocument meta, string strName)
        {
            XmlElement section = null;
            foreach (XmlElement node in meta.SelectNodes("META/SECTION"))
            {
                if (string.Equals(Evritra.TELREVEX.IA.Pub.Public.ReplaceName(node.GetAttribute("ID")), Evritra.TELREVEX.IA.Pub.Public.ReplaceName(strName), StringComparison.OrdinalIgnoreCase))
                {
                    section = node;
                    break;
                }
            }
            if (section == null)
            {
                throw new Exception("Unknown section: " + strName);
            }

            ICollector collector = CreateCollector(section.GetAttribute("CLTNAME"), section.GetAttribute("CLTTYPE"));

            StringWriter buffer = new StringWriter();
            XmlWriterSettings settings = new XmlWriterSettings();
            settings.ConformanceLevel = ConformanceLevel.Fragment;
            using (XmlWriter sectionWriter = XmlWriter.Create(buffer, settings))
            {
                sectionWriter.WriteStartElement("SECTION");
                sectionWriter.WriteAttributeString("ID", section.GetAttribute("ID"));
                collector.Collect(sectionWriter);
                sectionWriter.WriteEndElement();
            }
            return buffer.ToString();
        }

        /// <summary>
        /// CLTTYPE 2 is a registered collector: the public ICollector class of
        /// DirectoryCustom\name\name.dll. Any other type is the built-in class Source.Collector.name.
        /// </summary>
        private ICollector CreateCollector(string strCollectorName, string strCollectorType)
        {
            if (strCollectorType != "2")
            {
                return (ICollector)Activator.CreateInstance(Assembly.GetExecutingAssembly().GetType("Source.Collector." + strCollectorName, true));
            }
            Assembly asm = Assembly.LoadFrom(Path.Combine(ConfigurationSettings.AppSettings["DirectoryCustom"], strCollectorName, strCollectorName + ".dll"));
            foreach (Type type in asm.GetExportedTypes())
            {
                if (typeof(ICollector).IsAssignableFrom(type) && !type.IsAbstract)
                {
                    return (ICollector)Activator.CreateInstance(type);
                }
            }
            throw new Exception("No collector in " + strCollectorName + ".dll");
        }

        /// <summary>
        /// Report to every consumer; false when any of them asks to stop
        /// </summary>
        private bool Report(string strSection, int intStatus, int intPercentage)
        {
            bool bGoOn = true;
            foreach (ISnapshotConsumer consumer in consumers.ToArray())
            {
                bGoOn = consumer.Report(strSection, intStatus, intPercentage) && bGoOn;
            }
            return bGoOn;
        }
    }
}
