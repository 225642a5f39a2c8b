using System;

namespace ComponentPro.Net
{
    public partial class Sftp
    {
        // Maximum download and upload speeds (KB/s, 0 = unlimited) and the throttled channel they apply to.
        int c_L6M;
        int c_N6M;
        c_YUW c_Z2W;

        // The current remote directory.
        string c_VUW;

        // Id of the pending keep-alive probe (0 = none).
        uint c_A3W;

        // Set while connecting; set when this instance opened the connection itself; set when
        // EnsureFileSystem opened the connection for a transfer.
        bool c_ZZW;
        bool c_B0W;
        bool c_C6M;

        ExtendedAsyncCompletedEventHandler<string> ko;
        AsyncCompletedEventHandler la;
    }
}
