using System;
using System.Collections.Generic;
using System.IO;
using PhotoLib;

namespace ElroRio.UI
{
    /// <summary>
    /// The e-mail addresses cached on this machine, kept in AppDataFolder.
    /// </summary>
    public class CachedEmailList : List<string>
    {
        private const string FileName = "CachedEmailList.xml";

        /// <summary>
        /// The list saved on this machine; an empty one when there is none yet or it cannot be
        /// read.
        /// </summary>
        public static CachedEmailList Load()
        {
            try
            {
                string path = Path.Combine(ClassIO.AppDataFolder, FileName);
                if (File.Exists(path))
                    return (CachedEmailList)ClassIO.ReadClassFile(path, typeof(CachedEmailList));
            }
            catch (Exception ex)
            {
                ClassIO.WriteLine(null, string.Format("ERROR: {0}", ex.Message), true);
            }
            return new CachedEmailList();
        }
    }
}
