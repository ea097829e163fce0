/*
 * Moves single files between a local folder and a Google Documents account and tracks changes on
 * both sides. uploadFile first deletes every remote document with the same title and then starts a
 * resumable upload; downloadFile writes each remote entry with a matching title into
 * localDirectory. Name and timestamp snapshots are kept as tab-separated text files inside
 * localDirectory itself, and the compare methods turn differences between a snapshot and the
 * current listing into FileOperation records appended to operations. The directory, credential and
 * proxy fields must be set before any method runs, since every network call reads them. Upload and
 * download failures show a message box and end the process.
 */
using System;
using System.Collections.Generic;
using Google.GData.Client;
using Google.GData.Documents;
using Google.GData.Client.ResumableUpload;
using Google.Documents;
using System.Windows.Forms;
using System.IO;
using System.Net;

namespace Sync
{
    public class FileSync
    {
        /// <summary>
        /// Name of the local snapshot file; it lives inside the synced folder, so listings skip it
        /// and "___filesync_remote" by name.
        /// </summary>
        private const String SYNC_FILENAME = "___filesync";
        public String localDirectory;
        public String userName;
        public String password;
        public String proxyUsername;
        public String proxyPassword;
        public String proxyAddress;
        public String proxyPort;
        /// <summary>
        /// Snapshots map a file name or document title to the time read back from a snapshot file;
        /// keys compare case-sensitively.
        /// </summary>
        private Dictionary<String, DateTime> previousLocalFiles;
        private Dictionary<String, DateTime> previousRemoteFiles;
        /// <summary>
        /// Filled by compareLocalFiles and compareRemoteFiles, which only append to it.
        /// </summary>
        private List<FileOperation> operations;
        /// <summary>
        /// Created on the first downloadFile call and reused afterwards, so the credentials and
        /// proxy in effect at that first call stay in use.
        /// </summary>
        private DocumentsService myService;
        private Boolean shallStop = false;

        public FileSync()
        {
            operations = new List<FileOperation>();
            previousRemoteFiles = new Dictionary<string, DateTime>();
            previousLocalFiles = new Dictionary<string, DateTime>();
        }

        /// <summary>
        /// If the remote snapshot is missing or has zero length, it is written from the current
        /// remote listing and previousRemoteFiles is left as it was; only an existing non-empty
        /// snapshot is read into the dictionary.
        /// </summary>
        private void loadPreviousRemoteFiles()
        {
           String remoteFileName="___filesync_remote";
           if (!File.Exists(Path.Combine(localDirectory, remoteFileName)) || new FileInfo(Path.Combine(localDirectory, remoteFileName)).Length == 0)
           {
                savePreviousRemoteFiles(Path.Combine(localDirectory, remoteFileName));
           }
           else
           readPreviousFileList(Path.Combine(localDirectory, remoteFileName), previousRemoteFiles);
        }

        public void uploadFile(String fileName)
        {
            try
            {

                int myConnections = 1;
                ClientLoginAuthenticator authenticator;

                authenticator = new ClientLoginAuthenticator("uploader", ServiceNames.Documents, userName, password);

                // Setting WebRequest.DefaultWebProxy changes the proxy for every later WebRequest
                // in the process, not just this upload; the true argument bypasses the proxy for
                // local addresses.
                if (!string.IsNullOrEmpty(proxyAddress))
                {
                    WebRequest.DefaultWebProxy = new WebProxy(proxyAddress + ":" + proxyPort, true);
                    WebRequest.DefaultWebProxy.Credentials = new NetworkCredential(proxyUsername, proxyPassword);
                }

                //First create an Resumable upload object
                ResumableUploader ru = new ResumableUploader(myConnections);

                //Create a Doc Entry object.
                Document newDocument = new Document();
                newDocument.Title = Path.GetFileName(fileName);

                // Builds the MIME type from the extension without its dot: "notes.pdf" gives
                // ".pdf", Substring(1, 3) gives "pdf" and the type becomes "Application/pdf"; a
                // name with no usable extension falls back to "msword".
                String fileType = "";
                if (!String.IsNullOrEmpty(Path.GetExtension(fileName)))
                {
                    fileType = Path.GetExtension(fileName).Substring(1, Path.GetExtension(fileName).Length - 1);

                    if (String.IsNullOrEmpty(fileType))
                        fileType="msword";
                }
                else
                {
                    fileType = "msword";
                }

                //Create a MediaFileSource object.
                newDocument.MediaSource = new MediaFileSource(fileName, "Application/" + fileType);

                //get the Uploader URI
                Uri targetUri = new Uri("https://docs.google.com/feeds/upload/create-session/default/private/full?convert=false");
                // The create-session link with convert=false asks the service to keep the file in
                // its uploaded format; it is attached under the relation the resumable uploader
                // looks for when inserting.
                AtomLink alink = new AtomLink(targetUri.AbsoluteUri);
                alink.Rel = ResumableUploader.CreateMediaRelation;
                newDocument.DocumentEntry.Links.Add(alink);

                // The authenticator gets the same proxy address and credentials as the default
                // proxy set above.
                if (!string.IsNullOrEmpty(proxyAddress))
                {
                    authenticator.proxyAddress = proxyAddress + ":" + proxyPort;
                    authenticator.proxyCredentials = new NetworkCredential(proxyUsername, proxyPassword);
                }

                // Runs before Insert so documents already carrying this title are removed and the
                // upload replaces them; in the other order the fresh upload would be deleted too.
                // remoteDelete opens its own session through getRemoteFiles.
                remoteDelete(newDocument.DocumentEntry.Title.Text);

                //make the request to the API
                ru.Insert(authenticator, newDocument.DocumentEntry);
            }
            catch (Exception e)
            {
                // Any failure here, including authentication or proxy errors raised inside
                // remoteDelete, shows a message and exits with code 1, so callers never see the
                // exception.
                MessageBox.Show("Upload sırasında hata çıktı.");
                Environment.Exit(1);
            }
        }

