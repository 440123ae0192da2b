using System;
using System.IO;

namespace JaldaRel.Log
{
    /// <summary>
    /// Error log shared by the parts: one line per call in JaldaRel.log in the temp folder.
    /// </summary>
    public static class FTLog
    {
        /// <summary>
        /// Appends the local time stamp, the word ERROR and the message as one line.
        /// </summary>
        /// <param name="message">The error text.</param>
        public static void Error(string message)
        {
            File.AppendAllText(Path.Combine(Path.GetTempPath(), "JaldaRel.log"),
                string.Format("{0:yyyy-MM-dd HH:mm:ss} ERROR {1}{2}", DateTime.Now, message, Environment.NewLine));
        }
    }
}
