// Stand-in for the manufacturing utilities: the sleep and the logger that the drivers call.
using System;
using System.Threading;

namespace Agilent.Apa.MfgTools.MfgUtils
{
    public enum LogVerbosityEnum
    {
        Always
    }

    public static class MiscUtils
    {
        public static void sleep(int ms)
        {
            Thread.Sleep(ms);
        }
    }

    public class CommonLib
    {
        /// <summary>
        /// Writes the text as a line to standard output.
        /// </summary>
        public void LogInfo(LogVerbosityEnum verbosity, string text)
        {
            Console.WriteLine(text);
        }
    }
}
