/*
 * Runs the viewer's connection against a real local server, one per test, over HTTP. The
 * constructor builds a temporary folder tree, starts a server on a free port in a background task,
 * and points SKYDRIVE_URL at it. SkyDriveConnection reads that variable when constructed, so it
 * must be set before any connection exists.
 */
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading.Tasks;
using SkyDriveServer;
using Xunit;

namespace SkyDriveSimpleViewer.Tests
{
	/// <summary>
	/// The viewer's connection against the stand-in server, on a temporary tree.
	/// </summary>
	public class SkyDriveConnectionTests
	{
		private string _Drive = Directory.CreateTempSubdirectory().FullName;
		private string _Url = "http://localhost:" + FreePort() + "/";

		public SkyDriveConnectionTests()
		{
			Directory.CreateDirectory(Path.Combine(_Drive, "Documents", "Old"));
			File.WriteAllText(Path.Combine(_Drive, "Documents", "to do.txt"), "");
			Directory.CreateDirectory(Path.Combine(_Drive, "My Pictures"));
			File.WriteAllText(Path.Combine(_Drive, "top.txt"), "");
			Server server = new Server(_Drive, "alice", "secret", _Url);
			Task.Run(server.Run);
			Environment.SetEnvironmentVariable("SKYDRIVE_URL", _Url);
		}

		/// <summary>
		/// Binding port 0 makes the system pick an unused port; the listener is stopped so the
		/// server can take it.
		/// </summary>
		private static int FreePort()
		{
			TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
			listener.Start();
			int port = ((IPEndPoint)listener.LocalEndpoint).Port;
			listener.Stop();
			return port;
		}

		[Fact]
		public void LoginListsTheFoldersAtTheTop()
		{
			SkyDriveFolder[] folders = new SkyDriveConnection("alice", "secret").GetDavFolders();

			// "top.txt" is absent because GetDavFolders keeps only collections.
			Assert.Equal(new[] { "Documents", "My Pictures" }, folders.Select(f => f.ToString()).OrderBy(n => n));
			// The server escapes names in hrefs, so the space comes back as %20 in the absolute
			// URL.
			Assert.Equal(_Url + "alice/My%20Pictures/", folders.Single(f => f.Name == "My Pictures").WebDAVUrl);
		}

		[Fact]
		public void LoginFailsWithItsReason()
		{
			PassportException wrong = Assert.Throws<PassportException>(() => new SkyDriveConnection("alice", "wrong").GetDavFolders());
			Assert.Equal(PassportException.Reason.WrongUsernameOrPassword, wrong.Why);

			// Nothing listens on this fresh port, so the WebException has no response and maps to
			// LoginFailed.
			Environment.SetEnvironmentVariable("SKYDRIVE_URL", "http://localhost:" + FreePort() + "/");
			PassportException noServer = Assert.Throws<PassportException>(() => new SkyDriveConnection("alice", "secret").GetDavFolders());
			Assert.NotEqual(PassportException.Reason.WrongUsernameOrPassword, noServer.Why);
		}

		[Fact]
		public void FolderContentListsFilesAndSubfolders()
		{
			SkyDriveConnection connection = new SkyDriveConnection("alice", "secret");
			SkyDriveFolder documents = connection.GetDavFolders().Single(f => f.Name == "Documents");

			SkyDriveItem[] items = connection.GetDavFolderContent(documents);

			Assert.Equal(new[] { "Old", "to do.txt" }, items.Select(i => i.ToString()).OrderBy(n => n));
			Directory.Delete(Path.Combine(_Drive, "Documents"), true);
			// The server now answers 404, and only Login maps WebException to PassportException,
			// so the raw WebException surfaces.
			Assert.Throws<WebException>(() => connection.GetDavFolderContent(documents));
		}
	}
}
