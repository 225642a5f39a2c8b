using System;
using System.IO;
using System.Runtime.InteropServices;

using ComponentPro.Net;
using Microsoft.Win32;

namespace FenvaTra
{
	/// <summary>
	///  The UploadManifests control: uploads files over SFTP with the login set by its host.
	///  With ClassInterfaceType.None, COM clients see only the members of IUploadManifests.
	/// </summary>
	[ClassInterface(ClassInterfaceType.None)]
	[Guid("C621BD83-3DE9-4B3D-AA6F-6AD09E6526BB")]
	[ComVisible(true)]
	[ProgId("FenvaTra.UploadManifests")]
	public class UploadManifests : IUploadManifests
	{
		// the production server ("host" or "host:port") is the value Host under this key;
		// in test mode TestHost takes its place
		private const string HostKey = @"HKEY_CURRENT_USER\Software\FenvaTra\UploadManifests";

		private readonly ValsaNorCreds _Creds = new ValsaNorCreds(SspiAuthenticationMethod.NTLM, string.Empty, string.Empty, string.Empty, string.Empty);

		// makes the Sftp of each run (its constructor checks the licence); tests hand out one made past the check
		internal Func<Sftp> NewSftp = () => new Sftp();

		public string Username { get { return _Creds.UserName; } set { _Creds.UserName = value; } }
		public string Password { get { return _Creds.Password; } set { _Creds.Password = value; } }
		public string LocalDirectory { get { return _LocalDirectory; } set { _LocalDirectory = value; } }
		private string _LocalDirectory = string.Empty;
		public string LocalFilename { get { return _LocalFilename; } set { _LocalFilename = value; } }
		private string _LocalFilename = string.Empty;
		public string RemoteFilename { get { return _RemoteFilename; } set { _RemoteFilename = value; } }
		private string _RemoteFilename = string.Empty;
		public bool IsTest { get { return _TestFlag; } set { _TestFlag = value; } }
		private bool _TestFlag = false;
		public string TestHost { get { return _TestHost; } set { _TestHost = value; } }
		private string _TestHost = string.Empty;
		public string Error { get { return _ErrorString; } }
		private string _ErrorString = string.Empty;
		public string UploadResult { get { return _UploadResult; } }
		private string _UploadResult = string.Empty;
		public string UploadedFileList { get { return _UploadedFileList; } }
		private string _UploadedFileList = string.Empty;
		public string ErrorFileList { get { return _ErrorFileList; } }
		private string _ErrorFileList = string.Empty;
		public string TransactionLog { get { return _TransactionLog; } }
		private string _TransactionLog = string.Empty;
		public bool FailOnAnyError { get { return _FailOnAnyError; } set { _FailOnAnyError = value; } }
		private bool _FailOnAnyError = false;
		public bool HasError { get { return _HasError; } }
		private bool _HasError = false;
		public bool HasPasswordChanged { get { return _HasPasswordChanged; } }
		private bool _HasPasswordChanged = false;

		// uploads LocalDirectory/LocalFilename as RemoteFilename
		public bool UploadFile()
		{
			return Run("UploadFile", () => new[] { _LocalFilename }, _RemoteFilename) == 1;
		}

		// uploads each file of LocalDirectory whose name contains the Username (in any case)
		// under its own name; gives how many went up
		public int UploadAllFiles()
		{
			return Run("UploadAllFiles", () =>
			{
				string[] names = Array.FindAll(Array.ConvertAll(Directory.GetFiles(_LocalDirectory), Path.GetFileName),
					name => name.IndexOf(_Creds.UserName, StringComparison.OrdinalIgnoreCase) >= 0);
				Array.Sort(names, StringComparer.Ordinal);
				return names;
			}, null);
		}

		// one login for the files; each one's result goes into the lists, and a failed file
		// stops the rest when FailOnAnyError is set
		private int Run(string method, Func<string[]> files, string remoteFilename)
		{
			_HasError = _HasPasswordChanged = false;
			_ErrorString = _UploadResult = _UploadedFileList = _ErrorFileList = string.Empty;
			_TransactionLog = "SERVICE-->    FenvaTra.UploadManifests." + method + Environment.NewLine;
			string[] names = new string[0];
			int uploaded = 0;
			try
			{
				Log("INFO", _TestFlag ? "TEST MODE ENABLED." : "PRODUCTION MODE ENABLED.");
				_Creds.Server = _TestFlag ? _TestHost : Registry.GetValue(HostKey, "Host", null) as string;
				if (string.IsNullOrEmpty(_Creds.Server))
					throw new InvalidOperationException(_TestFlag ? "TestHost is not set." : "The value Host under " + HostKey + " is not set.");
				names = files();
				using (Sftp sftp = NewSftp())
				{
					sftp.HostKeyVerifying += (s, e) => { Log("INFO", "Host key: " + e.HostKey); e.Accept = true; };
					sftp.PasswordChangeRequest += (s, e) => _HasPasswordChanged = true;
					string[] server = _Creds.Server.Split(':');
					Log("CONNECT", "Connecting to " + _Creds.Server + " as " + _Creds.UserName + "...");
					sftp.Connect(server[0], server.Length > 1 ? int.Parse(server[1]) : Sftp.DefaultPort);
					sftp.Authenticate(_Creds.UserName, _Creds.Password);
					foreach (string name in names)
					{
						try
						{
							long length = sftp.UploadFile(Path.Combine(_LocalDirectory, name), remoteFilename ?? name);
							uploaded++;
							_UploadedFileList += name + Environment.NewLine;
							Log("INFO", "Uploaded " + name + " (" + length + " bytes)");
						}
						catch (Exception e)
						{
							_ErrorFileList += name + Environment.NewLine;
							Fail(method, name + ": " + e.Message);
							if (_FailOnAnyError)
								break;
						}
					}
				}
			}
			catch (Exception e)
			{
				Fail(method, e.Message);
			}
			_UploadResult = (_HasError ? "Failed: " : "Success: ") + uploaded + " of " + names.Length + " file(s) uploaded.";
			Log("INFO", _UploadResult);
			return uploaded;
		}

		private void Fail(string method, string message)
		{
			_HasError = true;
			_ErrorString += (_ErrorString.Length > 0 ? Environment.NewLine : string.Empty) + "An error has occured in FenvaTra.UploadManifests." + method + ": " + message;
			Log("ERROR", message);
		}

		private void Log(string level, string message)
		{
			_TransactionLog += level.PadRight(7) + "-->    " + message + Environment.NewLine;
		}
	}
}
