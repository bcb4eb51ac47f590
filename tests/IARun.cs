using System;
using System.Diagnostics;
using System.IO;

namespace IA.Tests
{
    /// <summary>
    /// A temporary copy of IA.exe's output folder, a caller's folder and a registry store of its
    /// own; runs IA.exe there under mono as users do
    /// </summary>
    public class IARun : IDisposable
    {
        public static readonly string Root = Path.GetFullPath(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "..", "..", "..", ".."));
        public static readonly string Configuration = new DirectoryInfo(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "..")).Name;
        public readonly string Dir = Path.Combine(Path.GetTempPath(), "ia-test-" + Guid.NewGuid().ToString("N"));
        public string IADir { get { return Path.Combine(Dir, "ia"); } }
        public string Caller { get { return Path.Combine(Dir, "caller"); } }

        public IARun()
        {
            Directory.CreateDirectory(IADir);
            Directory.CreateDirectory(Caller);
            foreach (string strFile in Directory.GetFiles(Path.Combine(Root, "src", "bin", Configuration, "net48")))
            {
                File.Copy(strFile, Path.Combine(IADir, Path.GetFileName(strFile)));
            }
            // IA.exe rewrites these two when collectors are registered by hand beside it
            File.Copy(Path.Combine(Root, "src", "level.xml"), Path.Combine(IADir, "level.xml"), true);
            File.Copy(Path.Combine(Root, "src", "metadata.xml"), Path.Combine(IADir, "metadata.xml"), true);
        }

        /// <summary>
        /// Run IA.exe with the arguments in the caller's folder; returns what it printed
        /// </summary>
        public string Run(params string[] strArgs)
        {
            return Start("mono", Quote(Path.Combine(IADir, "IA.exe"), strArgs));
        }

        /// <summary>
        /// Set the firmware's values through the stand-in stubs/bios
        /// </summary>
        public void Bios(string strVendor, string strModel, string strSerial, string strUUID)
        {
            Start("sh", Quote(Path.Combine(Root, "stubs", "bios"), new string[] { strVendor, strModel, strSerial, strUUID }));
        }

        /// <summary>
        /// Run C# statements in this run's registry store; returns what they printed
        /// </summary>
        public string CSharp(string strCode)
        {
            return Start("csharp", Quote("-e", new string[] { strCode }));
        }

        public string ReadFile(string strName)
        {
            return File.ReadAllText(Path.Combine(Caller, strName));
        }

        private static string Quote(string strFirst, string[] strArgs)
        {
            string strLine = "\"" + strFirst + "\"";
            foreach (string strArg in strArgs)
            {
                strLine += " \"" + strArg.Replace("\"", "\\\"") + "\"";
            }
            return strLine;
        }

        private string Start(string strProgram, string strArgs)
        {
            ProcessStartInfo info = new ProcessStartInfo(strProgram, strArgs);
            info.UseShellExecute = false;
            info.RedirectStandardOutput = true;
            info.WorkingDirectory = Caller;
            info.EnvironmentVariables["MONO_IOMAP"] = "all";
            info.EnvironmentVariables["MONO_REGISTRY_PATH"] = Path.Combine(Dir, "registry");
            using (Process process = Process.Start(info))
            {
                string strOutput = process.StandardOutput.ReadToEnd();
                process.WaitForExit();
                return strOutput.Replace("\r\n", "\n");
            }
        }

        public void Dispose()
        {
            Directory.Delete(Dir, true);
        }
    }
}
