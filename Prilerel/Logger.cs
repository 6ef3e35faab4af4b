using System;
using System.Diagnostics;
using System.IO;
using System.Text;

namespace Prilerel
{
    public static class Logger
    {
        /// <summary>
        /// Logs the error with message and stack trace.
        /// </summary>
        public static void Log(Exception e)
        {
            Log(e, null);
        }
        /// <summary>
        /// Logs the error with message and stack trace.
        /// </summary>
        public static void Log(Exception e, string troubleId)
        {
            StringBuilder head = new StringBuilder(200);
            head.AppendLine(e.Message);
            // Collects one message line for each level of nested exceptions, but the stack trace
            // comes from the innermost exception only, because e is reassigned.
            while (e.InnerException != null)
            {
                e = e.InnerException;
                head.AppendLine(e.Message);
            }

            Log(string.Format("{0}{1}", head, e.StackTrace), troubleId);
        }

        /// <summary>
        /// Only gets evaluated when attached to the debugger.
        /// </summary>
        public static void DebugLog(string text, params object[] param)
        {
            // The string is only formatted when a debugger is attached, so calls cost little
            // otherwise.
            if (Debugger.IsAttached)
                Log(string.Format(text, param));
        }

        public static void Log(string text)
        {
            Log(text, null);
        }
        /// <summary>
        /// Writes the log text to the console. Only writes out when attached to the debugger.
        /// </summary>
        public static void Log(string text, string troubleId)
        {
            StringBuilder logText = new StringBuilder(200);
            logText.Append("[");
            // The local time stamp uses the current culture's date format.
            logText.Append(DateTime.Now);
            logText.Append("] ");
            if (troubleId != null)
            {
                logText.Append(" <");
                logText.Append(troubleId);
                logText.Append(">");
            }
            logText.Append(text);
            // With no debugger attached the line is built and then dropped, so nothing is logged.
            if (Debugger.IsAttached)
            {
                Console.WriteLine(logText);
            }
        }

        private static void WriteError(StringBuilder logText)
        {
            try
            {
                using (FileStream stream = File.Open("errors.log", FileMode.OpenOrCreate))
                using (StreamWriter writer = new StreamWriter(stream))
                {
                    stream.Position = stream.Length;
                    writer.WriteLine(logText);
                }
            }
            catch (Exception) { }
        }
    }
}
