/*
 * Holds one pending sync change as a plain mutable record: the file name, whether it was inserted,
 * updated or deleted, which side the change was seen on, the directory it belongs to and the write
 * time recorded for it. FileSync fills these when it compares a saved snapshot with the current
 * local folder or remote document list.
 */
using System;

namespace Sync
{
    public class FileOperation
    {
        private String fileName;
        private FileOperationType type;
        private FileOperationDirection direction;
        private String localDirectory;
        private DateTime lastWrite;

        public String FileName
        {
          get { return fileName; }
          set { fileName = value; }
        }

        public FileOperationType Type
        {
          get { return type; }
          set { type = value; }
        }

        public FileOperationDirection Direction
        {
          get { return direction; }
          set { direction = value; }
        }

        public String LocalDirectory
        {
          get { return localDirectory; }
          set { localDirectory = value; }
        }

        public DateTime LastWrite
        {
          get { return lastWrite; }
          set { lastWrite = value; }
        }
    }

    public enum FileOperationType
    {
        Insert=0,
        Update=1,
        Delete=2
    }

    public enum FileOperationDirection
    {
        Local2Remote=0,
        Remote2Local=1
    }
}
