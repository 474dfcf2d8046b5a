/*
 * Runs the library against this machine's network cards that have 6-byte addresses, with the first
 * argument choosing what to do. With no argument it prints each card's current address, the
 * permanent address looked up from that address, and whether MatchMac ties the address to its
 * card. "match MAC" compares the given MAC with every card through both the card and the string
 * overloads of MatchMac. "configure" and "remove" set up or delete the WER dump settings. The exit
 * code is 0 when a mode ran and 1 on a usage error.
 */
using System;
using System.Diagnostics;
using System.Linq;
using System.Net.NetworkInformation;

namespace XenGuestLib.Example
{
    /// <summary>
    /// Calls the library as a caller would: lists the network cards with their permanent MACs,
    /// matches a MAC with each card, or configures or removes the WER dump settings.
    /// </summary>
    internal static class Program
    {
        private static int Main(string[] args)
        {
            // Cards with any other address length are left out, so every later call is given a
            // 6-byte MAC.
            var cards = NetworkInterface.GetAllNetworkInterfaces().Where(nic => nic.GetPhysicalAddress().GetAddressBytes().Length == 6);
            var mode = args.Length > 0 ? args[0] : "";
            if (mode == "")
            {
                foreach (var nic in cards)
                {
                    var address = NicUtils.MacString(nic.GetPhysicalAddress());
                    // An empty array from this lookup is printed as "none".
                    var permanent = NicUtils.GetPermanentMacFromSoftMac(address);
                    Console.WriteLine("{0}: address {1}, permanent {2}, MatchMac(address, card) {3}", nic.Name, address,
                        permanent.Length == 0 ? "none" : NicUtils.MacString(permanent), NicUtils.MatchMac(address, nic));
                }
            }
            else if (mode == "match" && args.Length == 2)
            {
                foreach (var nic in cards)
                {
                    var address = NicUtils.MacString(nic.GetPhysicalAddress());
                    Console.WriteLine("{0}: MatchMac(MAC, card) {1}, MatchMac(MAC, \"{2}\") {3}", nic.Name,
                        NicUtils.MatchMac(args[1], nic), address, NicUtils.MatchMac(args[1], address));
                }
            }
            else if (mode == "configure" || mode == "remove")
            {
                // Sends any Trace output from the configure or remove call to the console.
                Trace.Listeners.Add(new ConsoleTraceListener());
                if (mode == "configure") WerDumpsConfig.ConfigureWerDumps();
                else WerDumpsConfig.RemoveWerDumps();
            }
            else
            {
                Console.Error.WriteLine("usage: XenGuestLib.Example.exe [match MAC | configure | remove]");
                return 1;
            }
            return 0;
        }
    }
}
