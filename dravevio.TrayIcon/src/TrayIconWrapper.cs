/*
 * Wraps a Windows Forms notification-area icon that shows a title, tooltip, balloon tips and a
 * context menu, and forwards click, double-click and balloon clicks to caller-supplied actions.
 * The constructor builds the icon, sets its texts and wires its events to private handlers that
 * invoke the stored actions. The balloon-click action is per balloon: each balloon call resets it,
 * so only a callback passed with the latest balloon runs.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace dravevio.TrayIcon
{
    public class TrayIconWrapper
    {
        private NotifyIcon Icon { get; }
        private string Title { get; }

        public string ToolTip
        {
            get
            {
                var text = Icon?.Text;
                if (text == null) return null;
                // Strips the "Title - " prefix that the setter adds: with title "App" and tooltip
                // "Busy", the text "App - Busy" has length 10, greater than 6, so Substring(6)
                // gives "Busy"; the initial text "App" gives an empty string.
                return text.Length > Title.Length + 3 ? text.Substring(Title.Length + 3) : string.Empty;
            }

            set
            {
                if (Icon != null) Icon.Text = Title + " - " + value;
            }
        }

        public string BalloonTip
        {
            get
            {
                return Icon.BalloonTipText;
            }
            set
            {
                if (Icon != null) Icon.BalloonTipText = value;
            }
        }

        private Action OnClick { get; set; }
        private Action OnDoubleClick { get; set; }
        private Action OnBalloonTipClick { get; set; }

        public TrayIconWrapper(string title, string text,
            string iconPath, Action onClickAction, Action onDoubleClickAction = null)
        {
            Icon = new NotifyIcon();
            Icon.Icon = new Icon(iconPath);
            Title = title;
            // The tooltip starts as the bare title, with no " - " separator, until ToolTip is set.
            Icon.Text = title;
            Icon.BalloonTipTitle = title;
            Icon.BalloonTipText = text;

            Icon.ContextMenuStrip = new ContextMenuStrip();
            Icon.ContextMenuStrip.Width = 100;

            // Without a separate double-click action, a double-click runs the click action.
            if (onDoubleClickAction == null)
                onDoubleClickAction = onClickAction;

            OnClick = onClickAction;
            OnDoubleClick = onDoubleClickAction;

            Icon.Click += Icon_Click;
            Icon.DoubleClick += Icon_DoubleClick;
            Icon.BalloonTipClicked += Icon_BalloonTip_Click;
        }

        private void Icon_DoubleClick(object sender, EventArgs e)
        {
            OnDoubleClick?.Invoke();
        }

        private void Icon_Click(object sender, EventArgs e)
        {
            OnClick?.Invoke();
        }

        private void Icon_BalloonTip_Click(object sender, EventArgs e)
        {
            OnBalloonTipClick?.Invoke();
        }

        public void Show()
        {
            Icon.Visible = true;
        }

        public void Hide()
        {
            Icon.Visible = false;
        }

        public void ShowBalloonTip(int timeout)
        {
            // The balloon needs a visible icon, so the icon is shown first if hidden.
            if (!Icon.Visible)
                Show();

            Icon.ShowBalloonTip(timeout);
            // Clears any earlier balloon callback so that clicking this balloon runs nothing.
            OnBalloonTipClick = null;
        }

        public void ShowBalloonTip(int timeout, Action onClick)
        {
            ShowBalloonTip(timeout);
            // Must follow the call above, which clears the callback, so that this balloon's click
            // runs onClick.
            OnBalloonTipClick = onClick;
        }

        public void AddContextMenuEntry(string text, EventHandler onClick)
        {
            var button = new ToolStripButton();
            button.Text = text;
            button.Click += onClick;
            // Each call appends a new button, so repeated texts give duplicate entries.
            Icon.ContextMenuStrip.Items.Add(button);
        }
    }
}