        public void downloadFile(String fileName)
        {
            try
            {
                if (myService == null)
                {
                    myService = new DocumentsService("downloader");
                    myService.RequestFactory.KeepAlive = false;

                    if (!string.IsNullOrEmpty(proxyAddress))
                    {
                        myService.RequestFactory.Proxy = new WebProxy(new Uri(string.Format("http://{0}:{1}/", proxyAddress, proxyPort), UriKind.RelativeOrAbsolute));
                        myService.RequestFactory.Proxy.Credentials = new NetworkCredential(proxyUsername, proxyPassword);
                    }

                    myService.setUserCredentials(userName, password);
                }

                DocumentsListQuery listQuery = new DocumentsListQuery();
                // Only the first 10000 entries are searched; a document beyond that is not found.
                listQuery.NumberToRetrieve = 10000;
                DocumentsFeed feed = myService.Query(listQuery);

                foreach (DocumentEntry entry in feed.Entries)
                {
                    // Compares against the name part only, so a path argument still matches a
                    // document titled with the bare file name.
                    if (entry.Title.Text != Path.GetFileName(fileName))
                        continue;

                    {
                        // The entry's content source URL is fetched through the authenticated
                        // service, which returns the raw file stream.
                        String exportLink = entry.Content.Src.ToString();

                        Uri uri = new Uri(exportLink);
                        Stream stream = myService.Query(uri);

                        try
                        {
                            // Path.Combine returns fileName unchanged when it is absolute, so
                            // localDirectory is then ignored; FileMode.Create truncates, so when
                            // several entries share the title the last one written remains.
                            FileStream fs = new FileStream(Path.Combine(localDirectory,fileName), FileMode.Create, FileAccess.Write);
                            try
                            {
                                // Copies in 8192-byte chunks until Read returns 0 at end of
                                // stream.
                                byte[] buffer = new byte[8192];
                                int bytesRead;
                                while ((bytesRead = stream.Read(buffer, 0, buffer.Length)) > 0)
                                    fs.Write(buffer, 0, bytesRead);
                                fs.Close();
                            }
                            finally
                            {
                                if (fs != null)
                                    fs.Dispose();
                            }
                        }
                        finally { stream.Close(); }
                    }
                }
            }
            catch (Exception e)
            {
                // As in uploadFile, a failure ends the process with exit code 1 after the message.
                MessageBox.Show("Download sırasında hata çıktı.");
                Environment.Exit(1);
            }
        }        

        /// <summary>
        /// When no snapshot exists one is written from the current folder before reading, so a
        /// first run reports no local differences.
        /// </summary>
        private void loadPreviousLocalFiles()
        {
            previousLocalFiles = new Dictionary<string,DateTime>();

            String fileName = Path.Combine(localDirectory, SYNC_FILENAME);
            if (!File.Exists(fileName))
            {
                savePreviousLocalFiles(fileName);
            }

            readPreviousFileList(fileName, previousLocalFiles);
        }

