/*
 * Gives COM clients read-only access to a zip file through two dual interfaces. zipReader opens
 * the file as a FileStream wrapped in a ZipArchive and caches the entry count. GetEntry wraps one
 * archive entry in a zipReaderEntry, which reports its size and names and can extract it to a
 * file. Open must succeed before GetEntry is called, and failures in Open and SaveTo come back as
 * false rather than as exceptions.
 */
using System;
using System.IO;
using System.Runtime.InteropServices;
using System.IO.Compression;
using System.Collections.Generic;

namespace craftsCompress22
{
    // ZipReader COM interface
    [Guid("88e0c79c-6eae-463a-b279-c8aa8425522a"), InterfaceType(ComInterfaceType.InterfaceIsDual)]
    [ComVisible(true)]
    public interface IzipReader
    {
        [DispId(1001)]
        void Close();

        [DispId(1002)]
        bool Open(string bsFileName);

        [DispId(1003)]
        int GetEntryCount();

        [DispId(1004)]
        IzipReaderEntry GetEntry(int n);
    }

    // ZipReaderEntry COM interface
    [Guid("ce1a8e16-b4ee-456f-94c4-6ab0cbd15620"), InterfaceType(ComInterfaceType.InterfaceIsDual)]
    [ComVisible(true)]
    public interface IzipReaderEntry
    {
        [DispId(1001)]
        int GetLength();

        [DispId(1002)]
        string GetFullName();

        [DispId(1003)]
        string GetName();

        [DispId(1004)]
        bool GetIsFolder();

        [DispId(1005)]
        bool SaveTo(string bsFileName);
    }

    // ZipReaderEntry COM wrapper
    internal class zipReaderEntry : IzipReaderEntry 
    {
        private ZipArchiveEntry m_entry = null;

        internal zipReaderEntry(ZipArchiveEntry e)
        {
            m_entry = e;
        }

        public int GetLength()
        {
            // Length is the uncompressed size as a long, narrowed here to int.
            return (int)m_entry.Length;
        }

        public string GetFullName()
        {
            return m_entry.FullName;
        }

        public string GetName()
        {
            return m_entry.Name;        // leaf name without path
        }

        public bool GetIsFolder()
        {
            // Zip folder entries end with a separator, so their leaf Name is empty; for example,
            // FullName "docs/" gives Name "" and true.
            return (string.IsNullOrEmpty(this.GetName()));
        }

        public bool SaveTo(string bsFileName)
        {
            try
            {
                using (Stream entryStream = m_entry.Open())
                using (FileStream destinationStream = new FileStream(bsFileName, FileMode.Create))
                {
                    entryStream.CopyTo(destinationStream);
                }
                return true;        // OK
            }
            catch (Exception )
            {
                // Any exception from opening the entry, creating the file or copying is swallowed,
                // so callers see only false.
                return false;
            }
        }
    }

    // ZipReader COM wrapper
    [Guid("477e0060-cc7e-4cd2-997c-cf6e759d75e5")]
    [ClassInterface(ClassInterfaceType.None)]
    [ComVisible(true)]
    public class zipReader : IzipReader 
    {
        private string          m_FileName      = null;
        private FileStream      m_zipFileStream = null;
        private ZipArchive      m_zipArchive    = null;
        private int             m_EntryCount    = 0;

        public zipReader()
        {
            m_FileName       = null;
            m_zipArchive     = null;
            m_EntryCount     = 0;
        }

        public void Close()
        {
            // The archive is disposed before the stream it reads from; the null checks let Close
            // run more than once or before Open.
            if (m_zipArchive != null)
            {
                m_zipArchive.Dispose();
                m_zipArchive = null;
            }

            if (m_zipFileStream != null)
            {
                m_zipFileStream.Close();
                m_zipFileStream.Dispose();
                m_zipFileStream = null;
            }

            m_EntryCount = 0;
        }

        public bool Open(string bsFileName)
        {
            m_FileName = bsFileName;
            try
            {
                m_zipFileStream = new FileStream(bsFileName, FileMode.Open, FileAccess.Read);
                m_zipArchive    = new ZipArchive(m_zipFileStream, ZipArchiveMode.Read);
                // The cached count lets GetEntryCount answer without touching the archive, and it
                // reads 0 after Close.
                m_EntryCount    = m_zipArchive.Entries.Count;

                return true;        // OK
            }
            catch (Exception )
            {
                // This releases whichever of the stream or archive was already created, for
                // example when the file exists but is not a valid zip.
                Close();
                return false;
            }
        }

        public int GetEntryCount()
        {
            return m_EntryCount;
        }

        public IzipReaderEntry GetEntry(int n)
        {
            // n must be in 0..count-1; an index out of range, or a call before a successful Open,
            // throws instead of returning null.
            return new zipReaderEntry(m_zipArchive.Entries[n]);
        }
    }
}
