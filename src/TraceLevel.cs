/*
 * Sets four trace flags once, in the static constructor, from a TraceLevel registry value whose
 * bits 1, 2, 4 and 8 switch Error, Warning, Info and Verbose.
 */
using Microsoft.Win32;
using System;
using System.Diagnostics;

namespace XenGuestLib
{
    /// <summary>
    /// FOR INTERNAL USE ONLY. Flags enumerated representation of trace level.
    /// This can be set via the registry setting in HKLM.../XenTools/XenGuestLib/TraceLevel
    /// </summary>
    internal static class TraceLevel
    {
        public static bool Error { get; private set; }
        public static bool Warning { get; private set; }
        public static bool Info { get; private set; }
        public static bool Verbose { get; private set; }

        static TraceLevel()
        {
            // These defaults stay if the key is missing or reading it throws, since the empty
            // catch swallows the error.
            Error = true;
            Warning = true;
            Info = false; 
            Verbose = false;
            try
            {
                using (var key = Registry.LocalMachine.OpenSubKey(@"Software\XenServer\XenTools\XenGuestLib"))
                {
                    if(key == null) return;
                    // An absent value gives 3, enabling only Error and Warning; for example, 12
                    // enables only Info and Verbose.
                    var rawValue = (int)key.GetValue("TraceLevel", 3);
                    Error = (rawValue & 1) != 0;
                    Warning = (rawValue & 2) != 0;
                    Info = (rawValue & 4) != 0;
                    Verbose = (rawValue & 8) != 0;
                }
            }
            catch { }
        }
    }
}
