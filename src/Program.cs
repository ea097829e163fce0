/*
 * Command-line entry point that fills a FileSync from positional arguments and runs one upload or
 * download.
 */
using sync;

namespace Sync
{
    class Program
    {
        /// <summary>
        /// With exactly nine arguments the order is directory, password, proxy address, proxy
        /// password, proxy port, proxy user name, user name, mode, file; any other count is read as
        /// directory, password, user name, mode, file, so at least five are needed. A mode other
        /// than "upload" or "download" does nothing.
        /// </summary>
        static void Main(string[] args)
        {
            FileSync fileSync = new FileSync();
            fileSync.localDirectory = args[0];
            fileSync.password = args[1];
            if (args.Length == 9)
            {
                fileSync.proxyAddress = args[2];
                fileSync.proxyPassword = args[3];
                fileSync.proxyPort = args[4];
                fileSync.proxyUsername = args[5];
                fileSync.userName = args[6];
                if (args[7] == "upload")
                {
                    fileSync.uploadFile(args[8]);
                }
                else if (args[7] == "download")
                {
                    fileSync.downloadFile(args[8]);
                }
            }
            else
            {
                fileSync.userName = args[2];
                if (args[3] == "upload")
                {
                    fileSync.uploadFile(args[4]);
                }
                else if (args[3] == "download")
                {
                    fileSync.downloadFile(args[4]);
                }
            }
        }
    }
}
