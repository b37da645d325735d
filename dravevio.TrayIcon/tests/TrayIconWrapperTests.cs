/*
 * Checks TrayIconWrapper as the main window builds it: the tooltip reads back only the status
 * text, and an icon given by absolute path loads whatever the working folder is. Each test hides
 * its icon before ending.
 */
using System;
using System.IO;
using Xunit;

namespace dravevio.TrayIcon.Tests
{
    public class TrayIconWrapperTests
    {
        [Fact]
        public void ToolTip_ReadsBackTheStatusWithoutTheTitle()
        {
            // Created as MainWindow creates it; the tooltip is shown as "dravevio.io - <status>".
            var tray = new TrayIconWrapper("dravevio.io", "", "Resources/favicon_32x32.ico", null, () => { });
            try
            {
                // The status argument was empty, so the tooltip starts as an empty string.
                Assert.Equal(string.Empty, tray.ToolTip);
                tray.ToolTip = "Receiving Game Data";
                Assert.Equal("Receiving Game Data", tray.ToolTip);
            }
            finally
            {
                // Under Mono a NotifyIcon left visible keeps the process from ending.
                tray.Hide();
            }
        }

        [Fact]
        public void Icon_LoadsFromThePathGiven_WhateverTheWorkingFolder()
        {
            var icon = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Resources", "favicon_32x32.ico");
            var workingFolder = Directory.GetCurrentDirectory();
            // Moving to the temp folder makes any lookup relative to the working folder fail.
            Directory.SetCurrentDirectory(Path.GetTempPath());
            try
            {
                // The test passes if construction does not throw.
                new TrayIconWrapper("dravevio.io", "", icon, null).Hide();
            }
            finally
            {
                // The working folder is process-wide, so it is restored for the tests that follow.
                Directory.SetCurrentDirectory(workingFolder);
            }
        }
    }
}
