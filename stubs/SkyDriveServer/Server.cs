// Stand-in for the SkyDrive service (its sign-in and its storage), which can't be had here.
// It serves one user's real folder: POST /login hands out tickets, PROPFIND lists a folder.
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.IO;
using System.Net;
using System.Text;
using System.Web;
using System.Xml.Linq;

namespace SkyDriveServer
{
	/// <summary>
	/// Serves a folder as the SkyDrive of one user.
	/// </summary>
	public class Server
	{
		private static readonly XNamespace DAV = "DAV:";

		private string _Folder;
		private string _User;
		private string _Password;
		private HashSet<string> _Tickets = new HashSet<string>();
		private HttpListener _Listener = new HttpListener();

		/// <summary>
		/// Usage: SkyDriveServer folder user password [url, default http://localhost:8080/]
		/// </summary>
		public static void Main(string[] args)
		{
			string url = args.Length > 3 ? args[3] : "http://localhost:8080/";
			Server server = new Server(args[0], args[1], args[2], url);
			Console.WriteLine("Serving " + args[0] + " at " + url);
			server.Run();
		}

		public Server(string folder, string user, string password, string url)
		{
			_Folder = folder;
			_User = user;
			_Password = password;
			_Listener.Prefixes.Add(url);
			_Listener.Start();
		}

		/// <summary>
		/// Answers requests one at a time, for good.
		/// </summary>
		public void Run()
		{
			while (true)
			{
				HttpListenerContext context = _Listener.GetContext();
				HttpListenerRequest request = context.Request;
				HttpListenerResponse response = context.Response;
				string body = "";
				if (request.HttpMethod == "POST" && request.Url.AbsolutePath == "/login")
				{
					NameValueCollection form = HttpUtility.ParseQueryString(new StreamReader(request.InputStream).ReadToEnd());
					if (form["login"] == _User && form["passwd"] == _Password)
					{
						body = Guid.NewGuid().ToString("N");
						_Tickets.Add("Passport " + body);
					}
					else
						response.StatusCode = 401;
				}
				else if (request.HttpMethod != "PROPFIND")
					response.StatusCode = 405;
				else if (!_Tickets.Contains(request.Headers["Authorization"] ?? ""))
					response.StatusCode = 401;
				else
				{
					string path = request.Url.AbsolutePath;
					string prefix = "/" + Uri.EscapeDataString(_User) + "/";
					string dir = path.StartsWith(prefix) ? Path.Combine(_Folder, Uri.UnescapeDataString(path.Substring(prefix.Length))) : null;
					if (dir == null || !Directory.Exists(dir))
						response.StatusCode = 404;
					else
					{
						// The folder itself first, then each subfolder and file in it
						XElement list = new XElement(DAV + "multistatus", Entry(path, Path.GetFileName(Path.TrimEndingDirectorySeparator(dir)), true));
						foreach (string sub in Directory.GetDirectories(dir))
							list.Add(Entry(path + Uri.EscapeDataString(Path.GetFileName(sub)) + "/", Path.GetFileName(sub), true));
						foreach (string file in Directory.GetFiles(dir))
							list.Add(Entry(path + Uri.EscapeDataString(Path.GetFileName(file)), Path.GetFileName(file), false));
						response.StatusCode = 207;
						response.ContentType = "application/xml; charset=utf-8";
						body = list.ToString();
					}
				}
				byte[] bytes = Encoding.UTF8.GetBytes(body);
				response.OutputStream.Write(bytes, 0, bytes.Length);
				response.Close();
			}
		}

		private static XElement Entry(string href, string name, bool collection)
		{
			return new XElement(DAV + "response",
				new XElement(DAV + "href", href),
				new XElement(DAV + "propstat",
					new XElement(DAV + "prop",
						new XElement(DAV + "displayname", name),
						new XElement(DAV + "resourcetype", collection ? new XElement(DAV + "collection") : null)),
					new XElement(DAV + "status", "HTTP/1.1 200 OK")));
		}
	}
}
