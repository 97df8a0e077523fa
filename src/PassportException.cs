using System;

namespace SkyDriveSimpleViewer
{
	/// <summary>
	/// Thrown when the login to SkyDrive fails.
	/// </summary>
	public class PassportException : Exception
	{
		/// <summary>
		/// Why the login failed.
		/// </summary>
		public enum Reason
		{
			WrongUsernameOrPassword,
			LoginFailed
		}

		public PassportException(Reason why, string message)
			: base(message)
		{
			Why = why;
		}

		public Reason Why { get; }
	}
}
