/*
 * Copies the current and permanent physical addresses of each interface out of the native table
 * that GetIfTable2 allocates, then frees that table. GetMIB2Interface is the only way to get an
 * instance. It makes the native call, walks the rows at fixed offsets and returns a new instance
 * that holds managed copies, so nothing is cached between calls.
 */
using System;
using System.ComponentModel;
using System.Runtime.InteropServices;

namespace XenGuestLib
{
    /// <summary>
    /// The machine's interface table, read afresh from iphlpapi:GetIfTable2 on each call. Only the
    /// address fields of each MIB_IF_ROW2 are kept.
    /// </summary>
    internal class MibIFSingleton
    {
        // Offsets into MIB_IF_TABLE2 and MIB_IF_ROW2, the same on 32- and 64-bit Windows.
        private const int RowsOffset = 8;
        /// <summary>
        /// Rows lie back to back at this stride, so row i starts at 8 + i * 1352; for example, row
        /// 2 starts at byte 2712.
        /// </summary>
        private const int RowSize = 1352;
        private const int PhysicalAddressLengthOffset = 1056;
        private const int PhysicalAddressOffset = 1060;
        private const int PermanentPhysicalAddressOffset = 1092;
        /// <summary>
        /// Both address fields are 32-byte buffers. All 32 bytes are copied, and only the first
        /// PhysicalAddressLength of them hold the address.
        /// </summary>
        private const int AddressSize = 32;

        internal class MibIfRow2
        {
            public uint PhysicalAddressLength;
            public byte[] PhysicalAddress;
            public byte[] PermanentPhysicalAddress;
        }

        [DllImport("iphlpapi.dll")]
        private static extern uint GetIfTable2(out IntPtr table);

        [DllImport("iphlpapi.dll")]
        private static extern void FreeMibTable(IntPtr memory);

        public MibIfRow2[] Table { get; private set; }

        public static MibIFSingleton GetMIB2Interface()
        {
            IntPtr table;
            var status = GetIfTable2(out table);
            // A failed call throws before the try block, so FreeMibTable never runs on a table
            // that was not allocated.
            if (status != 0) throw new Win32Exception((int)status);
            try
            {
                var rows = new MibIfRow2[Marshal.ReadInt32(table)];
                for (var i = 0; i < rows.Length; i++)
                {
                    var row = table + RowsOffset + i * RowSize;
                    rows[i] = new MibIfRow2
                    {
                        PhysicalAddressLength = (uint)Marshal.ReadInt32(row, PhysicalAddressLengthOffset),
                        PhysicalAddress = ReadAddress(row + PhysicalAddressOffset),
                        PermanentPhysicalAddress = ReadAddress(row + PermanentPhysicalAddressOffset)
                    };
                }
                // Every row has been copied into managed arrays before the finally block frees the
                // native memory those rows came from.
                return new MibIFSingleton { Table = rows };
            }
            finally
            {
                FreeMibTable(table);
            }
        }

        private static byte[] ReadAddress(IntPtr address)
        {
            var bytes = new byte[AddressSize];
            Marshal.Copy(address, bytes, 0, AddressSize);
            return bytes;
        }
    }
}
