using System;
using System.Linq;
using System.Net.NetworkInformation;

namespace XenGuestLib
{
    public static class NicUtils
    {
        /// <summary>
        /// Matches mac with nic, taking into account that permanent macs can bee hidden by the 
        /// Intel ANS driver, by a virtual nic driver setting its own physical mac.
        /// </summary>
        public static bool MatchMac(string mac, NetworkInterface nic)
        {
            // GetPhysicalAddress may report a soft MAC set by a driver, so the permanent address
            // is looked up from it and preferred when one is found.
            var nicMacArray = nic.GetPhysicalAddress().GetAddressBytes();
            var permArray = GetPermanentMacFromSoftMac(nicMacArray);
            // GetPermanentMacFromSoftMac returns an empty array when it finds no permanent MAC;
            // the nic's own address is then used.
            if(permArray.Length == 0)
            {
                permArray = nicMacArray;
            }
            
            return MatchByteArray(GetByteArrayFromMacString(mac), permArray);
        }

        public static bool MatchMac(string permMac, string softMac)
        {
            // Empty or null input on either side never matches, rather than reaching
            // PhysicalAddress.Parse.
            if(string.IsNullOrEmpty(permMac) || string.IsNullOrEmpty(softMac)) return false;
            var permMacFromSoftMac = GetPermanentMacFromSoftMac(softMac);
            var permMacBytes = GetByteArrayFromMacString(permMac);
            return MatchByteArray(permMacFromSoftMac, permMacBytes);
        }

        /// <summary>
        /// Input mac and get the permanent mac from win API. This method is provided to get around the milicious design
        /// of hiding a permanent mac by setting the physical mac by the Miniport driver assigned to the nic. 
        /// </summary>
        public static byte[] GetPermanentMacFromSoftMac(string mac)
        {
            return GetPermanentMacFromSoftMac(GetByteArrayFromMacString(mac));
        }

        public static byte[] GetPermanentMacFromSoftMac(byte[] softMacBytes)
        {
            // Rows are matched on their first six bytes only; with duplicate soft MACs the first
            // matching row wins.
            var interfaces = MibIFSingleton.GetMIB2Interface().Table.Where(mibIfRow => MatchByteArray(softMacBytes, mibIfRow.PhysicalAddress)).ToArray();
            try
            {
                if (interfaces == null || interfaces.Length == 0) return new byte[0];
                // Only 6-byte hardware addresses yield a permanent MAC; any other length gives an
                // empty array, as does no match.
                return interfaces[0].PhysicalAddressLength == 6 ? interfaces[0].PermanentPhysicalAddress : new byte[0];
            } catch(Exception)
            {
                return new byte[0];
            }
          
        }


        /// <summary>
        /// Truncates in place to at most length bytes; a shorter array is left as is, so 4 bytes
        /// against 6 then compare unequal.
        /// </summary>
        public static void FormatArray(ref byte[] arr, int length)
        {
            if (arr.Length <= length) return;
            var array = new byte[length];
            Array.Copy(arr, 0, array, 0, length);
            arr = array;
        }

        /// <summary>
        /// Compares only the leading length bytes, so 8-byte table entries can match a 6-byte MAC.
        /// </summary>
        public static bool MatchByteArray(byte[] bytes1, byte[] bytes2, int length = 6)
        {
            if(bytes1 == null || bytes2 == null) return false;
            FormatArray(ref bytes1, length);
            FormatArray(ref bytes2, length);
            return bytes1.SequenceEqual(bytes2);
        }

        /// <summary>
        /// Takes a mac string of the form XX-XX-XX-XX-XX-XX and returns a byte array representation
        /// </summary>
        public static byte[] GetByteArrayFromMacString(string macStr)
        {
            if (macStr == null) return new byte[0];
            // Colons become hyphens and the text is upper-cased so "aa:bb:cc:dd:ee:ff" parses as
            // "AA-BB-CC-DD-EE-FF".
            return PhysicalAddress.Parse(macStr.Replace(':', '-').ToUpper()).GetAddressBytes();
        }

        public static string MacString(PhysicalAddress pa)
        {
            return MacString(pa.GetAddressBytes());
        }

        public static string MacString(byte[] mac)
        {
            // Reads exactly six bytes, so a shorter array throws; output is lower-case and
            // colon-separated, e.g. "00:16:3e:01:02:03".
            return string.Format("{0:X2}:{1:X2}:{2:X2}:{3:X2}:{4:X2}:{5:X2}", mac[0], mac[1], mac[2], mac[3], mac[4], mac[5]).ToLower();
        }


    }

}
