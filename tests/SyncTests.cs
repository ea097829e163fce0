/*
 * Runs Sync.exe end to end, each test with a fresh temp root holding a local folder, a server
 * folder named by GDATA_STUB_DIR, and a folder of files to upload. Arguments are the local folder,
 * the password, the user, the command and a name; the longer form adds four values between the
 * password and the user.
 */
using System;
using System.IO;
using Xunit;

namespace Sync.Tests
{
    /// <summary>
    /// Runs Sync.exe's Main in this process against the Google Data stand-in, whose server is a
    /// fresh folder named by GDATA_STUB_DIR.
    /// </summary>
    public class SyncTests : IDisposable
    {
        /// <summary>
        /// xUnit builds a new instance for each test, and the Guid gives each one its own root.
        /// </summary>
        private readonly String root = Path.Combine(Path.GetTempPath(), "sync-tests-" + Guid.NewGuid());
        private readonly String local;
        private readonly String account;

        public SyncTests()
        {
            local = Directory.CreateDirectory(Path.Combine(root, "local")).FullName;
            account = Path.Combine(root, "server", "ali");
            Environment.SetEnvironmentVariable("GDATA_STUB_DIR", Path.Combine(root, "server"));
        }

        public void Dispose()
        {
            Directory.Delete(root, true);
        }

        private static void Run(params String[] args)
        {
            // ExecuteAssembly runs the exe's entry point in this process, so Main sees the
            // environment variable set in the constructor.
            AppDomain.CurrentDomain.ExecuteAssembly(typeof(FileSync).Assembly.Location, args);
        }

        private String LocalFile(String name, String text)
        {
            // Upload sources live outside the local folder, so the last test can expect that
            // folder to stay empty.
            String path = Path.Combine(Directory.CreateDirectory(Path.Combine(root, "files")).FullName, name);
            File.WriteAllText(path, text);
            return path;
        }

        [Fact]
        public void UploadStoresTheFileUnderItsName()
        {
            Run(local, "pw", "ali", "upload", LocalFile("report.pdf", "bytes"));

            Assert.Equal(new[] { "report.pdf" }, Array.ConvertAll(Directory.GetFiles(account), Path.GetFileName));
            Assert.Equal("bytes", File.ReadAllText(Path.Combine(account, "report.pdf")));
        }

        [Fact]
        public void DownloadWritesTheDocumentIntoTheLocalFolder()
        {
            Directory.CreateDirectory(account);
            File.WriteAllText(Path.Combine(account, "notes.txt"), "remote");
            // The older local copy shows that download overwrites.
            File.WriteAllText(Path.Combine(local, "notes.txt"), "old local text");

            Run(local, "pw", "ali", "download", "notes.txt");

            Assert.Equal("remote", File.ReadAllText(Path.Combine(local, "notes.txt")));
        }

        [Fact]
        public void DownloadFindsADocumentBeyondTheDefaultFeedPage()
        {
            Directory.CreateDirectory(account);
            // These 100 names, a000.txt to a099.txt, fill the default page of 100. Under ordinal
            // order "notes.txt" sorts after them, so it is the 101st entry and is found only if
            // the program asks for more than the default page.
            for (int i = 0; i < 100; i++)
                File.WriteAllText(Path.Combine(account, "a" + i.ToString("000") + ".txt"), "");
            File.WriteAllText(Path.Combine(account, "notes.txt"), "remote");

            Run(local, "pw", "ali", "download", "notes.txt");

            Assert.Equal("remote", File.ReadAllText(Path.Combine(local, "notes.txt")));
        }

        [Fact]
        public void ProxyFormUploadsAndDownloads()
        {
            Run(local, "pw", "localhost", "proxypw", "8080", "proxyuser", "ali", "upload", LocalFile("a.txt", "via proxy"));
            Run(local, "pw", "localhost", "proxypw", "8080", "proxyuser", "ali", "download", "a.txt");

            Assert.Equal("via proxy", File.ReadAllText(Path.Combine(local, "a.txt")));
        }

        [Fact]
        public void UploadOfTheSameNameReplacesAndDownloadOfAnAbsentNameWritesNothing()
        {
            Run(local, "pw", "ali", "upload", LocalFile("a.txt", "first"));
            Run(local, "pw", "ali", "upload", LocalFile("a.txt", "second"));
            Run(local, "pw", "ali", "download", "absent.txt");

            // The second upload of "a.txt" replaced the first, leaving one document holding
            // "second".
            Assert.Equal(new[] { "a.txt" }, Array.ConvertAll(Directory.GetFiles(account), Path.GetFileName));
            Assert.Equal("second", File.ReadAllText(Path.Combine(account, "a.txt")));
            Assert.Empty(Directory.GetFiles(local));
        }
    }
}
