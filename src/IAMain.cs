/*
 * Parses a command line into a single command and runs it. The commands are snapshot scans by
 * level or by section, listing of sections and tables, queries, registering, unregistering and
 * deleting custom collectors, installing and uninstalling a driver, and writing system identity
 * values to the registry. Main saves the invocation directory and moves the working directory to
 * the assembly's folder. It then regroups the arguments into dash options, blanks the silent,
 * filename and ignored options, and dispatches on the first remaining entry; with no command left
 * it falls back to a level 5 scan or prints help. Relative user paths are joined to the saved
 * invocation directory, while the XML definition files, Resource.dll and config-named files
 * resolve against the assembly folder. Scans register the instance with the snapshot manager as a
 * consumer, whose Report member prints per-section progress and can set an abort flag that stays
 * set.
 */
using System;
using System.Text;
using System.Threading;
using System.Collections;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Xml;
using System.Resources;
using System.Reflection;
using System.Globalization;
using System.Configuration;
using System.IO;
using Microsoft.Win32;

namespace Evritra.TELREVEX.IA.IA
{
    /// <summary>
    /// Holds both the static command-line parsing and the instance members seen by the snapshot
    /// manager as a consumer; Main creates one instance and passes it to every scan and command it
    /// runs.
    /// </summary>
    public class IAMain : Source.Provider.ISnapshotConsumer
    {
        /// <summary>
        /// Directory the program was started from, read before SetCurrentDir changes the working
        /// directory; every relative path given by the user is joined to it with a backslash.
        /// </summary>
        private static string start_dir;
        /// <summary>
        /// Cleared by Main when -silent is given; the one-argument PrintConsole and the banners
        /// printed by instance commands are suppressed while it is false.
        /// </summary>
        private bool verbose = true;
        /// <summary>
        /// Set by Report when a section reports status -2 and never cleared afterwards, so every
        /// later Report call returns false.
        /// </summary>
        private bool bAbort = false;
        /// <summary>
        /// Created by GetResource on its first call and reused for the rest of the process.
        /// </summary>
        private static ResourceManager resManager = null;
        /// <summary>
        /// Rooted output stem taken from -filename on the command path; the section, probes and
        /// query commands append ".xml" to it. It stays null when no -filename was given.
        /// </summary>
        private static string base_path;

        /// <summary>
        /// Native entry point with no arguments, resolved from inshper.dll on first call; Install
        /// runs it after writing the service registry key.
        /// </summary>
        [DllImport("inshper.dll", EntryPoint = "InstallSysDriver")]
        public static extern void InstallSysDriver();

        /// <summary>
        /// Native counterpart run by Uninstall, only after the service registry key was deleted
        /// without an exception.
        /// </summary>
        [DllImport("inshper.dll", EntryPoint = "RemoveSysDriver")]
        public static extern void RemoveSysDriver();

        /// <summary>
        /// Default construct of IAMain class
        /// </summary>
        public IAMain()
        {

        }

        /// <summary>
        /// Set the start path of dll, and set it to current directory
        /// </summary>
        static private void SetCurrentDir()
        {
            // Makes the folder of the running assembly the working directory, so level.xml,
            // metadata.xml, Resource.dll and the files named in the config are found beside the
            // program, wherever it was started from.
            string path = System.IO.Path.GetDirectoryName(System.Reflection.Assembly.GetExecutingAssembly().Location);
            System.IO.Directory.SetCurrentDirectory(path);
        }

        /// <summary>
        /// Convert string[] param to parameter
        /// </summary>
        /// <param name="args"></param>
        /// <returns></returns>
        static private string[] GetParameters(string[] args)
        {
            // Regroups raw arguments into one entry per option. A token starting with '-' opens a
            // new entry without its dash, and each following token is appended after one space.
            // Example: "-level", "3", "-listTables" becomes "level 3" and "listTables". Tokens
            // before the first dash form an entry that begins with a space. An empty array gives
            // an empty result.
            string strTemp = "";
            ArrayList alist = new ArrayList();
            int i;
            for (i = 0; i < args.Length; i++)
            {
                if (args[i].Trim().StartsWith("-"))
                {
                    // The entry being built is flushed only when it is non-empty, so the first
                    // dash adds nothing for the text before it.
                    if (strTemp.Length > 0)
                    {
                        alist.Add(strTemp);
                    }
                    strTemp = args[i].Substring(1);
                }
                else
                {
                    // The value is trimmed but joined with one space; later parsers skip the
                    // option name with Substring and then Trim away that space.
                    strTemp = strTemp + " " + args[i].Trim();
                }
            }

            if (strTemp.Length > 0)
            {
                alist.Add(strTemp);
            }

            string[] args1 = new string[alist.Count];
            for (int ii = 0; ii < args1.Length; ii++)
            {
                args1[ii] = alist[ii].ToString();
            }
            return args1;
        }

        static private int VerifyParam(string[] args)
        {
            // Returns the index of the single entry that is the command, or -1 when there is none
            // or two commands conflict. vpd, install and uninstall must match exactly. level,
            // query, section, probes and register match as prefixes, and any second command of
            // these kinds fails.
            int paramIndex = -1;
            for (int i = 0; i < args.Length; i++)
            {
                if (args[i].ToLower() == "vpd" || args[i].ToLower() == "install" || args[i].ToLower().StartsWith("level")
                    || args[i].ToLower().StartsWith("query") || args[i].ToLower().StartsWith("section")
                    || args[i].ToLower().StartsWith("probes") || args[i].ToLower().StartsWith("register")
                    || args[i].ToLower() == "uninstall")
                {
                    if (paramIndex == -1) paramIndex = i;
                    else return -1;
                }
                // A list command may follow a level entry, which lets "-level 3 -listSections"
                // through. If a list entry comes first, any later command fails, because the entry
                // at paramIndex then does not start with level.
                if (args[i].ToLower().StartsWith("listsections"))
                {
                    if (paramIndex == -1) paramIndex = i;
                    else if (!args[paramIndex].ToLower().StartsWith("level")) return -1;
                }

                if (args[i].ToLower().StartsWith("listtables"))
                {
                    if (paramIndex == -1) paramIndex = i;
                    else if (!args[paramIndex].ToLower().StartsWith("level")) return -1;
                }

                // unregister and delete may be combined. If delete came first, the two entries are
                // swapped so the unregister entry sits at the returned index and Main runs it
                // before the delete.
                if (args[i].ToLower().StartsWith("unregister"))
                {
                    if (paramIndex == -1) paramIndex = i;
                    else
                    {
                        if (!args[paramIndex].ToLower().StartsWith("delete") && !args[paramIndex].ToLower().StartsWith("unregister")) return -1;
                        else
                        {
                            string t = args[paramIndex];
                            args[paramIndex] = args[i];
                            args[i] = t;
                        }
                    }
                }

                // After the swap above, the entry at i now begins with delete and passes this
                // check against the unregister entry at paramIndex. Several delete entries are
                // also allowed together.
                if (args[i].ToLower().StartsWith("delete"))
                {
                    if (paramIndex == -1) paramIndex = i;
                    else if (!args[paramIndex].ToLower().StartsWith("unregister") && !args[paramIndex].ToLower().StartsWith("delete")) return -1;
                }
            }

            return paramIndex;
        }

        static private bool TrimInvalidParam(string[] args)
        {
            // Blanks entries that are a -p option with a value (the "p " prefix) or exactly
            // "local", and reports whether any were found. Main treats a true result as a reason
            // to run the default scan when no command is left. A bare "-p" has no trailing space
            // and is kept.
            bool containsInvalid = false;
            for (int i = 0; i < args.Length; i++)
            {
                if (args[i].ToLower().StartsWith("p ") || args[i].ToLower() == "local")
                {
                    containsInvalid = true;
                    args[i] = "";
                }
            }
            return containsInvalid;
        }

