/*
 * Appends debug lines to debug.txt beside the executing assembly. Each call opens, writes and
 * closes the file, does nothing when debugMode is false, and swallows write errors.
 */
using System;
using System.IO;
using System.Reflection;

namespace InstMgr
{
    static class TxtDebugWriter
    {       

        /// <summary>
        /// This flag is public and defaults to true. Setting it false silences both methods.
        /// </summary>
        public static bool debugMode = true;

        public static void OutputException(Exception ex)
        {
            if (!debugMode)
            {
                return;
            }
            try
            {
                TextWriter tw = new StreamWriter(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location) + @"\debug.txt", true);
                tw.WriteLine(@"--------------begin debug--------------");
                tw.WriteLine(ex.Message);
                tw.WriteLine(ex.StackTrace);
                // Walks the inner-exception chain, logging each message and stack trace in order.
                while (ex.InnerException != null)
                {
                    ex = ex.InnerException;
                    tw.WriteLine(ex.Message);
                    tw.WriteLine(ex.StackTrace);
                }

                tw.WriteLine(@"--------------end debug--------------");
                tw.Flush();
                tw.Close();
            }
            catch (Exception) { }
        }

        public static void outputMessage(String message)
        {
            if (!debugMode)
            {
                return;
            }
            try
            {
                TextWriter tw = new StreamWriter(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location) + @"\debug.txt", true);
                // The timestamp is UTC, formatted with the current culture's default DateTime
                // format.
                tw.WriteLine(String.Format("{0} - {1}", DateTime.UtcNow, message));
                tw.Flush();
                tw.Close();
            }
            catch (Exception) { }
        }
    }
}
