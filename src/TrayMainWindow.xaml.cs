/*
 * Runs a tray icon with a context menu for a local signing service while the WPF window itself
 * stays hidden. The constructor builds the icon before starting the controller, so a startup
 * failure can be reported as a balloon. Every message goes through ShowToolTipInfo or
 * ShowToolTipError, which record it in currentStatusText so the menu item and a double-click can
 * replay it. Closing the window stops the controller's services and removes the icon.
 */
using System;
using System.Windows;
using System.Windows.Forms;
using Lantevan.LocalSignTray.Properties;
using MenuItem = System.Windows.Forms.MenuItem;

namespace Lantevan.LocalSignTray
{
	public partial class TrayMainWindow : Window
	{
		/// <summary>
		/// Balloon timeout in milliseconds for errors, so they stay up longer than info messages.
		/// </summary>
		private const int ErrorTooltipTimeout = 30000;
		private const int TooltipTimeout = 10;
		private TrayMainController controller;
		/// <summary>
		/// Last message shown, replayed by ShowLastToolTip; starts as the Working text.
		/// </summary>
		private string currentStatusText;
		/// <summary>
		/// Set while a selection call is running, so a second click brings that dialog forward
		/// instead of starting another selection.
		/// </summary>
		private bool isSelectDefaultCertificateInUse;
		private NotifyIcon notifyIcon;

		public TrayMainWindow()
		{
			InitializeComponent();
			// Created before InitController because its failure is reported through notifyIcon.
			InitNotifyIcon();

			Hide();
			InitController();
		}

		private void InitController()
		{
			try
			{
				controller = new TrayMainController();
				controller.StartServices();
			}
			catch (Exception e)
			{
				// Caught rather than rethrown, so the tray stays up with the error as its status
				// text.
				ShowToolTipError(e.Message);
			}
		}

		private void InitNotifyIcon()
		{
			currentStatusText = Properties.Resources.Working;
			this.notifyIcon = new NotifyIcon
			{
				Text = Properties.Resources.LocalSignServiceName,
				Icon = new System.Drawing.Icon(Lantevan.Lss.UI.Properties.Resources.LocalSignService, SystemInformation.SmallIconSize),
				ContextMenu = new ContextMenu()
			};

			var showTooltipItem = new MenuItem
			{
				Text = Properties.Resources.ShowLastToolTip,
				Index = 0,
				DefaultItem = true
			};
			showTooltipItem.Click += OnShowLastToolTip;
			this.notifyIcon.ContextMenu.MenuItems.Add(showTooltipItem);

			// A "-" text renders as a separator line in a WinForms menu.
			var delimiterItem = new MenuItem {Text = "-", Index = 1};
			this.notifyIcon.ContextMenu.MenuItems.Add(delimiterItem);

			var selectDefaultMenuItem = new MenuItem {Text = Properties.Resources.SelectDefaultCertificate, Index = 2};
			selectDefaultMenuItem.Click += OnSelectDefaultCertificate;
			this.notifyIcon.ContextMenu.MenuItems.Add(selectDefaultMenuItem);

			var resetDefaultMenuItem = new MenuItem {Text = Properties.Resources.ResetDefaultCertificate, Index = 3};
			resetDefaultMenuItem.Click += OnResetDefaultCertificate;
			this.notifyIcon.ContextMenu.MenuItems.Add(resetDefaultMenuItem);

			var delimiter2Item = new MenuItem {Text = "-", Index = 4};
			this.notifyIcon.ContextMenu.MenuItems.Add(delimiter2Item);

			var exitMenuItem = new MenuItem {Text = Properties.Resources.Exit, Index = 5};
			exitMenuItem.Click += OnExit;
			this.notifyIcon.ContextMenu.MenuItems.Add(exitMenuItem);

			this.notifyIcon.DoubleClick += NotifyIconDoubleClick;
			this.notifyIcon.Visible = true;

			ShowToolTipInfo(Properties.Resources.Working);
		}

		private void NotifyIconDoubleClick(object sender, EventArgs e)
		{
			ShowLastToolTip();
		}

		private void OnExit(object sender, EventArgs eventArgs)
		{
			Close();
		}

		private void OnResetDefaultCertificate(object sender, EventArgs eventArgs)
		{
			controller.ResetDefaultCertificate();
			ShowToolTipInfo(Properties.Resources.DefaultCertificateCleared);
		}

		private void OnSelectDefaultCertificate(object sender, EventArgs eventArgs)
		{
			if (isSelectDefaultCertificateInUse)
			{
				controller.TryActivateCertificateSelectionDialog();
			}
			else
			{
				isSelectDefaultCertificateInUse = true;
				try
				{
					// A balloon appears only when the controller reports a selection; false leaves
					// the status text unchanged.
					if (controller.SelectDefaultCertificate())
					{
						ShowToolTipInfo(Properties.Resources.DefaultCertificateSelected);
					}
				}
				finally
				{
					// Cleared even when selection throws; otherwise every later click would only
					// try to activate a dialog.
					isSelectDefaultCertificateInUse = false;
				}
			}
		}

		private void OnShowLastToolTip(object sender, EventArgs e)
		{
			ShowLastToolTip();
		}
		private void ShowLastToolTip()
		{
			// Replays with the short timeout and Info icon, even when the stored message was an
			// error.
			ShowToolTip(currentStatusText, TooltipTimeout);
		}
		private void ShowToolTip(string message, int timeout)
		{
			this.notifyIcon.ShowBalloonTip(timeout, Properties.Resources.LocalSignServiceName, message, ToolTipIcon.Info);
		}
		private void ShowToolTipError(string message)
		{
			currentStatusText = message;
			ShowToolTip(message, ErrorTooltipTimeout);
		}
		private void ShowToolTipInfo(string message)
		{
			currentStatusText = message;
			ShowToolTip(message, TooltipTimeout);
		}
		private void Window_Closed(object sender, EventArgs e)
		{
			controller.StopServices();

			// Hidden before Dispose so the icon leaves the tray.
			this.notifyIcon.Visible = false;
			this.notifyIcon.Dispose();
		}
	}
}
