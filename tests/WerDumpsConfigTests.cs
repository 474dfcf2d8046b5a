/*
 * Tests that ConfigureWerDumps creates the dump folder and writes the dump values under LocalDumps
 * for each of the four agent executables, and that RemoveWerDumps deletes those keys again. Both
 * tests write to HKEY_LOCAL_MACHINE, and each one ends by removing the keys it caused to be
 * written.
 */
using System;
using System.IO;
using Microsoft.Win32;
using Xunit;

namespace XenGuestLib.Tests
{
    public class WerDumpsConfigTests
    {
        private const string LocalDumps = @"SOFTWARE\Microsoft\Windows\Windows Error Reporting\LocalDumps\";
        private static readonly string[] Apps = { "ManagementAgentUpdater.exe", "xendpriv.exe", "xenguestagent.exe", "xenstore.exe" };

        [Fact]
        public void ConfigureWerDumpsCreatesTheFolderAndEachAppsKey()
        {
            // The folder is expected under the common application data folder, and its path is
            // also the DumpFolder value that each key must hold.
            var dumps = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "XenServer", "XenGuestAgentDumps");
            WerDumpsConfig.ConfigureWerDumps();
            Assert.True(Directory.Exists(dumps));
            foreach (var app in Apps)
            {
                using (var key = Registry.LocalMachine.OpenSubKey(LocalDumps + app))
                {
                    Assert.Equal(dumps, key.GetValue("DumpFolder"));
                    Assert.Equal(5, key.GetValue("DumpCount"));
                    Assert.Equal(1, key.GetValue("DumpType"));
                }
            }
            WerDumpsConfig.RemoveWerDumps();
        }

        [Fact]
        public void RemoveWerDumpsDeletesTheKeysAndThenFindsNone()
        {
            WerDumpsConfig.ConfigureWerDumps();
            WerDumpsConfig.RemoveWerDumps();
            foreach (var app in Apps)
            {
                Assert.Null(Registry.LocalMachine.OpenSubKey(LocalDumps + app));
            }
            // A second removal, after the keys are already gone, must finish without throwing.
            WerDumpsConfig.RemoveWerDumps();
        }
    }
}
