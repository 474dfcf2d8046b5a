using System;
using System.Linq;
using System.Runtime.InteropServices;

namespace XenGuestLib
{
    /// <summary>
    /// Calls the ntdll:RtlGetVersion to get the *real* windows version. This is
    /// due to the authors bollocks implementation of the GetVersion functionality.
    /// </summary>
    /// 
    /// http://msdn.microsoft.com/en-us/library/windows/desktop/ms724833(v=vs.85).aspx is the OSVersionInfoEx structure
    /// Have used this, as using the RTL version in the SDK will cause a problem due to the UNICODE setting vs ANSI.
    /// 
    /// Have hacked the RTL structure slightly, to use "string" for the CSD version, and use the MarshalAs attribute to declare its length
    /// to the unmanaged. 
    /// 
    internal class RtlVersion
    {
        /// <summary>
        /// The RtlOsVersionInfoExW structure, definition taken from the OSVersionInfoEx definition.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
        internal struct RtlOsVersionInfoExW
        {
            internal uint dwOSVersionInfoSize;
            internal uint dwMajorVersion;
            internal uint dwMinorVersion;
            internal uint dwBuildNumber;
            internal uint dwPlatformId;
            /// <summary>
            /// ByValTStr with a Unicode CharSet marshals 128 UTF-16 characters inline, keeping the
            /// later fields at their native offsets.
            /// </summary>
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 128)]
            internal string szCSDVersion; //Our version of the structure does not have the szCSDVersion as a pointer to an array, so string is safe here. 
            internal ushort wServicePackMajor;
            internal ushort wServicePackMinor;
            internal ushort wSuiteMask;
            internal byte wProductType;
            internal byte wReserved;
        }

        /// <summary>
        /// Imports RtlGetVersion from ntdll, filling the version structure passed as an "out" parameter.
        /// </summary>
        [DllImport("ntdll.dll", SetLastError=false)]
        internal extern static int RtlGetVersion(out RtlOsVersionInfoExW lpVersionInformation);

        /// <summary>
        /// Default constructor, populates the RtlOsVersionInfoExW
        /// </summary>
        public RtlVersion()
        {
            // The size field must be set before the call so the API can tell which structure
            // layout it was given.
            _info.dwOSVersionInfoSize = (uint)Marshal.SizeOf(typeof(RtlOsVersionInfoExW));
            // The return status is ignored; on failure the properties read whatever the structure
            // holds.
            RtlGetVersion(out _info);
        }

        /// <summary>
        /// Get the major version
        /// </summary>
        public uint Major { get { return _info.dwMajorVersion; } }

        /// <summary>
        /// Get the minor version
        /// </summary>
        public uint Minor { get { return _info.dwMinorVersion; } }

        /// <summary>
        /// Get the build number
        /// </summary>
        public uint Build { get { return _info.dwBuildNumber; } }

        /// <summary>
        /// Get the platform
        /// </summary>
        public uint Platform { get { return _info.dwPlatformId; } }

        /// <summary>
        /// Get the version (if build, empty)
        /// </summary>
        public String Version { get { return _info.szCSDVersion; } }


        public UInt16 ServicePackMajor { get { return _info.wServicePackMajor; } }
        public UInt16 ServicePackMinor { get { return _info.wServicePackMinor; } }
        public UInt16 Suite { get { return _info.wSuiteMask; } }
        public byte ProductType { get { return _info.wProductType; } }



        /// <summary>
        /// Filled once in the constructor; every property reads from this copy and none calls the
        /// API again.
        /// </summary>
        private RtlOsVersionInfoExW _info; //the high level structure, from rtl version
    }
}
