/*
 * Sets up and removes Windows Error Reporting local crash dump settings for a fixed list of
 * executables. ConfigureWerDumps creates one shared dump folder under the machine-wide application
 * data directory, then writes a key per executable under HKLM holding the folder, count and dump
 * type. RemoveWerDumps deletes those per-executable keys. Both methods catch every exception and
 * only write it to Trace, so callers get no failure signal.
 */
using System;
using System.Diagnostics;
using System.IO;
using Microsoft.Win32;

namespace XenGuestLib
{
    public class WerDumpsConfig
    {
        private const string BaseRegPath = @"SOFTWARE\Microsoft\Windows\Windows Error Reporting\LocalDumps\";
        private static readonly string[] AppsName = {  "ManagementAgentUpdater.exe", "xendpriv.exe", "xenguestagent.exe", "xenstore.exe" };
        private const int DumpCount = 5;
        private const DumpTypes DumpType = DumpTypes.Mini;

        /// <summary>
        /// Declaration order fixes the numeric values Custom=0, Mini=1, Full=2, so reordering
        /// changes the DumpType value written to the registry.
        /// </summary>
        public enum DumpTypes { Custom, Mini, Full }

        public static void ConfigureWerDumps()
        {
            try
            {
                var commonAppData = Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData);
                var werDumpsPath = Path.Combine(commonAppData, "XenServer", "XenGuestAgentDumps");

                // CreateDirectory succeeds when the folder already exists, so repeated runs are
                // harmless.
                Directory.CreateDirectory(werDumpsPath);

                foreach (var appName in AppsName)
                {
                    var appRegPath = BaseRegPath + appName;

                    // CreateSubKey opens an existing key or creates it, so rerunning overwrites
                    // the three values rather than failing.
                    using (var regKey = Registry.LocalMachine.CreateSubKey(appRegPath))
                        if (regKey != null)
                        {
                            regKey.SetValue("DumpFolder", werDumpsPath, RegistryValueKind.String);
                            regKey.SetValue("DumpCount", DumpCount, RegistryValueKind.DWord);
                            regKey.SetValue("DumpType", DumpType, RegistryValueKind.DWord);                             
                        }
                    Trace.WriteLine(string.Format("WER dumps configured for {0} DumpType:{1} DumpCount:{2} at {3}", appName, DumpType, DumpCount, werDumpsPath));
                }
            }
            catch (Exception ex)
            {
                Trace.WriteLine("Error configuring WER dumps: " + ex.Message);
            }
        }

        public static void RemoveWerDumps()
        {
            try
            {
                foreach (var appName in AppsName)
                {
                    using (var regKey = Registry.LocalMachine.OpenSubKey(BaseRegPath, true))
                    {
                        // This tests whether LocalDumps has any subkeys at all, not this
                        // executable's key; because DeleteSubKeyTree is called with false, a
                        // missing key for this executable is skipped without an exception.
                        if (regKey != null && regKey.GetSubKeyNames().Length > 0)
                        {
                            regKey.DeleteSubKeyTree(appName, false);
                            Trace.WriteLine("WER LocalDumps configuration removed for " + appName);
                        }
                        else
                        {
                            Trace.WriteLine("No existing WER configuration found for " + appName);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Trace.WriteLine("Error removing WER dumps configuration: " + ex.Message);
            }
        }
    }
}
