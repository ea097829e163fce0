// Stand-in for the Google Data .NET client (Google.GData.Client, Google.GData.Client.ResumableUpload,
// Google.GData.Documents, Google.Documents) and for the Google Docs server behind it: NuGet serves no
// package of that client and the server can't be reached from here. Only what src/FileSync.cs calls
// is here. Its server is a folder on this machine: the environment variable GDATA_STUB_DIR, else the
// folder "gdata" in the system's temp folder. An account is the subfolder named by the user name and
// a document is a file in it, titled by the file name. Sign-in is a plain stand-in that lets any user
// name and password in, and the proxy settings are only kept, since nothing goes over the network.
// A feed lists the documents by title, DocumentsService.DefaultPageSize of them unless the query asks
// for more.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using Google.GData.Client;
using Google.GData.Documents;

namespace Google.GData.Client
{
    internal static class StubServer
    {
        /// <summary>
        /// The folder that holds the user's documents, created when first needed.
        /// </summary>
        public static String AccountFolder(String user)
        {
            String root = Environment.GetEnvironmentVariable("GDATA_STUB_DIR");
            if (String.IsNullOrEmpty(root))
                root = Path.Combine(Path.GetTempPath(), "gdata");

            return Directory.CreateDirectory(Path.Combine(root, user)).FullName;
        }
    }

    public static class ServiceNames
    {
        public const String Documents = "documents";
    }

    /// <summary>
    /// Sign-in failure; the stand-in lets every user in, so it never throws this.
    /// </summary>
    public class AuthenticationException : Exception
    {
    }

    public class ClientLoginAuthenticator
    {
        public String proxyAddress;
        public ICredentials proxyCredentials;
        internal String user;

        public ClientLoginAuthenticator(String applicationName, String serviceName, String user, String password)
        {
            this.user = user;
        }
    }

    public class GDataRequestFactory
    {
        public Boolean KeepAlive = true;
        public IWebProxy Proxy;
    }

    public class AtomTextConstruct
    {
        public String Text;
    }

    public class AtomContent
    {
        /// <summary>
        /// The document's address: the file URI of its file.
        /// </summary>
        public String Src;
    }

    public class AtomLink
    {
        public String Rel;

        /// <summary>
        /// The stand-in sends nothing, so the address is not kept.
        /// </summary>
        public AtomLink(String href)
        {
        }
    }

    public class MediaFileSource
    {
        internal String fileName;

        /// <summary>
        /// The stand-in stores the file's bytes as they are, so the content type is not kept.
        /// </summary>
        public MediaFileSource(String fileName, String contentType)
        {
            this.fileName = fileName;
        }
    }
}

namespace Google.GData.Client.ResumableUpload
{
    public class ResumableUploader
    {
        public const String CreateMediaRelation = "create-media";

        public ResumableUploader(int connections)
        {
        }

        /// <summary>
        /// Stores the bytes of the entry's media file as the document of the entry's title in the
        /// authenticator's account.
        /// </summary>
        public void Insert(ClientLoginAuthenticator authenticator, DocumentEntry entry)
        {
            String target = Path.Combine(StubServer.AccountFolder(authenticator.user), entry.Title.Text);
            File.Copy(entry.MediaSource.fileName, target, true);
        }
    }
}

namespace Google.GData.Documents
{
    public class DocumentsService
    {
        public GDataRequestFactory RequestFactory = new GDataRequestFactory();
        private String user;

        public DocumentsService(String applicationName)
        {
        }

        public void setUserCredentials(String user, String password)
        {
            this.user = user;
        }

        /// <summary>
        /// How many documents a feed holds when the query sets no NumberToRetrieve.
        /// </summary>
        public const int DefaultPageSize = 100;

        /// <summary>
        /// Lists the account's documents in the order of their titles, no more than
        /// NumberToRetrieve, or DefaultPageSize when that is not set.
        /// </summary>
        public DocumentsFeed Query(DocumentsListQuery query)
        {
            DocumentsFeed feed = new DocumentsFeed();
            String[] paths = Directory.GetFiles(StubServer.AccountFolder(user));
            Array.Sort(paths, StringComparer.Ordinal);
            foreach (String path in paths)
            {
                if (feed.Entries.Count == (query.NumberToRetrieve > 0 ? query.NumberToRetrieve : DefaultPageSize))
                    break;

                DocumentEntry entry = new DocumentEntry();
                entry.Title.Text = Path.GetFileName(path);
                entry.Updated = File.GetLastWriteTimeUtc(path);
                entry.Content.Src = new Uri(path).AbsoluteUri;
                feed.Entries.Add(entry);
            }
            return feed;
        }

        /// <summary>
        /// Opens the document at a Content.Src address for reading.
        /// </summary>
        public Stream Query(Uri uri)
        {
            return File.OpenRead(uri.LocalPath);
        }
    }

    public class DocumentsListQuery
    {
        public int NumberToRetrieve;
    }

    public class DocumentsFeed
    {
        public List<DocumentEntry> Entries = new List<DocumentEntry>();
    }

    public class DocumentEntry
    {
        public AtomTextConstruct Title = new AtomTextConstruct();
        public DateTime Updated;
        public AtomContent Content = new AtomContent();
        public List<AtomLink> Links = new List<AtomLink>();
        public MediaFileSource MediaSource;

        /// <summary>
        /// Removes this document from its account.
        /// </summary>
        public void Delete()
        {
            File.Delete(new Uri(Content.Src).LocalPath);
        }
    }
}

namespace Google.Documents
{
    /// <summary>
    /// Describes one document; DocumentEntry is the entry that it describes.
    /// </summary>
    public class Document
    {
        private DocumentEntry documentEntry = new DocumentEntry();

        public DocumentEntry DocumentEntry
        {
            get { return documentEntry; }
        }

        public String Title
        {
            get { return documentEntry.Title.Text; }
            set { documentEntry.Title.Text = value; }
        }

        public MediaFileSource MediaSource
        {
            get { return documentEntry.MediaSource; }
            set { documentEntry.MediaSource = value; }
        }
    }
}