        static private string ParseFileName(string[] param)
        {
            // Takes the value of every "filename" entry and blanks it, so the last one wins.
            // Returns null when there is none, and an empty string when the option has no value.
            string rst = null;
            for (int i = 0; i < param.Length; i++)
            {
                if (param[i].ToLower().StartsWith("filename"))
                {
                    // 8 is the length of "filename". The joining space is trimmed, so that
                    // IsPathRooted and later path concatenation see the name as given.
                    rst = param[i].Substring(8).Trim();

                    // Blanked so that PackParameters does not copy it into the command's entries.
                    param[i] = "";
                }
            }
            return rst;
        }

        static private bool ParseSilent(string[] param)
        {
            // Matches only the exact entry "silent" and blanks just the first one found.
            for (int i = 0; i < param.Length; i++)
            {
                if (param[i].ToLower() == "silent")
                {
                    param[i] = "";
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// If param valid, return valid[] which is used for opearition, else return null
        /// if valid[]'s length is zero, every elements will be trimmed
        /// </summary>
        /// <param name="param"></param>
        /// <returns></returns>
        static private string[] PackParameters(string[] param)
        {
            // Relies on the earlier parsers having blanked the silent, filename and ignored
            // entries; VerifyParam skips the empty strings and the copy below drops them. Entries
            // before the command are dropped too. Example: [" x", "level 3", ""] gives index 1 and
            // returns ["level 3"].
            int index = VerifyParam(param);
            if (index == -1) return null;
            int len = 0;
            int i;
            // Only the entries from the command on are packed, so only those are counted.
            for (i = index; i < param.Length; i++)
            {
                if (param[i] != null && param[i].Length > 0) len++;
            }

            string[] valid = new string[len];

            int ii = 0;
            for (int j = index; j < param.Length; j++)
            {
                if (param[j] != null && param[j].Length > 0) valid[ii++] = param[j];
            }

            return valid;
        }


        #region command line

        static private string GetResultXmlPath()
        {
            // Builds the default result name vendor_model_serial_timestamp from the global
            // settings, with no directory and no extension; Scan adds ".xml".
            Source.Util.GlobalSetting gs = Source.Util.GlobalSetting.Instance();

            StringBuilder sb = new StringBuilder();
            sb.Append(gs.GetVendor()).Append("_").Append(gs.GetModel()).Append("_").Append(gs.GetSerial()).Append("_").Append(gs.GetTimestamp());

            return sb.ToString();
        }

        /// <summary>
        /// Get all sections in given level
        /// </summary>
        /// <param name="level"></param>
        /// <returns></returns>
        static private string[] GetSections(int level)
        {
            // Reads level.xml from the working directory and collects the ID of every SECTION
            // below the first LEVEL whose numeric ID equals level. Returns an empty array when no
            // LEVEL matches or the file cannot be read.
            ArrayList list = new ArrayList();
            System.Xml.XmlReader reader = new XmlTextReader("level.xml");
            try
            {
                while (reader.Read())
                {
                    // int.Parse throws on a LEVEL whose ID is not a number; the empty catch below
                    // then ends the scan, and whatever was collected so far is returned.
                    if (reader.IsStartElement() && reader.Name.ToUpper().Equals("LEVEL") && int.Parse(reader.GetAttribute("ID")) == level)
                    {
                        int currentDepth = reader.Depth;
                        // The inner loop stops at the first node that is not deeper than the LEVEL
                        // element, which is its end tag, so only that element's descendants are
                        // read.
                        while (reader.Read() && reader.Depth > currentDepth)
                        {
                            if (reader.Name.ToUpper().Equals("SECTION"))
                                list.Add(reader.GetAttribute("ID"));
                        }
                        // Only the first matching LEVEL is read, even if later ones carry the same
                        // ID.
                        break;
                    }
                }
            }
            catch (System.Exception)
            {
            }
            finally
            {
                // Close runs both on success and after a swallowed exception.
                reader.Close();
            }

            string[] rs = new string[list.Count];

            for (int i = 0; i < rs.Length; i++)
            {
                rs[i] = list[i].ToString();
            }

            return rs;
        }

        /// <summary>
        /// Expects the reader on a SECTION start tag and collects the ID of every TABLE start
        /// element among its descendants. For an empty element such as &lt;SECTION/&gt;, the first
        /// Read already reaches a node at the same depth, so the list stays empty.
        /// </summary>
        private static ArrayList LoadTables(XmlReader reader)
        {
            ArrayList list = new ArrayList();

            int startDepth = reader.Depth;
            while (reader.Read() && reader.Depth > startDepth)
            {
                if (reader.IsStartElement() && reader.Name.ToUpper().Equals("TABLE"))
                {
                    list.Add(reader.GetAttribute("ID"));
                }
            }

            return list;
        }

        /// <summary>
        /// Get tables name of the given section
        /// </summary>
        /// <param name="section"></param>
        /// <returns></returns>
        static private string[] GetTables(string section)
        {
            // Looks in metadata.xml for the first SECTION whose ID matches case-insensitively and
            // returns its table IDs. Unlike GetSections it has no catch, so a missing or malformed
            // file throws to the caller.
            ArrayList list = new ArrayList();

            System.Xml.XmlReader reader = new XmlTextReader("metadata.xml");
            try
            {
                while (reader.Read())
                {
                    if ((reader.IsStartElement() == true) && (reader.Name.ToUpper().Equals("SECTION")) && (reader.GetAttribute("ID").ToUpper().Equals(section.ToUpper())))
                    {
                        list = LoadTables(reader);
                        break;
                    }
                }
            }
            finally
            {
                reader.Close();
            }

            string[] rs = new string[list.Count];
            for (int i = 0; i < rs.Length; i++)
            {
                rs[i] = list[i].ToString();
            }
            return rs;
        }

        /// <summary>
        /// print sections in given level
        /// </summary>
        /// <param name="level"></param>
        static private void PrintSections(int level)
        {
            // The banner is printed regardless of -silent, because the parameterless overload
            // passes false.
            PrintCopyrightInfo();

            foreach (string s in GetSections(level))
            {
                // Spaces in IDs are shown as underscores in the listing.
                System.Console.WriteLine(s.Replace(' ', '_'));
            }
        }

        /// <summary>
        /// print all tables in given level
        /// </summary>
        /// <param name="level"></param>
        static private void PrintTables(int level)
        {
            // Prints each section of the level followed by its tables indented four spaces.
            // metadata.xml is opened and read again for every section.
            PrintCopyrightInfo();
            string[] sections = GetSections(level);
            for (int i = 0; i < sections.Length; i++)
            {
                System.Console.WriteLine(sections[i].Replace(' ', '_'));
                string[] tbs = GetTables(sections[i]);
                for (int j = 0; j < tbs.Length; j++)
                {
                    System.Console.WriteLine("    " + tbs[j].Replace(' ', '_'));
                }
            }
        }

        /// <summary>
        /// Excute default operation: a level 5 scan
        /// </summary>
        /// <param name="ia"></param>
        /// <param name="start_dir"></param>
        /// <param name="silent"></param>
        static private void DefaultOperation(IAMain ia, string start_dir, bool silent)
        {
            // Runs a level 5 scan into the invocation directory unless the name is already rooted.
            // With vendor V, model M, serial S and timestamp T, the file becomes
            // start_dir\V_M_S_T.xml once Scan appends the extension.
            string xmlpath = GetResultXmlPath();
            if (!System.IO.Path.IsPathRooted(xmlpath)) xmlpath = start_dir + "\\" + xmlpath;

            ia.Scan(5, ia, xmlpath, silent);
        }

        static private void QueryXml(string xpath, string output)
        {
        }

        /// <summary>
        /// Parses in a fixed order (regroup, blank ignored options, silent, filename, pack) and
        /// then dispatches on the first packed entry. Every branch returns after its one command.
        /// </summary>
        [STAThread]
        static public void Main(string[] argsin)
        {
            // Must be read before SetCurrentDir; after that call CurrentDirectory is the assembly
            // folder.
            start_dir = Environment.CurrentDirectory;
            SetCurrentDir();

            IAMain ia = new IAMain();

            Source.Util.GlobalSetting gs = Source.Util.GlobalSetting.Instance();

            // Checked on the raw array. An empty command line runs the default scan, while
            // arguments that yield no command go through the fallbacks below.
            bool noArguments = false;
            if (argsin.Length == 0)
                noArguments = true;
            //set parameter list
            gs.SetParameter(argsin);

            //trim null parameter into string[]
            string[] param = GetParameters(argsin);

            //remove p and local if any
            bool taken = TrimInvalidParam(param);
            // Order matters. These parsers blank their entries before PackParameters, which would
            // otherwise pack them as trailing values of the command: "-level 3 -silent" would give
            // ["level 3", "silent"] and print help instead of scanning.
            bool silent = ParseSilent(param);

            //get filename
            string fileName = ParseFileName(param);

            string[] valid = PackParameters(param);

            // Set before any instance method prints, because PrintConsole and the instance banners
            // read this flag.
            ia.verbose = !silent;


            // Besides returning the messages, GetResource sets the thread cultures used by the
            // later parsing and formatting.
            ResourceManager rm = GetResource();

            //if command unrecognized, print help
            if (valid == null)
            {
                // Fallback order when no command was found: an empty command line, then -filename,
                // then -silent, then an ignored -p or -local option. Each of these runs a level 5
                // scan, and anything else prints the full help.
                if (noArguments)
                {
                    DefaultOperation(ia, start_dir, silent);
                    return;
                }
                else if (fileName != null)
                {

                    // Scan appends ".xml", so "-filename out" started in C:\work writes
                    // C:\work\out.xml.
                    if (!System.IO.Path.IsPathRooted(fileName)) fileName = start_dir + "\\" + fileName;
                    ia.Scan(5, ia, fileName, silent);
                    return;
                }
                else if (silent)
                {
                    DefaultOperation(ia, start_dir, silent);
                    return;
                }
                else if (taken)
                {
                    DefaultOperation(ia, start_dir, silent);
                    return;
                }
                else
                {
                    ia.PrintHelp();
                    return;
                }
            }

            // On the command path the rooted name is kept in base_path, where the section, probes
            // and query commands read it; scans receive fileName directly.
            if (fileName != null && !System.IO.Path.IsPathRooted(fileName)) fileName = start_dir + "\\" + fileName;
            base_path = fileName;

            /*
             * IA does:
             * 1. scan: 
             *   1.1 specified sections: -section
             *   1.2 by level: -level [1~5]
             * 2. list:
             *   2.1 list sections: -listSectins
             *   2.2 list tables: -listTables
             * 3. query:
             *   3.1 query xml: -query
             * */
            if (valid[0].ToLower() == "listsections")
            {
                // A bare list command covers level 5. These comparisons are exact, so an entry
                // such as "listSectionsX", which passed VerifyParam's prefix test, ends in the
                // final else branch.
                PrintSections(5);
                return;
            }
            else if (valid[0].ToLower() == "listtables")
            {
                PrintTables(5);
                return;
            }
            else if (valid[0].ToLower().StartsWith("section"))
            {
                // 7 is the length of "section". The rest, with its leading space, is a comma or
                // space separated list that GetSectionsAndWriteOutputFile splits and cleans.
                string param1 = valid[0].Substring(7);
                if (param1.Length > 0)
                    ia.GetSectionsAndWriteOutputFile(param1);
                else
                    ia.PrintHelp("-section");
                return;
            }
            else if (valid[0].ToLower().StartsWith("probes"))
            {
                // probes takes the same path as section; 6 is the length of "probes".
                string param1 = valid[0].Substring(6);
                if (param1.Length > 0)
                    ia.GetSectionsAndWriteOutputFile(param1);
                else
                    ia.PrintHelp("-probes");
                return;
            }
            else if (valid[0].ToLower() == "vpd")
            {
                ia.GetVPD();
                return;
            }
            else if (valid[0].ToLower().StartsWith("level"))
            {
                int level = -1;
                try
                {
                    // 5 is the length of "level", so "level 3" parses to 3. A missing or
                    // non-numeric value lands in the catch.
                    level = int.Parse(valid[0].Substring(5).Trim());
                }
                catch
                {
                    if (!silent)
                    {
                        System.Console.WriteLine(rm.GetString("MSG_005"));
                        ia.PrintHelp("-level");
                    }
                    return;
                }

                // Only levels 1 to 5 are accepted. Other values print help and return, or just
                // return in silent mode.
                if (level < 1 || level > 5)
                {
                    if (!silent)
                        ia.PrintHelp("-level");
                    return;
                }

                // A second packed entry is either a list command or a leftover token. "-level 2
                // -listTables" prints the tables of level 2 instead of scanning. In silent mode an
                // unknown second entry makes the branch return without doing anything.
                if (valid.Length > 1)
                {
                    if (valid[1].ToLower() == "listsections")
                    {
                        PrintSections(level);
                        return;
                    }
                    else if (valid[1].ToLower() == "listtables")
                    {
                        PrintTables(level);
                        return;
                    }
                    else if (!silent)
                    {
                        ia.PrintHelp("-level");
                        return;
                    }
                }
                else
                {
                    // Without -filename the default name goes in the invocation directory. Unlike
                    // DefaultOperation, this join has no rooted check.
                    if (fileName == null)
                        ia.Scan(level, ia, start_dir + "\\" + GetResultXmlPath(), silent);
                    else
                        ia.Scan(level, ia, fileName, silent);
                }
                return;
            }
            else if (valid[0].ToLower().StartsWith("query"))
            {
                // 5 is the length of "query". The rest is passed either as a select statement or
                // as a dotted name that Query turns into one.
                string param1 = valid[0].Substring(5);
                param1 = param1.Trim();
                if (param1.Length > 0)
                    ia.Query(param1);
                else
                {
                    if (!silent)
                    {
                        System.Console.WriteLine(rm.GetString("MSG_017"));
                        ia.PrintHelp("-query");
                    }
                }
                return;
            }
            /*
             * IA add and remove custom collectors:
             * 4. custom collector:
             *   -register -CCDFileName
             * 5. uninstall collector
             *  -unregister -CCDFileName
             * 6. unregister and delete collector
             *  -delete -CCDFileName
             * */

            else if (valid[0].ToLower().StartsWith("register"))
            {
                // 8 is the length of "register". The rest names the collector manifest and is
                // resolved against the invocation directory when relative.
                string param1 = valid[0].Substring(8).Trim();
                if (param1.Length > 0)
                {
                    if (!System.IO.Path.IsPathRooted(param1)) param1 = start_dir + "\\" + param1;
                    ia.Register(param1);
                }
                else
                {
                    if (!silent)
                    {
                        System.Console.WriteLine(rm.GetString("MSG_006"));
                        ia.PrintHelp("-register");
                    }
                }
                return;
            }
            else if (valid[0].ToLower().StartsWith("unregister") || valid[0].ToLower().StartsWith("delete"))
            {
                // Every packed entry is examined, so one command line can both unregister and
                // delete. VerifyParam has put the unregister entry first, so it runs before the
                // delete. 10 and 6 below are the lengths of "unregister" and "delete".
                for (int i = 0; i < valid.Length; i++)
                {
                    if (valid[i].ToLower().StartsWith("unregister"))
                    {
                        string param1 = valid[i].Substring(10).Trim();
                        if (param1.Length > 0)
                        {
                            if (!System.IO.Path.IsPathRooted(param1)) param1 = start_dir + "\\" + param1;
                            ia.Unregister(param1);
                        }
                        else if (!silent)
                        {
                            System.Console.WriteLine(rm.GetString("MSG_006"));
                            ia.PrintHelp("-unregister");
                        }
                    }

                    if (valid[i].ToLower().StartsWith("delete"))
                    {
                        string param1 = valid[i].Substring(6).Trim();

                        if (param1.Length > 0)
                        {
                            if (!System.IO.Path.IsPathRooted(param1)) param1 = start_dir + "\\" + param1;
                            ia.Delete(param1);
                        }
                        else if (!silent)
                        {
                            System.Console.WriteLine(rm.GetString("MSG_006"));
                            ia.PrintHelp("-delete");
                        }
                    }
                }
                return;
            }

            else if (valid[0].ToLower() == "install")
            {
                ia.Install();
                return;
            }

            else if (valid[0].ToLower() == "uninstall")
            {
                ia.Uninstall();
                return;
            }
            else
            {
                // Reached when the first entry passed VerifyParam's prefix test but none of the
                // tests here, as with "listTablesX".
                if (!silent)
                {
                    System.Console.WriteLine(rm.GetString("MSG_007"));
                    ia.PrintHelp();
                }
            }
            return;
        }

        #endregion

        #region ISnapshotConsumer Members

        public string GetFilePath()
        {
            // Returns the path of the manager's baseline snapshot, or an empty string when no
            // snapshots exist. Any exception from the manager is replaced by a new one carrying
            // only the MSG_003 text, without the original attached.
            ResourceManager rm = GetResource();

            try
            {
                Source.Provider.SnapshotManager manager = Source.Provider.SnapshotManager.Instance();

                string retPath = "";

                if (manager.GetSnapIndexs().Length > 0)
                {
                    retPath = manager.GetPath(manager.GetBaseline());
                }

                return retPath;
            }
            catch (Exception)
            {
                throw new Exception(rm.GetString("MSG_003"));
            }
        }

        public void RunSilent()
        {
        }

        /// <summary>
        /// Install IA module to registry and driver database
        /// </summary>
        public void Install()
        {
            // Creates or opens the service key under HKEY_LOCAL_MACHINE, writes its Type, Start,
            // ErrorControl and ImagePath values, then calls the native installer. If writing to
            // that hive throws, the exception message is printed and the native call is skipped.
            ResourceManager rm = GetResource();

            try
            {
                PrintCopyrightInfo(!verbose);

                Microsoft.Win32.RegistryKey registry = Registry.LocalMachine.CreateSubKey(@"SYSTEM\CurrentControlSet\Services\tvthper");

                if (registry != null)
                {
                    registry.SetValue("Type", 1);
                    registry.SetValue("Start", 1);
                    registry.SetValue("ErrorControl", 1);

                    registry.SetValue("ImagePath", "System32\\drivers\\tvtdrv.sys");

                    registry.Close();
                }

                InstallSysDriver();

                PrintConsole(rm.GetString("MSG_050"));
                PrintConsole(rm.GetString("MSG_055"));
            }
            catch (System.Exception e)
            {
                PrintConsole(e.Message);
            }
        }

        /// <summary>
        /// Remove IA module information from registry and driver database
        /// </summary>
        public void Uninstall()
        {
            ResourceManager rm = GetResource();

            try
            {
                PrintCopyrightInfo(!verbose);

                // The key is deleted first. If it is missing or cannot be deleted,
                // DeleteSubKeyTree throws, RemoveSysDriver is not called and only the error
                // message is printed.
                Registry.LocalMachine.DeleteSubKeyTree(@"SYSTEM\CurrentControlSet\Services\tvthper");

                RemoveSysDriver();


                PrintConsole(rm.GetString("MSG_055"));
            }
            catch (System.Exception e)
            {
                PrintConsole(e.Message);
            }
        }

        /// <summary>
        /// Run IA and output collected data to given file
        /// </summary>
        /// <param name="strSectionNames"></param>
        private void GetSectionsAndWriteOutputFile(string strSectionNames)
        {
            // Picks the output file in this order: the -filename stem plus ".xml", then
            // section_result.xml in the invocation directory, then the same name in the working
            // directory.
            ResourceManager rm = GetResource();

            string strOutputFileName;
            if (base_path != null)
            {
                strOutputFileName = base_path + ".xml";
            }
            else if (start_dir != null)
            {
                strOutputFileName = start_dir + "\\section_result.xml";
            }
            else
            {
                strOutputFileName = System.Environment.CurrentDirectory + "\\section_result.xml";
            }

            try
            {
                PrintCopyrightInfo(!verbose);

                Source.Provider.SnapshotManager manager = Source.Provider.SnapshotManager.Instance();

                // Registered before the snapshot so Report receives per-section progress, and
                // unregistered once SnapSections returns.
                manager.RegisterConsumer(this);

                // Example of the cleanup: " a.t1,b a" splits into "", "a.t1", "b", "a". Empties
                // are dropped, "a.t1" loses everything from its first dot, and the second "a" is a
                // duplicate, which leaves a and b. DEVICE_MANAGER in any case becomes
                // DEVICE_MANAGER_SETTINGS. The duplicate test is case-sensitive.
                string[] names = strSectionNames.Split(new Char[] { ',', ' ' });
                ArrayList namelist = new ArrayList(names.Length);
                for (int i = 0; i < names.Length; i++)
                {
                    if (names[i].Length > 0)
                    {
                        if (names[i].IndexOf('.') >= 0)
                        {
                            names[i] = names[i].Substring(0, names[i].IndexOf('.'));
                        }
                        if (names[i].ToUpper() == "DEVICE_MANAGER")
                        {
                            names[i] = "DEVICE_MANAGER_SETTINGS";
                        }
                        if (!namelist.Contains(names[i]))
                        {
                            namelist.Add(names[i]);
                        }
                    }

                }
                string[] names1 = new string[namelist.Count];
                for (int i = 0; i < names1.Length; i++)
                {
                    names1[i] = namelist[i].ToString();
                }

                manager.SnapSections(names1, strOutputFileName);

                manager.UnregisterConsumer(this);
                PrintConsole("Close output file: " + strOutputFileName);
                PrintConsole(rm.GetString("MSG_055"));
            }
            catch (System.Exception e)
            {
                PrintConsole(rm.GetString("MSG_027") + e.Message);
            }
        }

        /// <summary>
        /// Query information from database
        /// </summary>
        /// <param name="strSQL"></param>
        private void Query(string strSQL)
        {
            // Input that does not start with "select" is treated as a name. Three dot-separated
            // parts x.y.z become Select ReplaceName("x.y.z") From
            // ReplaceName("x").ReplaceName("y"); any other name becomes Select * From
            // ReplaceName(name).
            ResourceManager rm = GetResource();
            XmlTextWriter writer = null;
            string strOutputFileName = null;
            try
            {
                PrintCopyrightInfo(!verbose);

                if (!strSQL.ToLower().StartsWith("select"))
                {
                    string[] tnames = strSQL.Split(new Char[] { '.' });
                    if (tnames.Length == 3)
                    {
                        strSQL = "Select " + Evritra.TELREVEX.IA.Pub.Public.ReplaceName(strSQL) + " From " + Evritra.TELREVEX.IA.Pub.Public.ReplaceName(tnames[0]) + "." + Evritra.TELREVEX.IA.Pub.Public.ReplaceName(tnames[1]);
                    }
                    else
                    {
                        strSQL = "Select * From " + Evritra.TELREVEX.IA.Pub.Public.ReplaceName(strSQL);
                    }
                }

                // XML output is written only when -filename was given; otherwise the rows go to
                // the console alone.
                if (base_path != null)
                {
                    strOutputFileName = base_path + ".xml";
                }

                if (strOutputFileName != null)
                {
                    writer = new XmlTextWriter(strOutputFileName, Encoding.UTF8);
                    writer.WriteStartDocument();
                    writer.WriteStartElement("GATHERED_DATA");
                }

                Parser.Engine pengine = new Parser.Engine(-1);
                Parser.Relative.IResultSet rset = pengine.Query(strSQL);
                Parser.Relative.IResultSetMetaData metadata = rset.GetMetaData();


                // Each row becomes an ITEMS element with one ITEM per column, holding the column
                // name in ID and the value as text. Every value is also printed unless -silent was
                // given.
                while (rset.Next())
                {
                    if (writer != null)
                    {
                        writer.WriteStartElement("ITEMS");
                    }
                    for (int i = 0; i < metadata.GetColumnCount(); i++)
                    {
                        PrintConsole(rset.GetString(i));
                        if (writer != null)
                        {
                            writer.WriteStartElement("ITEM");
                            writer.WriteAttributeString("ID", metadata.GetColumnName(i));
                            writer.WriteString(rset.GetString(i));
                            writer.WriteEndElement();
                        }
                    }
                    if (writer != null)
                    {
                        writer.WriteEndElement();
                    }
                }
                if (writer != null)
                {
                    writer.WriteEndElement();
                    writer.WriteEndDocument();
                }
            }
            catch (System.Exception e)
            {
                PrintConsole(rm.GetString("MSG_027") + e.Message);
            }
            // Close runs after the catch, so the file is closed even when the query fails midway,
            // possibly without its end elements.
            if (writer != null)
            {
                writer.Close();
            }
        }

        /// <summary>
        /// Create the directory for a file and return the file's full path
        /// </summary>
        /// <param name="strDirectoryName"></param>
        /// <param name="strFileName"></param>
        /// <returns></returns>
        private string CreateFile(string strDirectoryName, string strFileName)
        {
            // Builds working directory\DirectoryCustom\strDirectoryName\ from the config. It
            // requires that folder to lie inside the custom folder and the file to lie inside that
            // folder, then creates the folder and returns the file's path; the steps match
            // GetFullDestinationFileName.
            string strDestinationFile;
            strDestinationFile = System.Environment.CurrentDirectory;
            string strCustomFolder = strDestinationFile + "\\" + System.Configuration.ConfigurationSettings.AppSettings["DirectoryCustom"];
            strDestinationFile = strDestinationFile + "\\" + System.Configuration.ConfigurationSettings.AppSettings["DirectoryCustom"] + "\\" + strDirectoryName + "\\";
            if (!IsInsideFolder(strCustomFolder, strDestinationFile) || !IsInsideFolder(strDestinationFile, strDestinationFile + strFileName))
            {
                throw new ArgumentException("Invalid file name: " + strDirectoryName + "\\" + strFileName);
            }
            System.IO.Directory.CreateDirectory(strDestinationFile);
            strDestinationFile = strDestinationFile + strFileName;
            return strDestinationFile;
        }

        /// <summary>
        /// Register a custom collector
        /// </summary>
        /// <param name="strCCDFileName"></param>
        private void Register(string strCCDFileName)
        {
            // Reads the collector manifest. CCD_NAME is required, and exactly one FILE with ID 0
            // names the main file; the part of that name before its first dot becomes the
            // collector folder ("mycoll.dll" gives "mycoll"). Every FILE is then copied into that
            // folder, and the collector is added to metadata.xml and level 5.
            ResourceManager rm = GetResource();

            string strCollectorName = "";
            string strMainFileName = "";
            string strDirectoryName = "";
            string strFileName = "";
            bool bIsDotNetAssembly = false;

            try
            {
                PrintCopyrightInfo(!verbose);

                if (File.Exists(strCCDFileName))
                {
                    XmlDocument doc = new XmlDocument();
                    doc.Load(strCCDFileName);

                    XmlNode node = doc.SelectSingleNode("CCD_MANIFEST/CCD_NAME");
                    if (node != null)
                    {
                        strCollectorName = node.InnerText;
                    }
                    else
                    {
                        PrintConsole(rm.GetString("MSG_027") + rm.GetString("MSG_074"));
                        return;
                    }

                    XmlNodeList nodeList = doc.SelectNodes("CCD_MANIFEST/FILES/FILE[@ID='0']");
                    if (nodeList.Count != 0)
                    {
                        if (nodeList.Count == 1)
                        {
                            strMainFileName = nodeList.Item(0).InnerText.Trim();
                            int iPos = strMainFileName.IndexOf(".");
                            // A main file name without a dot gives IndexOf -1, so Substring throws
                            // and the catch at the end prints the error.
                            strDirectoryName = strMainFileName.Substring(0, iPos);
                        }
                        else if (nodeList.Count > 1)
                        {
                            PrintConsole(rm.GetString("MSG_027") + rm.GetString("MSG_073"));
                            return;
                        }
                    }
                    else
                    {
                        PrintConsole(rm.GetString("MSG_027") + rm.GetString("MSG_072"));
                        return;
                    }

                    // Sources are taken from the working directory, which is the assembly folder,
                    // not from the manifest's folder. An entry that resolves outside it throws,
                    // and a listed file that does not exist is skipped without a message.
                    nodeList = doc.SelectNodes("CCD_MANIFEST/FILES/FILE");
                    for (int i = 0; i < nodeList.Count; i++)
                    {
                        strFileName = nodeList.Item(i).InnerText.Trim();
                        string strSourceFile = System.Environment.CurrentDirectory + "\\" + strFileName;
                        if (!IsInsideFolder(System.Environment.CurrentDirectory, strSourceFile))
                        {
                            throw new ArgumentException("Invalid file name: " + strFileName);
                        }
                        if (File.Exists(strSourceFile))
                        {
                            System.IO.FileInfo fileInfo = new System.IO.FileInfo(strSourceFile);

                            string strDestinationFile = GetFullDestinationFileName(strDirectoryName, strFileName);

                            // Existing copies in the collector folder are overwritten.
                            fileInfo.CopyTo(strDestinationFile, true);

                            // The test is a case-sensitive substring match anywhere in the name,
                            // not an extension check. A successful load of the source file marks
                            // the collector as a managed assembly; a failed load leaves the flag
                            // as it was.
                            if (strFileName.IndexOf("dll") >= 0)
                            {
                                try
                                {
                                    Assembly.LoadFile(strSourceFile);
                                    bIsDotNetAssembly = true;
                                }
                                catch (Exception)
                                {
                                }
                            }
                        }
                    }

                    // CCD_NAME is passed as the section ID and the main file's folder name as the
                    // collector name. An empty CCD_NAME text skips both updates and prints
                    // MSG_014, after the files were already copied.
                    if (strCollectorName != "")
                    {
                        UpdateMetaDataFile("Register", strCollectorName, strDirectoryName, bIsDotNetAssembly);
                        UpdateLevelFile("Register", strCollectorName);
                    }
                    else
                    {
                        PrintConsole(rm.GetString("MSG_014"));
                    }
                }
                else
                {
                    PrintConsole(string.Format(rm.GetString("MSG_008"), strCCDFileName));
                }
            }
            catch (System.Exception e)
            {
                PrintConsole(rm.GetString("MSG_027") + e.Message);
            }
        }

        /// <summary>
        /// Unregister a custom collector
        /// </summary>
        /// <param name="strCCDFileName"></param>
        private void Unregister(string strCCDFileName)
        {
            // Parses the manifest the same way as Register but only removes the section from
            // metadata.xml and from level 5; copied files stay in the collector folder.
            ResourceManager rm = GetResource();

            string strDirectoryName = "";
            string strCollectorName = "";
            string strMainFileName = "";

            try
            {
                PrintCopyrightInfo(!verbose);

                if (File.Exists(strCCDFileName))
                {
                    XmlDocument doc = new XmlDocument();
                    doc.Load(strCCDFileName);

                    XmlNode node = doc.SelectSingleNode("CCD_MANIFEST/CCD_NAME");
                    if (node != null)
                    {
                        strCollectorName = node.InnerText;
                    }
                    else
                    {
                        PrintConsole(rm.GetString("MSG_027") + rm.GetString("MSG_074"));
                        return;
                    }

                    XmlNodeList nodeList = doc.SelectNodes("CCD_MANIFEST/FILES/FILE[@ID='0']");
                    if (nodeList.Count != 0)
                    {
                        if (nodeList.Count == 1)
                        {
                            strMainFileName = nodeList.Item(0).InnerText.Trim();
                            int iPos = strMainFileName.IndexOf(".");
                            strDirectoryName = strMainFileName.Substring(0, iPos);
                        }
                        else if (nodeList.Count > 1)
                        {
                            PrintConsole(rm.GetString("MSG_027") + rm.GetString("MSG_073"));
                            return;
                        }
                    }
                    else
                    {
                        PrintConsole(rm.GetString("MSG_027") + rm.GetString("MSG_072"));
                        return;
                    }

                    UpdateMetaDataFile("Unregister", strCollectorName, strDirectoryName, false);
                    UpdateLevelFile("Unregister", strCollectorName);

                }
                else
                {
                    PrintConsole(string.Format(rm.GetString("MSG_008"), strCCDFileName));
                }
            }
            catch (System.Exception e)
            {
                PrintConsole(rm.GetString("MSG_027") + e.Message);
            }
        }

        /// <summary>
        /// Delete a custom collector
        /// </summary>
        /// <param name="strCCDFileName"></param>
        private void Delete(string strCCDFileName)
        {
            // Uses the manifest for its file list and main file only; the CCD_NAME node is read
            // but not required. Each listed file is deleted from the collector folder, then the
            // folder itself along with anything left in it.
            ResourceManager rm = GetResource();

            try
            {
                PrintCopyrightInfo(!verbose);

                string strFileName = "";
                string strMainFileName = "";
                string strDirectoryName = "";
                string strDestinationFile = "";

                if (File.Exists(strCCDFileName))
                {
                    XmlDocument doc = new XmlDocument();
                    doc.Load(strCCDFileName);

                    XmlNode node = doc.SelectSingleNode("CCD_MANIFEST/CCD_NAME");

                    XmlNodeList nodeList = doc.SelectNodes("CCD_MANIFEST/FILES/FILE[@ID='0']");
                    if (nodeList.Count != 0)
                    {
                        if (nodeList.Count == 1)
                        {
                            strMainFileName = nodeList.Item(0).InnerText.Trim();
                            int iPos = strMainFileName.IndexOf(".");
                            strDirectoryName = strMainFileName.Substring(0, iPos);
                        }
                        else if (nodeList.Count > 1)
                        {
                            PrintConsole(rm.GetString("MSG_027") + rm.GetString("MSG_073"));
                            return;
                        }
                    }
                    else
                    {
                        PrintConsole(rm.GetString("MSG_027") + rm.GetString("MSG_072"));
                        return;
                    }

                    string strCustomFolder = System.Environment.CurrentDirectory + "\\" + System.Configuration.ConfigurationSettings.AppSettings["DirectoryCustom"];
                    string strCollectorFolder = strCustomFolder + "\\" + strDirectoryName + "\\";
                    // The collector folder must lie strictly inside the custom folder, which
                    // rejects folder names that resolve to the custom folder itself or outside it.
                    if (!IsInsideFolder(strCustomFolder, strCollectorFolder))
                    {
                        throw new ArgumentException("Invalid file name: " + strMainFileName);
                    }

                    nodeList = doc.SelectNodes("CCD_MANIFEST/FILES/FILE");
                    for (int i = 0; i < nodeList.Count; i++)
                    {
                        strFileName = nodeList.Item(i).InnerText.Trim();
                        strDestinationFile = System.Environment.CurrentDirectory + "\\" + System.Configuration.ConfigurationSettings.AppSettings["DirectoryCustom"] + "\\" + strDirectoryName + "\\" + strFileName;
                        // Checked per file: an entry that resolves outside the collector folder
                        // throws and stops the loop after the earlier files were already deleted.
                        if (!IsInsideFolder(strCollectorFolder, strDestinationFile))
                        {
                            throw new ArgumentException("Invalid file name: " + strFileName);
                        }
                        if (File.Exists(strDestinationFile))
                        {
                            System.IO.FileInfo fileInfo = new System.IO.FileInfo(strDestinationFile);
                            fileInfo.Delete();
                        }
                        else
                        {
                            PrintConsole(string.Format(rm.GetString("MSG_008"), strFileName));
                        }
                    }

                    // The recursive delete also removes files not listed in the manifest. A
                    // missing folder prints MSG_047 with its path.
                    strDestinationFile = System.Environment.CurrentDirectory + "\\" + System.Configuration.ConfigurationSettings.AppSettings["DirectoryCustom"] + "\\" + strDirectoryName + "\\";
                    if (Directory.Exists(strDestinationFile))
                    {
                        System.IO.DirectoryInfo directoryInfo = new System.IO.DirectoryInfo(strDestinationFile);
                        directoryInfo.Delete(true);
                    }
                    else
                    {
                        PrintConsole(string.Format(rm.GetString("MSG_047"), strDestinationFile));
                    }

                }
                else
                {
                    PrintConsole(string.Format(rm.GetString("MSG_008"), strCCDFileName));
                }
            }
            catch (System.Exception e)
            {
                PrintConsole(rm.GetString("MSG_027") + e.Message);
            }
        }

        /// <summary>
        /// Get VPD information (model, serial, UUID) from collected data and write back to regitry
        /// </summary>
        private void GetVPD()
        {
            // Reads system_summary.system_summary and writes vendor, model, serial and UUID as
            // string values under the HKEY_LOCAL_MACHINE key named by the RegistryPathVPD setting.
            // MSG_058 is printed with Write, so the outcome text follows on the same line.
            ResourceManager rm = GetResource();
            PrintCopyrightInfo(!verbose);
            if (verbose)
                System.Console.Write(rm.GetString("MSG_058"));

            string strVendor = "";
            string strModel = "";
            string strSerial = "";
            string strUUID = "";
            Parser.Engine pengine = new Parser.Engine(-1);

            try
            {

                Parser.Relative.IResultSet rset = pengine.Query("select * from system_summary.system_summary");
                // Only the first row is used: the return inside the loop skips the " FAILED" line.
                // No row at all, or an exception, both end at " FAILED".
                while (rset.Next())
                {
                    strVendor = rset.GetString(@"system_summary.system_summary.system_vendor");
                    strModel = rset.GetString(@"system_summary.system_summary.system_model");
                    strSerial = rset.GetString(@"system_summary.system_summary.system_serial_number");
                    strUUID = rset.GetString(@"system_summary.system_summary.UUID");

                    WriteRegistry("Vendor", strVendor, System.Configuration.ConfigurationSettings.AppSettings["RegistryPathVPD"]);
                    WriteRegistry("Model", strModel, System.Configuration.ConfigurationSettings.AppSettings["RegistryPathVPD"]);
                    WriteRegistry("Serial", strSerial, System.Configuration.ConfigurationSettings.AppSettings["RegistryPathVPD"]);
                    WriteRegistry("UUID", strUUID, System.Configuration.ConfigurationSettings.AppSettings["RegistryPathVPD"]);

                    PrintConsole(rm.GetString("MSG_059"));
                    PrintConsole(rm.GetString("MSG_055"));
                    return;
                }
            }
            catch (System.Exception e)
            {
                PrintConsole(rm.GetString("MSG_027") + e.Message);
            }
            PrintConsole(" FAILED");
        }

        /// <summary>
        /// If not in silent mode, print message to console
        /// </summary>
        /// <param name="message"></param>
        private void PrintConsole(string message)
        {
            // Uses the instance flag, so -silent hides every message printed through this
            // overload.
            PrintConsole(message, !verbose);
        }

        /// <summary>
        /// If not in silent mode, print message to console
        /// </summary>
        /// <param name="message"></param>
        private static void PrintConsole(string message, bool silent)
        {
            if (!silent)
            {
                System.Console.WriteLine(message);
            }
        }

        /// <summary>
        /// Run IA to collect data according to path and level
        /// </summary>
        /// <param name="level"></param>
        /// <param name="ia"></param>
        /// <param name="path"></param>
        private void Scan(int level, IAMain ia, string path, bool silent)
        {
            // The banner follows the silent argument while the other messages follow the instance
            // flag; Main passes matching values for both.
            ResourceManager rm = GetResource();

            try
            {
                PrintCopyrightInfo(silent);
                PrintConsole(rm.GetString("MSG_050"));
                PrintConsole(rm.GetString("MSG_051"));

                Source.Provider.SnapshotManager manager = Source.Provider.SnapshotManager.Instance();

                // ia is the consumer registered here and unregistered after the snapshot; Main
                // passes the instance itself.
                manager.RegisterConsumer(ia);

                int snapIndex = -1;
                // An empty path lets the manager choose the file, and the name is read back
                // through GetPath for the message. Otherwise ".xml" is appended, so "C:\out\r"
                // becomes C:\out\r.xml.
                if (path.Length == 0)
                {
                    snapIndex = manager.CreateSnapshot(level);
                }
                else
                {
                    snapIndex = manager.CreateSnapshot(level, path + ".xml");
                }

                // Only an index below -1 is reported with MSG_065; -1 and any higher index print
                // the success messages.
                if (snapIndex < -1)
                {
                    PrintConsole(rm.GetString("MSG_065"));
                }
                else
                {
                    if (path.Length == 0)
                    {
                        PrintConsole(rm.GetString("MSG_053") + Evritra.TELREVEX.IA.Pub.Public.GetFileNameFromPath(manager.GetPath(snapIndex)));
                    }
                    else
                    {
                        PrintConsole(rm.GetString("MSG_053") + path + ".xml");
                    }
                    PrintConsole(rm.GetString("MSG_054"));
                    PrintConsole(rm.GetString("MSG_055"));
                }

                manager.UnregisterConsumer(ia);


            }
            catch (System.Exception e)
            {
                PrintConsole(rm.GetString("MSG_027") + e.Message);
            }
        }

        /// <summary>
        /// Get resource manager of the language
        /// </summary>
        /// <returns></returns>
        static private ResourceManager GetResource()
        {
            // Sets the thread's UI and formatting cultures from the Culture setting, or en-US when
            // it is absent, on every call. The resource manager is created once from Resource.dll
            // in the working directory and then reused.
            string culture = ConfigurationSettings.AppSettings["Culture"];
            if (culture == null) culture = "en-US";
            System.Threading.Thread.CurrentThread.CurrentUICulture = new CultureInfo(culture);
            System.Threading.Thread.CurrentThread.CurrentCulture = CultureInfo.CreateSpecificCulture(culture);
            if (resManager == null)
            {
                Assembly library = Assembly.LoadFrom("Resource.dll");
                resManager = new ResourceManager("Resource.Strings", library);
            }
            return resManager;
        }

        /// <summary>
        /// Print help information of the string param
        /// </summary>
        private void PrintHelp()
        {
            try
            {
                // Prints the whole file named by ParameterListFile. A missing setting or file is
                // ignored, and then nothing is printed.
                System.IO.StreamReader reader = new System.IO.StreamReader(ConfigurationSettings.AppSettings["ParameterListFile"]);
                String str = "";
                while (str != null)
                {
                    str = reader.ReadLine();
                    if (str != null)
                    {
                        System.Console.WriteLine(str);
                    }
                }
                reader.Close();

            }
            catch (System.Exception)
            {
            }
        }

        /// <summary>
        /// Print help information of the given parameter
        /// </summary>
        /// <param name="strParameter"></param>
        private void PrintHelp(string strParameter)
        {
            try
            {
                // Prints the first line that starts with the parameter, compared
                // case-insensitively, plus the lines after it up to the next one starting with
                // '-'. For "-level" that is the -level line and its description lines.
                System.IO.StreamReader reader = new System.IO.StreamReader(ConfigurationSettings.AppSettings["ParameterListFile"]);
                String str = "";
                while (str != null)
                {
                    str = reader.ReadLine();
                    if (str != null && str.ToLower().StartsWith(strParameter.ToLower()))
                    {
                        System.Console.WriteLine(str);
                        str = reader.ReadLine();
                        while (str != null && !str.StartsWith("-"))
                        {
                            System.Console.WriteLine(str);
                            str = reader.ReadLine();
                        }
                        reader.Close();
                        return;
                    }
                }
                reader.Close();
            }
            catch (System.Exception)
            {
            }
        }

        /// <summary>
        /// Check if the user has administrator's rights
        /// </summary>
        /// <returns></returns>
        private bool CheckAdministratorRights()
        {
            return true;
        }

        /// <summary>
        /// Write an entry or key to windows registry
        /// </summary>
        /// <param name="strRegistryName"></param>
        /// <param name="strRegistryKeyValue"></param>
        /// <param name="strRegistryDir"></param>
        private void WriteRegistry(string strRegistryName, string strRegistryKeyValue, string strRegistryDir)
        {
            // Opens or creates strRegistryDir under HKEY_LOCAL_MACHINE and stores the value as a
            // string.
            RegistryKey rk = Registry.LocalMachine;
            RegistryKey sub = rk.CreateSubKey(strRegistryDir);
            sub.SetValue(strRegistryName, strRegistryKeyValue);
            sub.Close();
        }

        /// <summary>
        /// Print copyright information
        /// </summary>
        static private void PrintCopyrightInfo()
        {
            PrintCopyrightInfo(false);
        }

        /// <summary>
        /// Print copyright information unless silent
        /// </summary>
        static private void PrintCopyrightInfo(bool silent)
        {
            if (silent)
            {
                return;
            }
            try
            {
                // The last ReadLine returns null, which WriteLine prints as an empty line, so the
                // banner ends with a blank line. A missing setting or file is ignored.
                System.IO.StreamReader reader = new System.IO.StreamReader(ConfigurationSettings.AppSettings["CopyrightInfoFile"]);
                String str = "";
                while (str != null)
                {
                    str = reader.ReadLine();
                    System.Console.WriteLine(str);
                }
                reader.Close();

            }
            catch (System.Exception)
            {
            }
        }

        /// <summary>
        /// Update the metadata.xml file, by inserting or deleting a section
        /// </summary>
        /// <param name="strOperationName"></param>
        /// <param name="strSectionName"></param>
        /// <param name="strCollectorName"></param>
        /// <param name="bIsDotNetAssembly"></param>
        private void UpdateMetaDataFile(string strOperationName, string strSectionName, string strCollectorName, bool bIsDotNetAssembly)
        {
            // For Register, a SECTION with ID, CLTNAME and CLTTYPE "2" is appended under META
            // unless one with that ID exists; in that case MSG_062 is printed and the file is not
            // saved. For Unregister, a matching section is removed if present and the file is
            // saved either way. A missing file prints MSG_013.
            ResourceManager rm = GetResource();
            string strFileName = System.Configuration.ConfigurationSettings.AppSettings["MetaDataFileName"];

            XmlDocument doc = new XmlDocument();
            if (File.Exists(strFileName))
            {
                doc.Load(strFileName);

                if (strOperationName == "Register")
                {
                    // The section ID goes into the XPath as a string expression, so quotes in the
                    // name stay part of it.
                    XmlNode node = doc.SelectSingleNode("META/SECTION[@ID=" + XPathString(strSectionName) + "]");
                    if (node == null)
                    {
                        node = doc.SelectSingleNode("META");
                        XmlElement ele = doc.CreateElement("SECTION");
                        ele.SetAttribute("ID", strSectionName);
                        ele.SetAttribute("CLTNAME", strCollectorName);
                        ele.SetAttribute("CLTTYPE", "2");
                        node.AppendChild(ele);

                        doc.Save(strFileName);
                    }
                    else
                    {
                        PrintConsole(rm.GetString("MSG_062"));
                    }
                }
                else if (strOperationName == "Unregister")
                {
                    XmlNode father = doc.SelectSingleNode("META");
                    XmlNode child = father.SelectSingleNode("SECTION[@ID=" + XPathString(strSectionName) + "]");
                    if (child != null)
                    {
                        father.RemoveChild(child);
                    }
                    doc.Save(strFileName);
                }
            }
            else
            {
                PrintConsole(string.Format(rm.GetString("MSG_013"), strFileName));
            }
        }



        /// <summary>
        /// Return full destination file name by directory name and file name
        /// </summary>
        /// <param name="strDirectoryName"></param>
        /// <param name="strFileName"></param>
        /// <returns></returns>
        private string GetFullDestinationFileName(string strDirectoryName, string strFileName)
        {
            // Example with working directory C:\app, DirectoryCustom "custom", folder "coll" and
            // file "a.dll": the folder is created and C:\app\custom\coll\a.dll is returned. A file
            // "..\a.dll" resolves to C:\app\custom\a.dll, which is outside the collector folder,
            // so the call throws.
            string strDestinationFile;
            strDestinationFile = System.Environment.CurrentDirectory;
            string strCustomFolder = strDestinationFile + "\\" + System.Configuration.ConfigurationSettings.AppSettings["DirectoryCustom"];
            strDestinationFile = strDestinationFile + "\\" + System.Configuration.ConfigurationSettings.AppSettings["DirectoryCustom"] + "\\" + strDirectoryName + "\\";
            if (!IsInsideFolder(strCustomFolder, strDestinationFile) || !IsInsideFolder(strDestinationFile, strDestinationFile + strFileName))
            {
                throw new ArgumentException("Invalid file name: " + strDirectoryName + "\\" + strFileName);
            }
            System.IO.Directory.CreateDirectory(strDestinationFile);
            strDestinationFile = strDestinationFile + strFileName;
            return strDestinationFile;
        }

        /// <summary>
        /// Return the text as an XPath string expression: its single quotes are joined in as
        /// separate literals, so any quote stays part of the text
        /// </summary>
        /// <param name="strText"></param>
        /// <returns></returns>
        private static string XPathString(string strText)
        {
            // Example: O'Neil becomes concat('O', "'", 'Neil', ''). The trailing empty literal
            // keeps concat at two or more arguments when the text has no quote, as in
            // concat('abc', '').
            return "concat('" + strText.Replace("'", "', \"'\", '") + "', '')";
        }

        /// <summary>
        /// Return true if the path lies below the given folder
        /// </summary>
        /// <param name="strBaseFolder"></param>
        /// <param name="strPath"></param>
        /// <returns></returns>
        private static bool IsInsideFolder(string strBaseFolder, string strPath)
        {
            // Both sides go through GetFullPath so that ".." segments are resolved before
            // comparing. The base always ends in exactly one directory separator, whether or not
            // the caller supplied one.
            string strBase = Path.GetFullPath(strBaseFolder).TrimEnd(Path.DirectorySeparatorChar) + Path.DirectorySeparatorChar;
            // Only strict descendants pass, since a path equal to the base fails the length test.
            // The separator added to the base stops sibling folders with the same prefix:
            // C:\app\custom2\x is not inside C:\app\custom. The comparison ignores case.
            string strFull = Path.GetFullPath(strPath);
            return strFull.Length > strBase.Length && strFull.StartsWith(strBase, StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// Insert or remove a section in custom level of level.xml
        /// </summary>
        /// <param name="strOperationName"></param>
        /// <param name="strSectionName"></param>
        private void UpdateLevelFile(string strOperationName, string strSectionName)
        {
            // For Register, if no LEVEL already has a SECTION with this ID, one is appended to
            // every LEVEL whose ID is "5" and the file is saved; otherwise MSG_064 is printed. For
            // Unregister, the section is removed from the first level 5 only, and the file is
            // always saved. The file comes from LevelFileName, while GetSections opens level.xml
            // directly.
            ResourceManager rm = GetResource();
            string strFileName = System.Configuration.ConfigurationSettings.AppSettings["LevelFileName"];
            if (File.Exists(strFileName))
            {
                XmlDocument doc = new XmlDocument();
                doc.Load(strFileName);

                if (strOperationName == "Register")
                {
                    XmlNodeList nodeList = doc.SelectNodes("DEFINE/LEVEL/SECTION[@ID=" + XPathString(strSectionName) + "]");
                    if (nodeList.Count == 0)
                    {
                        nodeList = doc.SelectNodes("DEFINE/LEVEL");
                        for (int i = 0; i < nodeList.Count; i++)
                        {
                            XmlNode level = nodeList[i];
                            if (level.Attributes.GetNamedItem("ID").InnerText == @"5")
                            {
                                XmlElement ele = doc.CreateElement("SECTION");
                                ele.SetAttribute("ID", strSectionName);
                                level.AppendChild(ele);
                            }
                        }
                        doc.Save(strFileName);
                        PrintConsole(rm.GetString("MSG_063"));
                        PrintConsole(rm.GetString("MSG_055"));

                    }
                    else
                    {
                        PrintConsole(rm.GetString("MSG_064"));
                    }
                }
                else if (strOperationName == "Unregister")
                {
                    XmlNode nodeLev5 = doc.SelectSingleNode("DEFINE/LEVEL[@ID='5']");
                    XmlNode nodeChild = nodeLev5.SelectSingleNode("SECTION[@ID=" + XPathString(strSectionName) + "]");
                    if (nodeChild != null)
                    {
                        nodeLev5.RemoveChild(nodeChild);
                    }
                    doc.Save(strFileName);
                    PrintConsole(strOperationName + rm.GetString("MSG_057"));
                    PrintConsole(rm.GetString("MSG_055"));
                }
            }
            else
            {
                PrintConsole(string.Format(rm.GetString("MSG_013"), strFileName));
            }




        }

        /// <summary>
        /// Verify if any custom collector exists
        /// </summary>
        /// <returns></returns>
        private bool CustomCollectorsExist()
        {
            // True only when level 5 holds a SECTION with ID CUSTOM. A missing file prints MSG_066
            // and gives false.
            ResourceManager rm = GetResource();
            string strFileName = System.Configuration.ConfigurationSettings.AppSettings["LevelFileName"];
            if (File.Exists(strFileName))
            {
                XmlDocument doc = new XmlDocument();
                doc.Load(strFileName);
                XmlNode nodeLev5 = doc.SelectSingleNode("DEFINE/LEVEL[@ID='5']");
                if (nodeLev5.SelectSingleNode("SECTION[@ID='CUSTOM']") == null)
                    return false;
                else
                    return true;
            }
            else
            {
                PrintConsole(string.Format(rm.GetString("MSG_066"), strFileName));
                return false;
            }
        }






        #endregion

        #region ISnapshotConsumer Members


        /// <summary>
        /// Status 0 prints a success line, status 1 prints nothing, and any other status prints a
        /// failure line; the CUSTOM section uses its own messages for both. Status -2 also sets
        /// bAbort, and from then on every call returns false.
        /// </summary>
        public bool Report(string strSection, int intStatus, int intPercentage)
        {
            ResourceManager rm = GetResource();
            if (intStatus == 0)
            {
                if (strSection != "CUSTOM")
                {
                    // The line is the section name, the dots from GetDots, and the status text.
                    PrintConsole(strSection + " " + Evritra.TELREVEX.IA.Pub.Public.GetDots(strSection) + rm.GetString("MSG_059"));
                }
                else
                {
                    PrintConsole(rm.GetString("MSG_052"));
                }
            }
            else if (intStatus != 1)
            {
                if (strSection != "CUSTOM")
                {
                    PrintConsole(strSection + " " + Evritra.TELREVEX.IA.Pub.Public.GetDots(strSection) + rm.GetString("MSG_060"));
                }
                else
                {
                    PrintConsole(rm.GetString("MSG_056"));
                }
            }
            if (intStatus == -2)
            {
                bAbort = true;
            }
            return !bAbort;

        }

        #endregion


    }
}
