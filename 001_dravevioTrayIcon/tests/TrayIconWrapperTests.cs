using System;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using Xunit;

namespace dravevio.TrayIcon.Tests
{
    public class TrayIconWrapperTests
    {
        /// <summary>
        /// Raises one of the NotifyIcon's events as a user's click on the tray would.
        /// </summary>
        private static void Raise(NotifyIcon icon, string eventName)
        {
            typeof(NotifyIcon).GetMethod("On" + eventName, BindingFlags.NonPublic | BindingFlags.Instance, null, new[] { typeof(EventArgs) }, null)
                .Invoke(icon, new object[] { EventArgs.Empty });
        }

        [Fact]
        public void TrayIcon_ShowsStatus_RunsItsActionsAndMenuEntries()
        {
            int clicks = 0, doubleClicks = 0, balloonClicks = 0, menuClicks = 0;
            var tray = new TrayIconWrapper("dravevio.io", "Starting", "ignored.ico", () => clicks++, () => doubleClicks++);
            var icon = (NotifyIcon)typeof(TrayIconWrapper).GetProperty("Icon", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(tray);
            try
            {
                tray.Show();
                Assert.True(icon.Visible);
                Assert.Equal(string.Empty, tray.ToolTip);
                tray.ToolTip = "Receiving Game Data";
                Assert.Equal("dravevio.io - Receiving Game Data", icon.Text);
                Assert.Equal("Receiving Game Data", tray.ToolTip);

                Raise(icon, "Click");
                Raise(icon, "DoubleClick");
                Assert.Equal(1, clicks);
                Assert.Equal(1, doubleClicks);

                tray.BalloonTip = "Running in background";
                tray.ShowBalloonTip(5, () => balloonClicks++);
                Raise(icon, "BalloonTipClicked");
                tray.ShowBalloonTip(5);
                Raise(icon, "BalloonTipClicked");
                Assert.Equal(1, balloonClicks);
                Assert.Equal("Running in background", icon.BalloonTipText);

                tray.AddContextMenuEntry("Restore", (s, e) => menuClicks++);
                var entry = Assert.Single(icon.ContextMenuStrip.Items.Cast<ToolStripItem>());
                Assert.Equal("Restore", entry.Text);
                entry.PerformClick();
                Assert.Equal(1, menuClicks);
            }
            finally
            {
                tray.Hide();
                Assert.False(icon.Visible);
            }
        }

        [Fact]
        public void DoubleClick_RunsTheClickActionWhenNoneIsGiven()
        {
            int clicks = 0;
            var tray = new TrayIconWrapper("dravevio.io", "", "ignored.ico", () => clicks++);
            var icon = (NotifyIcon)typeof(TrayIconWrapper).GetProperty("Icon", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(tray);
            Raise(icon, "DoubleClick");
            Assert.Equal(1, clicks);
            tray.Hide();
        }
    }
}