        /// <summary>
        /// Parses snapshot text written by the save methods, one "name&lt;TAB&gt;time" pair per
        /// line, into list after clearing it.
        /// </summary>
        private void readPreviousFileList(String fileName, Dictionary<string, DateTime> list)
        {
            list.Clear();

            using (StreamReader reader = new StreamReader(fileName))
            {
                String lines = reader.ReadToEnd();

                // Splitting on '\n' alone leaves the '\r' of a Windows line ending at the end of
                // each time field.
                String[] files = lines.Split(new char[] { '\n' });

                for (int i = 0; i < files.Length; i++)
                {
                    String[] file = files[i].Split(new Char[] { '\t' });
                    // The empty piece after the final newline ends reading; any line after an
                    // empty name is ignored as well.
                    if (file[0] == String.Empty)
                        break;

                    // Drops the last character, the '\r' left by the split, before parsing; a line
                    // without a tab makes file[1] throw.
                    DateTime writeTime = DateTime.Parse(file[1].Substring(0, file[1].Length - 1));

                    // A repeated name keeps the time from its first line.
                    if (!list.ContainsKey(file[0]))
                    {
                        list.Add(file[0], writeTime);
                    }
                }
            }
        }

        /// <summary>
        /// Only top-level files are listed, so subfolders are not synced.
        /// </summary>
        private FileInfo[] getLocalFiles()
        {
            return new DirectoryInfo(localDirectory).GetFiles("*", SearchOption.TopDirectoryOnly);
        }

        /// <summary>
        /// Opens a new authenticated session on every call and returns at most 10000 entries. This
        /// proxy takes a numeric port, so a non-numeric proxyPort throws FormatException here.
        /// </summary>
        private DocumentsFeed getRemoteFiles()
        {
            DocumentsService service;

            try
            {
                service = new DocumentsService("DocListUploader");
                service.RequestFactory.KeepAlive = false;

                if (string.IsNullOrEmpty(proxyAddress))
                {
                }
                else
                {
                    service.RequestFactory.Proxy = new WebProxy(proxyAddress, int.Parse(proxyPort));
                    service.RequestFactory.Proxy.Credentials = new NetworkCredential(proxyUsername, proxyPassword);
                }
                service.setUserCredentials(userName, password);
                DocumentsListQuery query = new DocumentsListQuery();
                query.NumberToRetrieve = 10000;
                DocumentsFeed feedDocuments = service.Query(query);
                return feedDocuments;
            }
            catch (AuthenticationException e)
            {
                service = null;
                throw e;
            }
        }

        /// <summary>
        /// Diffs the current folder against previousLocalFiles: an unknown name becomes Insert, a
        /// known name with a later write time becomes Update, and a snapshot name missing from the
        /// folder becomes Delete, all marked Local2Remote.
        /// </summary>
        private void compareLocalFiles()
        {
            FileInfo[] files=getLocalFiles();
            foreach (FileInfo file in files)
            {
                if (!previousLocalFiles.ContainsKey(file.Name) && file.Name!=SYNC_FILENAME && file.Name!="___filesync_remote")
                {
                    //dosya yaratılmış
                    FileOperation fileOperation = new FileOperation();
                    fileOperation.Direction = FileOperationDirection.Local2Remote;
                    fileOperation.FileName = file.Name;
                    fileOperation.LastWrite = file.LastWriteTimeUtc;
                    fileOperation.LocalDirectory = file.Directory.FullName;
                    fileOperation.Type = FileOperationType.Insert;
                    operations.Add(fileOperation);
                    continue;
                }

                // The one-second slack absorbs lost fractions: snapshot times are written as text
                // without fractional seconds, so a file written at 10.7 s is stored as 10 s, and
                // 10 + 1 = 11 is not earlier than 10.7, so the unchanged file is not reported.
                // Only a write at least a second later counts as a change.
                if (previousLocalFiles.ContainsKey(file.Name) && previousLocalFiles[file.Name].AddSeconds(1) < file.LastWriteTimeUtc && file.Name != SYNC_FILENAME && file.Name!="___filesync_remote")
                {
                    //dosya değişmiş
                    FileOperation fileOperation = new FileOperation();
                    fileOperation.Direction = FileOperationDirection.Local2Remote;
                    fileOperation.FileName = file.Name;
                    fileOperation.LastWrite = file.LastWriteTimeUtc;
                    fileOperation.LocalDirectory = file.Directory.FullName;
                    fileOperation.Type = FileOperationType.Update;
                    operations.Add(fileOperation);
                    continue;
                }
            }

            // Each snapshot name is checked against every current file, so the cost grows with the
            // product of both counts.
            foreach (KeyValuePair<String, DateTime> pair in previousLocalFiles)
            {
                Boolean exists = false;
                foreach (FileInfo file in files)
                {
                    if (file.Name == pair.Key)
                    {
                        exists = true;
                    }
                }
                if (!exists)
                {
                    //dosya silinmiş
                    FileOperation fileOperation = new FileOperation();
                    fileOperation.Direction = FileOperationDirection.Local2Remote;
                    fileOperation.FileName = pair.Key;
                    fileOperation.LastWrite = pair.Value;
                    // Uses the configured directory because the deleted file has no FileInfo to
                    // take a directory from.
                    fileOperation.LocalDirectory = localDirectory;
                    fileOperation.Type = FileOperationType.Delete;
                    operations.Add(fileOperation);
                    continue;
                }
            }
        }

