/*
 * Main window that logs in to SkyDrive over WebDAV, lists the account's folders, and shows the
 * items of a selected folder. Each network call runs on a thread-pool worker, which hands its
 * result or error text back to the UI thread through Dispatcher.Invoke before any control is
 * touched. Logging in must come first, because it creates the shared connection that folder
 * fetches reuse. The window icon is read from an embedded PNG resource.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Reflection;
using System.Threading;
using System.IO;
using System.Windows.Media.Imaging;
using System.Windows.Threading;

namespace SkyDriveSimpleViewer
{
	/// <summary>
	/// Interaction logic for MainWindow.xaml
	/// </summary>
	public partial class MainWindow : Window
	{
		/// <summary>
		/// Null until the first login, then replaced on each login; the worker threads read it.
		/// </summary>
		private SkyDriveConnection _SkyDrive;

		public MainWindow()
		{
			InitializeComponent();
			_SkyDrive = null;

			Stream stream = Assembly.GetExecutingAssembly().
				GetManifestResourceStream(
					"SkyDriveSimpleViewer.Properties.SkyDrive.png");
			BitmapDecoder decoder = BitmapDecoder.Create(stream,
				BitmapCreateOptions.None, BitmapCacheOption.OnLoad);
			// BitmapCacheOption.OnLoad reads the whole image in Create, so the stream can be
			// closed before Frames is taken.
			stream.Close();
			this.Icon = decoder.Frames[0];
		}

		private void OnWindowLoaded(object sender, RoutedEventArgs e)
        {
			UserName.Focus();
		}

		private void ShowMessage(string msg)
        {
			// Both styles are looked up on every call, so a later normal message clears the look
			// of an earlier error.
			Message.Style = (Style)this.FindResource("Header");
			Message.Content = msg;
		}

		private void ShowError(string msg)
		{
			Message.Style = (Style)this.FindResource("HeaderWhenError");
			Message.Content = msg;
		}

		/// <summary>
		/// The lists from any earlier login are hidden before the new connection replaces the old
		/// one.
		/// </summary>
		private void OnLoginButton(object sender, RoutedEventArgs e)
        {
			// Hide other things
			FolderList.Visibility = Visibility.Hidden;
			WebDAVUrlPanel.Visibility = Visibility.Hidden;
			ItemList.Visibility = Visibility.Hidden;

			// Prepare the WebDAV connection
			_SkyDrive = new SkyDriveConnection(
				UserName.Text,
				Password.Password);
			ShowMessage("Trying to login and fetch folders. Please wait...");

			// Do login in another thread
			ThreadPool.QueueUserWorkItem((state) =>
				{
					DoLogin();
				});
		}

		private void DoLogin()
        {
			string errorMsg = null;

			try
            {
				SkyDriveFolder[] folders = _SkyDrive.GetDavFolders();

				// Continue in UI thread
				this.Dispatcher.Invoke(
					DispatcherPriority.Normal,
					new Action<SkyDriveFolder[]>(AfterLogin),
					folders);
			}
			catch (PassportException ex)
            {
				// Wrong credentials get a fixed text; any other passport failure shows the
				// exception's own message.
				if (ex.Why == PassportException.Reason.WrongUsernameOrPassword)
                    errorMsg = "Wrong user name or password";
				else
					errorMsg = ex.Message;
            }
			catch (Exception ex)
            {
				errorMsg = "An error occured: " + ex.Message;
            }

			// Still in the thread, display any errors
			if (errorMsg != null)
            {
				this.Dispatcher.Invoke(
					DispatcherPriority.Normal,
					new Action<string>(ShowError),
					errorMsg);
			}
		}

		/// <summary>
		/// Runs on the UI thread, so it may set ItemsSource directly.
		/// </summary>
		private void AfterLogin(SkyDriveFolder[] folders)
        {
			// Show all folders
			FolderList.Visibility = Visibility.Visible;
			FolderList.ItemsSource = folders;

			// UI
			ShowMessage(
				string.Format(
					"You have {0} folders in SkyDrive",
					folders.Length));
		}

		private void OnFolderSelected(object sender, SelectionChangedEventArgs e)
        {
			// An index of -1 means nothing is selected, so there is nothing to fetch.
			if (FolderList.SelectedIndex < 0)
				return;

			SkyDriveFolder folder = (SkyDriveFolder)FolderList.SelectedItem;

			// Hide other lists
			WebDAVUrlPanel.Visibility = Visibility.Visible;
			WebDAVUrl.Text = folder.WebDAVUrl;
			ItemList.Visibility = Visibility.Hidden;

			// UI
			ShowMessage(
				"Fetch contents of folder. Please wait...");

			// Fetch in another thread
			ThreadPool.QueueUserWorkItem((state) =>
				{
					// The folder is passed in as the work item's state, so the worker uses the
					// folder read at selection time.
					DoFolderSelected((SkyDriveFolder)state);
				},
				folder);
		}

		private void DoFolderSelected(SkyDriveFolder folder)
        {
			string errorMsg = null;

			try
			{
				// The result array is cast to object when passed to Invoke; otherwise C# could
				// treat it as the params array and pass each item as a separate argument.
				SkyDriveItem[] items = _SkyDrive.GetDavFolderContent(folder);

				// Continue in UI thread
				this.Dispatcher.Invoke(
					DispatcherPriority.Normal,
					new Action<SkyDriveFolder, SkyDriveItem[]>(
						AfterFolderSelected),
					folder,
					(object)items);
			}
			catch (Exception e)
            {
				errorMsg = e.Message;
            }

			// Still in the thread, display any errors
			if (errorMsg != null)
			{
				this.Dispatcher.Invoke(
					DispatcherPriority.Normal,
					new Action<string>(ShowError),
					errorMsg);
			}
		}

		private void AfterFolderSelected(SkyDriveFolder folder,
			SkyDriveItem[] items)
        {
			// Show all items
			ItemList.Visibility = Visibility.Visible;
			ItemList.ItemsSource = items;

			// UI
			ShowMessage(
				string.Format(
					"This folder has {0} items in it",
					items.Length));
		}
	}
}
