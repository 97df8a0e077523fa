using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Text;
using System.Xml;

namespace SkyDriveSimpleViewer
{
	/// <summary>
	/// One user's connection to SkyDrive: logs in, then lists folders over WebDAV.
	/// </summary>
	public class SkyDriveConnection
	{
		private const string DAV = "DAV:";

		private string _UserName;
		private string _Password;
		private Uri _Server;
		private string _Ticket;

		public SkyDriveConnection(string userName, string password)
		{
			_UserName = userName;
			_Password = password;
			// SKYDRIVE_URL points the viewer at a server; the default is the stand-in's address
			_Server = new Uri(Environment.GetEnvironmentVariable("SKYDRIVE_URL") ?? "http://localhost:8080/");
		}

		/// <summary>
		/// The folders at the top of the user's SkyDrive.
		/// </summary>
		public SkyDriveFolder[] GetDavFolders()
		{
			Uri url = new Uri(_Server, Uri.EscapeDataString(_UserName) + "/");
			List<SkyDriveFolder> folders = new List<SkyDriveFolder>();
			foreach (XmlElement entry in Propfind(url))
			{
				// Files at the top are left out
				if (entry.GetElementsByTagName("collection", DAV).Count > 0)
					folders.Add(new SkyDriveFolder(Name(entry), new Uri(url, entry["href", DAV].InnerText).AbsoluteUri));
			}
			return folders.ToArray();
		}

		/// <summary>
		/// The files and subfolders in a folder.
		/// </summary>
		public SkyDriveItem[] GetDavFolderContent(SkyDriveFolder folder)
		{
			List<SkyDriveItem> items = new List<SkyDriveItem>();
			foreach (XmlElement entry in Propfind(new Uri(folder.WebDAVUrl)))
				items.Add(new SkyDriveItem(Name(entry)));
			return items.ToArray();
		}

		private static string Name(XmlElement entry)
		{
			return entry.GetElementsByTagName("displayname", DAV)[0].InnerText;
		}

		/// <summary>
		/// Lists a folder with PROPFIND, logging in first if need be: a response for each
		/// thing in it, the folder itself left out.
		/// </summary>
		private List<XmlElement> Propfind(Uri url)
		{
			if (_Ticket == null)
				Login();

			HttpWebRequest request = (HttpWebRequest)WebRequest.Create(url);
			request.Method = "PROPFIND";
			request.Headers.Add("Depth", "1");
			request.Headers.Add("Authorization", "Passport " + _Ticket);
			XmlDocument doc = new XmlDocument();
			using (WebResponse response = request.GetResponse())
				doc.Load(response.GetResponseStream());

			List<XmlElement> entries = new List<XmlElement>();
			foreach (XmlElement entry in doc.GetElementsByTagName("response", DAV))
			{
				if (new Uri(url, entry["href", DAV].InnerText) != url)
					entries.Add(entry);
			}
			return entries;
		}

		/// <summary>
		/// Posts the user name and password and keeps the ticket that the server answers with.
		/// </summary>
		private void Login()
		{
			try
			{
				HttpWebRequest request = (HttpWebRequest)WebRequest.Create(new Uri(_Server, "login"));
				request.Method = "POST";
				request.ContentType = "application/x-www-form-urlencoded";
				byte[] form = Encoding.UTF8.GetBytes(
					"login=" + Uri.EscapeDataString(_UserName) +
					"&passwd=" + Uri.EscapeDataString(_Password));
				using (Stream body = request.GetRequestStream())
					body.Write(form, 0, form.Length);
				using (WebResponse response = request.GetResponse())
				using (StreamReader reader = new StreamReader(response.GetResponseStream()))
					_Ticket = reader.ReadToEnd();
			}
			catch (WebException ex)
			{
				HttpWebResponse response = ex.Response as HttpWebResponse;
				if (response != null && response.StatusCode == HttpStatusCode.Unauthorized)
					throw new PassportException(PassportException.Reason.WrongUsernameOrPassword, ex.Message);
				throw new PassportException(PassportException.Reason.LoginFailed, ex.Message);
			}
		}
	}
}
