using System;
using System.Runtime.InteropServices;

using ComponentPro.Net;

namespace FenvaTra
{
	/// <summary>
	///  This interface declares common scriptable properties 
	///  and methods used by the UploadManifests  control.
	/// </summary>
	[Guid("02E8EA15-0746-46F8-96EA-8F8EC187D689")]
	[ComVisible(true), InterfaceType(ComInterfaceType.InterfaceIsDual)]
	public interface IUploadManifests
	{
		// declare properties

		// the username for server login
		string Username {
			get;
			set;
		}

		// the password for server login 
		string Password {
			get;
			set;
		}

		// the local directory where file is present
		string LocalDirectory {
			get;
			set;
		}

		// the local filename
		string LocalFilename {
			get;
			set;
		}

		// the remote filename
		string RemoteFilename {
			get;
			set;
		}

		// set mode of operation
		bool IsTest {
			get;
			set;
		}

		/// <summary>
		/// A dual interface exposes its members as vtable slots in declaration order, so reordering
		/// or inserting members breaks compiled COM clients; new members belong at the end.
		/// </summary>
		string TestHost {
			get;
			set;
		}

		string Error {
			get;
		}

		string UploadResult {
			get;
		}

		string UploadedFileList {
			get;
		}

		string ErrorFileList {
			get;
		}

		string TransactionLog {
			get;
		}

		bool FailOnAnyError {
			get;
			set;
		}

		bool HasError {
			get;
		}

		bool HasPasswordChanged {
			get;
		}

		// declare methods

		// method for uploading file
		bool UploadFile();

		// method for uploading all files specific to user in directory
		int UploadAllFiles();
	}
}
