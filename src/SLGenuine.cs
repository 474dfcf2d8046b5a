using System;
using System.Linq;
using System.Runtime.InteropServices;

namespace XenGuestLib
{
    /// <summary>
    /// This class provides the interface to the SLC.DLL in WinXP/2003 and WindowsGenuineAdvantage otherwise. This currently
    /// only exposes the IsGenuine/IsGennuineLocal methods, however has been design to expose the entire API. 
    /// </summary>
    internal static class SlGenuine
    {
        /// <summary>
        /// This enum details the known success conditions (ok, error, not genuine)
        /// I hate pragmatically pasting in other peoples enum's, ho hum.
        /// </summary>
        internal enum SlGenuineState
        {
            /// <summary>
            /// Values are passed to native code by position, so the order and implicit numbering 0
            /// to 3 must not change.
            /// </summary>
            IsGenuine,
            InvalidLicense,
            Tampered,
            LastState
        }

        /// <summary>
        /// This ginormous function signature imports the SLIsGenuineLocal into C# so we can call it.
        /// </summary>
        [DllImportAttribute("Slwga.dll", EntryPoint = "SLIsGenuineLocal")]
        private static extern uint SLIsGenuineLocal(ref Guid appID, [In, Out] ref SlGenuineState genuineState, IntPtr alwaysnull);

        /// <summary>
        /// The is genuine windows function, it callsthe Slwga function to get the current state of the copy of windows. 
        /// </summary>
        internal static SlGenuineState IsGenuineWindows()
        {
            //taken from Windows SDK "Software Licensing Management Solution" -- stupid thing
            Guid windowsAppId = new Guid("55c92734-d682-4d71-983e-d6ec3f16059f"); //Genuine Services Application Id
            // LastState is kept when the call fails, so callers see LastState both on failure and
            // on an unrecognised result.
            SlGenuineState state = SlGenuineState.LastState; //Initial state, almost always the the reported state is overwritten. 
            // A return of 0 means success; any other code is mapped to LastState.
            if (SLIsGenuineLocal(ref windowsAppId, ref state, IntPtr.Zero) == 0)
            {
                return state;
            }
            else
            {
                return SlGenuineState.LastState;
            }
        }

        /// <summary>
        /// Imports SLGetWindowsInformationDWORD from SLC.DLL, reading a DWORD of windows licensing information.
        /// </summary>
        [DllImport("slc.dll", EntryPoint = "SLGetWindowsInformationDWORD")]
        private static extern uint SLGetWindowsInformationDWORD([MarshalAs(UnmanagedType.LPWStr)] string ValueName, ref uint value);


        /// <summary>
        /// Get the SLC windows information for a particular string
        /// </summary>
        internal static uint GetWindowsInformation(string ValueName)
        {
            uint value = 0;
            // A nonzero status returns 0, so a failure cannot be told apart from a stored value of
            // 0.
            if (SLGetWindowsInformationDWORD(ValueName, ref value) == 0)
            {
                return value;
            }
            else
            {
                return 0;
            }
        }

    }
}
