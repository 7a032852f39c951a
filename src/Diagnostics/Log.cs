/*
 * Writes timestamped lines to System.Diagnostics.Trace, tagged with the calling member and source
 * file name that the compiler fills in. It also shortens identifiers for those lines by masking
 * their second half.
 */
using System;
using System.IO;
using System.Runtime.CompilerServices;

namespace Quavilor.SecondScreen.Diagnostics
{
    public static class Log
    {
        public static void Write(string message = "", [CallerMemberName] string memberName = "", [CallerFilePath] string filePath = "")
        {
            System.Diagnostics.Trace.WriteLine(string.Format("{0:HH:mm:ss.fff} [{1}.{2}] {3}",
                DateTime.Now, Path.GetFileNameWithoutExtension(filePath), memberName, message));
        }

        public static void WriteBytes(byte[] bytes, int offset, int count, [CallerMemberName] string memberName = "", [CallerFilePath] string filePath = "")
        {
            // memberName and filePath are passed on so that the line names the caller of
            // WriteBytes rather than WriteBytes itself.
            Write(BitConverter.ToString(bytes, offset, count), memberName, filePath);
        }

        public static string MaskString(string value)
        {
            if (String.IsNullOrEmpty(value))
            {
                return value;
            }

            // For odd lengths the masked part is the longer one: a 7-character id keeps 3
            // characters and gets 4 asterisks.
            int shownLength = value.Length / 2;
            return value.Substring(0, shownLength) + new string('*', value.Length - shownLength);
        }
    }
}
