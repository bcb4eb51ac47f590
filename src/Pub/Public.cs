using System;

namespace Evritra.TELREVEX.IA.Pub
{
    /// <summary>
    /// Helpers shared by the listings and the console output
    /// </summary>
    public static class Public
    {
        /// <summary>
        /// The column at which the dots after a name end
        /// </summary>
        private const int intDotsColumn = 40;

        /// <summary>
        /// Return the dots that pad "name " to one column, at least three
        /// </summary>
        /// <param name="strName"></param>
        /// <returns></returns>
        public static string GetDots(string strName)
        {
            return new string('.', Math.Max(3, intDotsColumn - strName.Length - 1));
        }

        /// <summary>
        /// Return the name as listings show it, with spaces as '_'
        /// </summary>
        /// <param name="strName"></param>
        /// <returns></returns>
        public static string ReplaceName(string strName)
        {
            return strName.Replace(' ', '_');
        }

        /// <summary>
        /// Return the part of a path after the last '\' or '/'
        /// </summary>
        /// <param name="strPath"></param>
        /// <returns></returns>
        public static string GetFileNameFromPath(string strPath)
        {
            return strPath.Substring(strPath.LastIndexOfAny(new char[] { '\\', '/' }) + 1);
        }
    }
}