        /// <summary>
        /// Applies the same insert, update and delete rules to remote titles against
        /// previousRemoteFiles, using each entry's Updated time and the same one-second slack;
        /// records are Remote2Local and point at localDirectory, where downloads land. An
        /// authentication failure from getRemoteFiles propagates to the caller.
        /// </summary>
        private void compareRemoteFiles()
        {
            DocumentsFeed feed = getRemoteFiles();

            foreach (DocumentEntry file in feed.Entries)
            {
                if (!previousRemoteFiles.ContainsKey(file.Title.Text) && file.Title.Text != SYNC_FILENAME && file.Title.Text != "___filesync_remote")
                {
                    //dosya yaratılmış
                    FileOperation fileOperation = new FileOperation();
                    fileOperation.Direction = FileOperationDirection.Remote2Local;
                    fileOperation.FileName = file.Title.Text;
                    fileOperation.LastWrite = file.Updated;
                    fileOperation.LocalDirectory = localDirectory;
                    fileOperation.Type = FileOperationType.Insert;
                    operations.Add(fileOperation);
                    continue;
                }

                if (previousRemoteFiles.ContainsKey(file.Title.Text) && previousRemoteFiles[file.Title.Text].AddSeconds(1) < file.Updated && file.Title.Text != SYNC_FILENAME && file.Title.Text != "___filesync_remote")
                {
                    //dosya değişmiş
                    FileOperation fileOperation = new FileOperation();
                    fileOperation.Direction = FileOperationDirection.Remote2Local;
                    fileOperation.FileName = file.Title.Text;
                    fileOperation.LastWrite = file.Updated;
                    fileOperation.LocalDirectory = localDirectory;
                    fileOperation.Type = FileOperationType.Update;
                    operations.Add(fileOperation);
                    continue;
                }
            }

            foreach (KeyValuePair<String, DateTime> pair in previousRemoteFiles)
            {
                Boolean exists = false;
                foreach (DocumentEntry file in feed.Entries)
                {
                    if (file.Title.Text == pair.Key)
                    {
                        exists = true;
                    }
                }
                if (!exists)
                {
                    //dosya silinmiş
                    FileOperation fileOperation = new FileOperation();
                    fileOperation.Direction = FileOperationDirection.Remote2Local;
                    fileOperation.FileName = pair.Key;
                    fileOperation.LastWrite = pair.Value;
                    fileOperation.LocalDirectory = localDirectory;
                    fileOperation.Type = FileOperationType.Delete;
                    operations.Add(fileOperation);
                    continue;
                }
            }
        }

        /// <summary>
        /// Overwrites the remote snapshot with every title except "___filesync_remote" and its
        /// Updated time. The file is opened before the listing is fetched, so a failed fetch leaves
        /// it empty, which loadPreviousRemoteFiles treats like a missing snapshot.
        /// </summary>
        private void savePreviousRemoteFiles(String fileName)
        {
            using (StreamWriter writer = new StreamWriter(fileName, false))
            {
                DocumentsFeed feed = getRemoteFiles();

                foreach (DocumentEntry entry in feed.Entries)
                {
                    if(entry.Title.Text!="___filesync_remote")
                    writer.WriteLine("{0}\t{1}",entry.Title.Text,entry.Updated);
                }
            }
        }

        /// <summary>
        /// Overwrites the local snapshot with every top-level file except the two snapshot files.
        /// The time is written with the default current-culture text, which readPreviousFileList
        /// parses back with DateTime.Parse under the same culture.
        /// </summary>
        private void savePreviousLocalFiles(String fileName)
        {
            using (StreamWriter writer = new StreamWriter(fileName, false))
            {
                FileInfo[] files = getLocalFiles();
                foreach (FileInfo file in files)
                {
                    if (file.Name != SYNC_FILENAME && file.Name!="___filesync_remote")
                    {
                        writer.WriteLine(file.Name + "\t" + file.LastWriteTimeUtc);
                    }
                }
            }
        }        

        /// <summary>
        /// Deletes every remote entry whose title equals the given title exactly.
        /// </summary>
        private void remoteDelete(String title)
        {
            // The listing comes from getRemoteFiles, so each call opens its own authenticated
            // session and may throw AuthenticationException.
            DocumentsFeed feed = getRemoteFiles();
            foreach (DocumentEntry entry in feed.Entries)
            {
                if (entry.Title.Text == title)
                    entry.Delete();
            }
        }
    }
}
