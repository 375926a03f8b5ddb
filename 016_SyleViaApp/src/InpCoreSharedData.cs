/*
 * Keeps run status in a 1,024,000-byte memory-mapped file named after the current process id, so
 * another process can read and write the same fields. Each typed property or indexed NC file
 * accessor maps to a fixed byte offset and goes through GetSharedValue/SetSharedValue or
 * GetSharedString/SetSharedString, which hold a named mutex around each access. BeginUpdate and
 * EndUpdate hold that mutex across several writes so they are applied as one step. One instance is
 * usually kept in the static field that InitSingletone fills and FinalizeSingletone disposes and
 * clears.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.IO.MemoryMappedFiles;
using System.Security.Cryptography;
using System.Text;
using System.Threading;

namespace SyleVia.App
{
    public class InpCoreSharedData : IDisposable
    {
        /// <summary>
        /// Prefix for both the backing file name and the map name; the process id and ".bin" are
        /// appended, so process 1234 uses InpCoreSharedFile1234.bin.
        /// </summary>
        private const string cSharedFileName = "InpCoreSharedFile";
        private const int cSharedFileSize = 1024000;
        private const int cWaitTimeout = 5000; //-- Milisec
        /// <summary>
        /// Size of each string slot: a 4-byte length followed by the UTF-8 bytes, so 1024 bytes of
        /// text reach the next field's offset.
        /// </summary>
        private const int cMaxPathSize = 1028;
        private const int cSignature = 251735448;

        /// <summary>
        /// Header offsets, worked from the constants: signature 0, state 4, progress 8, project
        /// file 16, translating file 1044, translating command 1048, success flag 1052, message
        /// list file 1053, message count 2081, NC file count 2085. NC file records start at 3113.
        /// </summary>
        private const int coSignatureOffset = 0; //int
        private const int coStateOffset = 4;  //int
        private const int coProgressOffset = 8; //double
        private const int coCLDProjectFileNameOffset = 16; //UTF8, byte
        private const int coTranslatingCLDFileOffset = coCLDProjectFileNameOffset + cMaxPathSize; //int
        private const int coTranslatingCLDCommandOffset = coTranslatingCLDFileOffset + 4; //int
        private const int coIsTranslationSuccessOffset = coTranslatingCLDCommandOffset + 4; //bool
        private const int coMessageListFileNameOffset = coIsTranslationSuccessOffset + 1; //UTF8, byte
        private const int coMessageCountOffset = coMessageListFileNameOffset + cMaxPathSize; //int
        private const int coNCFileCountOffset = coMessageCountOffset + 4; //int
        /// <summary>
        /// Record i starts at 3113 + i * 10061. It holds the temp name, then the output name at
        /// +1028, the binary flag at +2056 and the description from +2057. For index 2 the temp
        /// name is at 23235.
        /// </summary>
        private const int coNCFileTmpNameOffset = coNCFileCountOffset + cMaxPathSize;  //-- UTF8, byte
        private const int coNCFileOutputNameOffset = coNCFileTmpNameOffset + cMaxPathSize; // UTF8, byte
        private const int coNCFileIsBinaryOffset = coNCFileOutputNameOffset + cMaxPathSize; //bool
        private const int coNCFileDescriptionOffset = coNCFileIsBinaryOffset + 1; //UTF8, byte
        private const int coNCFileRecEnd = coNCFileTmpNameOffset + cNCFileRecSize;
        /// <summary>
        /// With 3113 header bytes and a 1,024,000-byte map, records 0 to 100 fit whole; record 101
        /// would end at 3113 + 102 * 10061 = 1,029,335.
        /// </summary>
        private const int cNCFileRecSize = 10061;

        private static InpCoreSharedData? fSingletone = null;

        private bool fDisposed;

        private string fSharedFileName;
        private string fSharedFileDir;
        private int    fSharedFileSize;
        private MemoryMappedFile? fSharedFile;
        private MemoryMappedViewAccessor? fAccessor;

        private Mutex? fLockMutex;

        private int fTranslatingCLDFile;
        private int fTranslatingCLDCommand;

        /// <summary>
        /// Nesting depth of BeginUpdate calls; while it is above zero the mutex is already held and
        /// the setters do not take it again.
        /// </summary>
        private int fUpdateCounter = 0;

        public string SharedFileDir {get {return fSharedFileDir;}}
        public string SharedFileName {get {return fSharedFileName;}}
        public int SharedFileSize {get {return fSharedFileSize;}}

        public bool IsBatchMode = false;

        public InpCoreSharedData(string TempDir)
        {
            fDisposed = false;

            fSharedFileDir = TempDir;
            // Sweeps old p* folders in the parent of TempDir before the new file is made.
            ClearOldFiles(Path.GetFullPath(TempDir + @"\.."));

            string lPipeName = cSharedFileName + Process.GetCurrentProcess().Id.ToString() + ".bin";
            
            fSharedFileName = Path.Combine(TempDir, lPipeName);
            fSharedFileSize = cSharedFileSize;

            InpLog.Info("InpCoreSharedData: " + fSharedFileName);

            // The mutex name comes from the file name, so any process opening the same name shares
            // this lock.
            fLockMutex = new Mutex(false, lPipeName + "_FileLock");

            Lock();
            try
            {
                // An old file is removed first because FileMode.CreateNew throws when the file
                // exists.
                if (File.Exists(fSharedFileName))
                    File.Delete(fSharedFileName);
                Directory.CreateDirectory(TempDir);
                FileStream lFile = new FileStream(fSharedFileName, FileMode.CreateNew, FileAccess.ReadWrite, FileShare.ReadWrite);
                // The last argument, leaveOpen = false, means disposing the map also closes
                // lFile, which is not kept elsewhere.
                fSharedFile = MemoryMappedFile.CreateFromFile(lFile, lPipeName, fSharedFileSize, MemoryMappedFileAccess.ReadWrite, HandleInheritability.None, false);
                // The capacity passed to CreateFromFile is larger than the new empty file, which
                // grows the file to 1,024,000 bytes; this view spans all of it from offset 0.
                fAccessor = fSharedFile.CreateViewAccessor(0, fSharedFileSize, MemoryMappedFileAccess.ReadWrite);
            }
            finally {
                Unlock();
            }
            // Written after Unlock, through the setter's own lock, so the signature appears only
            // once the map and view exist.
            Signature = cSignature;
        }

        ~InpCoreSharedData()
        {
            Dispose();
        }

        /// <summary>
        /// Releases view, map and mutex in that order under the lock; fDisposed makes repeat calls
        /// return at once. After this, Lock and every accessor fail because the mutex and view are
        /// null.
        /// </summary>
        public void Dispose()
        {
            if (fDisposed) return;
            fDisposed = true;
            Lock();
            try
            {
                fAccessor?.Dispose();
                fAccessor = null;
                fSharedFile?.Dispose();
                fSharedFile = null;
            }
            finally
            {
                Unlock();
            }
            fLockMutex!.Dispose();
            fLockMutex = null;
        }

        /// <summary>
        /// Recursively deletes subfolders of tmpDir whose names start with "p" and that were
        /// created more than three hours ago. A folder made four hours ago gives 4h, which compares
        /// greater than 3h, so it is removed. An exception is logged and ends the sweep, so the
        /// remaining folders stay.
        /// </summary>
        private void ClearOldFiles(string tmpDir)
        {
            try
            {
                if (!Directory.Exists(tmpDir)) return;

                string[] dirs = Directory.GetDirectories(tmpDir, "p*");
                DateTime now = DateTime.Now;
                TimeSpan tsDiff = new TimeSpan(3, 0, 0);
                foreach (string dir in dirs) {
                  if (TimeSpan.Compare(now - Directory.GetCreationTime(dir), tsDiff) > 0)
                    Directory.Delete(dir, true);
                }
            }
            catch (Exception e)
            {
                InpLog.Exception(e);
            }
        }

        public static InpCoreSharedData? Singletone {get {return fSingletone;}}

        /// <summary>
        /// Creates the instance that Singletone returns until FinalizeSingletone disposes it and
        /// clears the field.
        /// </summary>
        public static void InitSingletone(string TempDir)
        {
            fSingletone = new InpCoreSharedData(TempDir);
        }

        public static void FinalizeSingletone()
        {
            if (fSingletone != null) fSingletone.Dispose();
            fSingletone = null;
        }

        /// <summary>
        /// Waits with no timeout. A Mutex belongs to the thread that waited, so Unlock must run on
        /// that thread, and that thread can wait again without blocking.
        /// </summary>
        public void Lock()
        {
            fLockMutex!.WaitOne();
        }

        public void Unlock()
        {
            fLockMutex!.ReleaseMutex();
        }

        private T GetSharedValue<T>(int Offset) where T : struct
        {
            T lret = default(T); 

            Lock();
            try {
                fAccessor!.Read<T>(Offset, out lret);
            }
            finally {
                Unlock();
            }
            return lret; 
        }

        /// <summary>
        /// Takes the mutex only when no BeginUpdate batch is open, because an open batch already
        /// holds it.
        /// </summary>
        private void SetSharedValue<T>(int Offset, T Value) where T : struct
        {
            if (fUpdateCounter == 0)
                Lock();
            try {
                fAccessor!.Write<T>(Offset, ref Value);
            }
            finally {
                if (fUpdateCounter == 0)
                    Unlock();
            }
        }

        /// <summary>
        /// Reads a 4-byte length at Offset, then that many UTF-8 bytes after it; a zero or negative
        /// length yields an empty string.
        /// </summary>
        private string GetSharedString(int Offset)
        {
            string lret = "";

            Lock();
            try {
                int lLen = fAccessor!.ReadInt32(Offset);
                if (lLen > 0)
                {
                    byte[] lData = new byte[lLen];
                    fAccessor.ReadArray<byte>(Offset + 4, lData, 0, lLen);
                    lret = Encoding.UTF8.GetString(lData);
                }
            }
            finally {
                Unlock();
            }
            return lret;
        }

        /// <summary>
        /// Stores the UTF-8 byte count and then the bytes, so "é" becomes length 2 plus two bytes.
        /// An empty string writes only length 0; older bytes stay in place but are not read.
        /// </summary>
        private void SetSharedString(int Offset, string Value)
        {
            if (fUpdateCounter == 0)
                Lock();
            try {
                byte[] lData = Encoding.UTF8.GetBytes(Value);
                int lLen = lData.Length;
                fAccessor!.Write(Offset, lLen);
                if (lLen > 0)
                    fAccessor.WriteArray<byte>(Offset + 4, lData, 0, lLen);
            }
            finally {
                if (fUpdateCounter == 0)
                    Unlock();
            }
        }

        public int Signature
        {
            get {return GetSharedValue<int>(coSignatureOffset);}
            private set {SetSharedValue<int>(coSignatureOffset, value);}
        }

        public InpCoreState State
        {
            get {return (InpCoreState)GetSharedValue<int>(coStateOffset);}
            set {SetSharedValue<int>(coStateOffset, (int)value);}
        }

        public double ProgressPercent 
        {
            get {return GetSharedValue<double>(coProgressOffset) ;}
            set {SetSharedValue<double>(coProgressOffset, value) ;}
        }

        public string CLDProjectFile
        {
            get { return GetSharedString(coCLDProjectFileNameOffset); }
            set { SetSharedString(coCLDProjectFileNameOffset, value); }
        }

        public int CLDProjectTag { get; set; }

        /// <summary>
        /// The getter returns this instance's last set value, not the shared memory, so a change
        /// made by another process is not seen here.
        /// </summary>
        public int TranslatingCLDFile
        {
            get { return fTranslatingCLDFile; }
            set { SetSharedValue<int>(coTranslatingCLDFileOffset, value); fTranslatingCLDFile = value; }
        }

        public int TranslatingCLDCommand
        {
            get { return fTranslatingCLDCommand; }
            set { SetSharedValue<int>(coTranslatingCLDCommandOffset, value); fTranslatingCLDCommand = value; }
        }

        public bool IsTranslationSuccess
        {
            get { return GetSharedValue<bool>(coIsTranslationSuccessOffset); }
            set { SetSharedValue<bool>(coIsTranslationSuccessOffset, value); }
        }

        public string MessageListFileName
        {
            get { return GetSharedString(coMessageListFileNameOffset); }
            set { SetSharedString(coMessageListFileNameOffset, value); }
        }

        public int MessageCount
        {
            get { return GetSharedValue<int>(coMessageCountOffset); }
            set { SetSharedValue<int>(coMessageCountOffset, value); }
        }

        public int NCFileCount
        {
            get { return GetSharedValue<int>(coNCFileCountOffset); }
            set { SetSharedValue<int>(coNCFileCountOffset, value); }
        }

        public string GetNCFileTmpName(int index)
        {
            return GetSharedString(coNCFileTmpNameOffset + index * cNCFileRecSize);
        }

        public void SetNCFileTmpName(int index, string value)
        {
            SetSharedString(coNCFileTmpNameOffset + index * cNCFileRecSize, value);
        }

        public string GetNCFileOutputName(int index)
        {
            return GetSharedString(coNCFileOutputNameOffset + index * cNCFileRecSize);
        }

        public void SetNCFileOutputName(int index, string value)
        {
            SetSharedString(coNCFileOutputNameOffset + index * cNCFileRecSize, value);
        }

        public bool GetNCFileIsBinary(int index)
        {
            return GetSharedValue<bool>(coNCFileIsBinaryOffset + index * cNCFileRecSize);
        }

        public void SetNCFileIsBinary(int index, bool value)
        {
            SetSharedValue<bool>(coNCFileIsBinaryOffset + index * cNCFileRecSize, value);
        }

        public string GetNCFileDescription(int index)
        {
            return GetSharedString(coNCFileDescriptionOffset + index * cNCFileRecSize);
        }

        public void SetNCFileDescription(int index, string value)
        {
            SetSharedString(coNCFileDescriptionOffset + index * cNCFileRecSize, value);
        }

        /// <summary>
        /// The first call takes the mutex and later calls only count, so several setters run under
        /// one lock. Every call needs a matching EndUpdate on the same thread, because the mutex
        /// belongs to the thread that took it.
        /// </summary>
        public void BeginUpdate()
        {
            if (fUpdateCounter == 0)
                Lock();
            fUpdateCounter++;
        }

        /// <summary>
        /// The call that brings the count back to zero releases the mutex.
        /// </summary>
        public void EndUpdate()
        {
            fUpdateCounter--;
            if (fUpdateCounter == 0)
                Unlock();
        }
    }
}
