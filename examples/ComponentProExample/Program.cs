// Does what a host of part 001 does against an SSH server (examples/run-componentpro-example.sh starts a
// loopback sshd): logs in with Scp as the test user, uploads and downloads a file and a folder, copies
// between a DiskFileSystem and a MemoryFileSystem, and calls the UploadManifests control, whose own Sftp
// stops at the licence check. Arguments: HOST PORT REMOTE_FOLDER (a folder the test user may write to).
using System;
using System.IO;
using System.Text;
using ComponentPro.IO;
using ComponentPro.Net;
using FenvaTra;

namespace ComponentProExample
{
    /// <summary>
    /// Runs three stages in a fixed order against the server named on the command line. Only
    /// Manifests decides the exit code, and an exception from any stage ends the run after the
    /// temporary folder is gone.
    /// </summary>
    public static class Program
    {
        private const string User = "sectest";
        private const string Password = "Sec-Test-Pass1";

        public static int Main(string[] args)
        {
            // Needs at least three arguments. Too few throws IndexOutOfRangeException and a
            // non-numeric port throws FormatException, both before any folder exists, so there is
            // nothing to clean up.
            string host = args[0], remote = args[2];
            int port = int.Parse(args[1]);
            // The "N" form of the Guid is 32 hex digits with no hyphens, so every run gets a
            // folder of its own.
            string local = Path.Combine(Path.GetTempPath(), "componentpro-example-" + Guid.NewGuid().ToString("N"));
            // Creating folder/sub also creates local and folder. Later steps expect a.txt in
            // folder and b.txt in folder/sub.
            Directory.CreateDirectory(Path.Combine(local, "folder", "sub"));
            File.WriteAllText(Path.Combine(local, "hello.txt"), "Hello from the example");
            File.WriteAllText(Path.Combine(local, "folder", "a.txt"), "first file");
            File.WriteAllText(Path.Combine(local, "folder", "sub", "b.txt"), "second file");
            try
            {
                Copy(host, port, local, remote);
                FileSystems(local);
                return Manifests(host, port, local) ? 0 : 1;
            }
            finally
            {
                // The recursive delete also takes down and back.txt, which later stages write
                // under local. It runs whether or not a stage threw.
                Directory.Delete(local, true);
            }
        }

        private static void Copy(string host, int port, string local, string remote)
        {
            Console.WriteLine("== Scp to " + host + ":" + port);
            using (Scp scp = new Scp())
            {
                // No key is compared: every key the server offers is printed and accepted.
                scp.HostKeyVerifying += (s, e) => { Console.WriteLine("Host key " + e.HostKeyAlgorithm + " " + e.HostKey + ": accepted"); e.Accept = true; };
                scp.Connect(host, port);
                scp.Authenticate(User, Password);
                Console.WriteLine("Connected (" + scp.ServerBrand + "), authenticated as " + User);

                // The later download of remote + "/folder" relies on this upload placing the
                // folder under remote by its own name.
                FileSystemTransferStatistics up = scp.Upload(Path.Combine(local, "folder"), remote);
                Console.WriteLine("Uploaded folder: " + up.FilesProcessed + " files, " + up.TotalBytesTransferred + " bytes to " + remote + "/folder");
                Console.WriteLine("Uploaded hello.txt: " + scp.UploadFile(Path.Combine(local, "hello.txt"), remote + "/hello.txt") + " bytes");

                // down must exist before DownloadFile writes into it. FileSystems later reads
                // down/hello.txt and down/folder, so Copy has to run first.
                string down = Path.Combine(local, "down");
                Directory.CreateDirectory(down);
                Console.WriteLine("Downloaded hello.txt: " + scp.DownloadFile(remote + "/hello.txt", Path.Combine(down, "hello.txt")) + " bytes: "
                    + File.ReadAllText(Path.Combine(down, "hello.txt")));
                FileSystemTransferStatistics back = scp.Download(remote + "/folder", down);
                Console.WriteLine("Downloaded folder: " + back.TotalBytesTransferred + " bytes; folder/sub/b.txt: "
                    + File.ReadAllText(Path.Combine(down, "folder", "sub", "b.txt")));
            }
        }

        private static void FileSystems(string local)
        {
            DiskFileSystem disk = new DiskFileSystem();
            MemoryFileSystem memory = new MemoryFileSystem();
            Console.WriteLine("== File systems");
            Console.WriteLine("Disk -> memory /hello.txt: " + disk.CopyTo(Path.Combine(local, "down", "hello.txt"), memory, "/hello.txt") + " bytes");
            // TransferFiles places the source folder itself under /copy, which is why the next
            // line reads /copy/folder/a.txt.
            FileSystemTransferStatistics stats = FileSystem.TransferFiles(disk, Path.Combine(local, "down", "folder"), memory, "/copy", new TransferOptions());
            Console.WriteLine("Disk -> memory /copy: " + stats.FilesProcessed + " files, " + stats.TotalBytesTransferred + " bytes; /copy/folder/a.txt: " + Read(memory, "/copy/folder/a.txt"));
            Console.WriteLine("Memory -> disk back.txt: " + memory.CopyTo("/copy/folder/sub/b.txt", disk, Path.Combine(local, "back.txt")) + " bytes: "
                + File.ReadAllText(Path.Combine(local, "back.txt")));
        }

        private static string Read(FileSystem fs, string path)
        {
            MemoryStream stream = new MemoryStream();
            fs.CopyTo(path, -1, stream, 0, 0);
            return Encoding.UTF8.GetString(stream.ToArray());
        }

        /// <summary>
        /// True only when the upload failed and Error contains "not licensed". The comparison is
        /// case-sensitive, and a success or any other error gives false.
        /// </summary>
        private static bool Manifests(string host, int port, string local)
        {
            UploadManifests control = new UploadManifests();
            control.IsTest = true;
            // Host and port go in as a single "host:port" string.
            control.TestHost = host + ":" + port;
            control.Username = User;
            control.Password = Password;
            control.LocalDirectory = local;
            control.LocalFilename = "hello.txt";
            control.RemoteFilename = "hello-manifest.txt";
            bool uploaded = control.UploadFile();
            Console.WriteLine("== UploadManifests.UploadFile: " + uploaded + "; " + control.UploadResult);
            Console.WriteLine("HasError: " + control.HasError + "; Error: " + control.Error);
            Console.Write(control.TransactionLog);
            // The control's own Sftp is refused by the licence check; anything else is a fault.
            return !uploaded && control.Error.Contains("not licensed");
        }
    }
}
