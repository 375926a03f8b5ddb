/*
 * Sends requests to a separate viewer process over a shared-memory channel, and adds helpers for
 * reading files out of containers and for staged progress values. CLDViewerClient writes each
 * request as a field code, then a command code, then arguments, using a delegate, and can read a
 * reply with a second delegate. StartCLDViewer launches the viewer executable from the application
 * base directory and then polls IsRunning. TFileContainerExplorer needs its static GetShell
 * delegate to be assigned before LoadFile is called. ProgressCounter maps finished-item counts
 * inside a stage onto that stage's percentage band.
 */
using System;
using System.IO;
using System.Threading;
using System.Diagnostics;
using STInpCLDataInterface;
using STInpCLDataCommands;
using SyleVia.SDK;
using STCustomPropTypes;
using IPCUtils.SharedMemIPC;
using Geometry.GeWatchDNClient;
namespace SyleVia.App
    {
    public class CLDViewerClient
        {
        const string fSharedFileName = "STCLDViewer";
        const int fSharedMemSize = 32 * 1024;
        const int fWaitTimeout = 5 * 1000;

        /// <summary>
        /// Field codes pick the target area on the receiving side. Command codes 1 and 2 are used
        /// in both fields, so a command only has meaning together with the field code written
        /// before it.
        /// </summary>
        readonly static int field_Application = 1;
        readonly static int field_MessageList = 2;

        readonly static int com_IsRunning = 1;
        readonly static int com_Terminate = 2;
        readonly static int com_StartDebugSession = 3;
        readonly static int com_SetActiveCLDProject = 4;

        readonly static int com_AddMessage = 1;
        readonly static int com_ClearMessages = 2;

        SharedMemClient fClient;

        public CLDViewerClient()
            {
            fClient = new SharedMemClient(fSharedFileName, fSharedMemSize);
            }

        /// <summary>
        /// The finalizer disposes the shared-memory client. No other member releases it.
        /// </summary>
        ~CLDViewerClient()
            {
            fClient.Dispose();
            fClient = null;
            }

        /// <summary>
        /// When ReadResponse is null, no reply is parsed. The result is whatever
        /// fClient.SendRequest reports within fWaitTimeout.
        /// </summary>
        bool SendRequest(HandleStreamProc WriteRequest, HandleStreamProc ReadResponse = null)
            {
            return fClient.SendRequest(WriteRequest, ReadResponse, fWaitTimeout);
            }


        public bool IsRunning()
            {
            bool running = false;

            HandleStreamProc WriteProc = delegate (Stream stream)
                {
                IPCStream.WriteInt(stream, field_Application);
                IPCStream.WriteInt(stream, com_IsRunning);
                };

            HandleStreamProc ReadProc = delegate (Stream stream)
                {
                running = IPCStream.ReadBool(stream);
                };

            // This is true only if the request succeeded and the reply said the viewer is running.
            // A failed or timed-out request gives false even if the viewer is up.
            return SendRequest(WriteProc, ReadProc) && running;
            }


        public bool Terminate()
            {
            // A viewer that is not running counts as already terminated, so no request is sent.
            if (!IsRunning())
                return true;

            HandleStreamProc WriteProc = delegate (Stream stream)
                {
                IPCStream.WriteInt(stream, field_Application);
                IPCStream.WriteInt(stream, com_Terminate);
                };

            // No reply is read here, so true only means SendRequest reported success.
            if (SendRequest(WriteProc))
                return true;

            return false;
            }


        public bool StartCLDViewer()
            {
            if (IsRunning())
                return true;

            bool res = false;

            try
                {
                // BaseDirectory is joined to the file name by plain concatenation, and GetFullPath
                // then normalizes the result.
                Process proc = Process.Start(Path.GetFullPath(AppDomain.CurrentDomain.BaseDirectory + "CLDViewer.exe"));
                res = proc != null;

                if (res)
                    {
                    // The method waits 3 seconds and checks, then waits 2 seconds more and checks
                    // once again. It gives up after about 5 seconds plus the time taken by the two
                    // requests.
                    Thread.Sleep(3000);

                    res = IsRunning();
                    if (!res)
                        {
                        Thread.Sleep(2000);
                        res = IsRunning();
                        }
                    }
                }
            catch (Exception)
                {
                // Any exception from launching or polling is reported as false.
                res = false;
                }

            return res;
            }


        public void AddMessage(LogMessageType msgType, string Msg)
            {
            HandleStreamProc WriteProc = delegate (Stream stream)
                {
                IPCStream.WriteInt(stream, field_MessageList);
                IPCStream.WriteInt(stream, com_AddMessage);
                IPCStream.WriteInt(stream, (int)msgType);
                IPCStream.WriteString(stream, Msg);
                };

            // The send result is ignored, so a message is dropped without notice if the viewer
            // does not answer.
            SendRequest(WriteProc);
            }



        public void ClearMessages()
            {
            HandleStreamProc WriteProc = delegate (Stream stream)
                {
                IPCStream.WriteInt(stream, field_MessageList);
                IPCStream.WriteInt(stream, com_ClearMessages);
                };

            SendRequest(WriteProc);
            }


        public void StartDebugSession(string PostFileName)
            {
            HandleStreamProc WriteProc = delegate (Stream stream)
                {
                IPCStream.WriteInt(stream, field_Application);
                IPCStream.WriteInt(stream, com_StartDebugSession);

                // The payload order is process id, shared file directory, then post file name. The
                // receiver has to read the values in that order.
                IPCStream.WriteInt(stream, Process.GetCurrentProcess().Id);
                IPCStream.WriteString(stream, InpCoreSharedData.Singletone.SharedFileDir);
                IPCStream.WriteString(stream, PostFileName);
                };

            SendRequest(WriteProc);
            }


        public void OpenCLDataFile(string CLDataFileName, string stcxFileName)
            {
            HandleStreamProc WriteProc = delegate (Stream stream)
                {
                IPCStream.WriteInt(stream, field_Application);
                IPCStream.WriteInt(stream, com_SetActiveCLDProject);

                // The CL data file name goes first, then the stcx file name.
                IPCStream.WriteString(stream, CLDataFileName);
                IPCStream.WriteString(stream, stcxFileName);
                };

            SendRequest(WriteProc);
            }
        }



    #region GEDataReader
    //**************************************************************
    internal class TFileContainerExplorer
        {
        public static TGetInpCLDShell GetShell;


        /// <summary>
        /// A path counts as inside a container only when one of the four extensions is directly
        /// followed by '/', compared case-insensitively. A bare "x.stc" returns false.
        /// </summary>
        public static bool IsContainerPath(string path)
            {
            if (string.IsNullOrEmpty(path))
                return false;

            return
                path.Contains(".stfc/", StringComparison.CurrentCultureIgnoreCase) ||
                path.Contains(".stc/", StringComparison.CurrentCultureIgnoreCase) ||
                path.Contains(".stcp/", StringComparison.CurrentCultureIgnoreCase) ||
                path.Contains(".stcp.~back/", StringComparison.CurrentCultureIgnoreCase);
            }


        public static string ExtractContainerFileName(string fullName, string containerExt = "")
            {
            string res = "";

            string lstr = fullName.ToLower();
            string lext = containerExt.ToLower();

            // The search runs on the lowercased strings, but the result is copied from the
            // original-case name. With the default empty extension, the search string is just "/".
            int pos = GeneralUtils.STDefLib.STDef.Pos(lext + "/", lstr, 0);
            if (pos >= 0)
                {
                res = GeneralUtils.STDefLib.STDef.Copy(fullName, 0, pos + lext.Length - 1);
                }
            else if (!string.IsNullOrEmpty(lext) && lstr.EndsWith(lext))
                {
                res = fullName;
                }

            return res;
            }


        public unsafe static MemoryStream LoadFile(string fileName)
            {
            MemoryStream res = null;

            // If GetShell has not been assigned, this call throws. If it returns null, the method
            // returns null.
            IInpCLDShell shell = GetShell();
            if (shell == null)
                return res;

            IStream file = shell.GetContainerFileReadStream(fileName);
            if (file != null)
                {
                System.Runtime.InteropServices.ComTypes.IStream comStream = (System.Runtime.InteropServices.ComTypes.IStream)file;

                int cnt = 0;
                // Reading continues only while a read fills the whole buffer. For a 25 MB file the
                // reads are 10, 10 and 5 MB, and the short read stops the loop. For exactly 20 MB,
                // a third read of 0 bytes stops it.
                int len = 10 * 1024 * 1024;     //10 Mb per iteration

                byte[] buffer = new byte[len];

                do
                    {
                    comStream.Read(buffer, len, (IntPtr)(&cnt));
                    if (cnt > 0)
                        {
                        // The stream is created only when bytes arrive, so an empty file gives
                        // null, not an empty stream.
                        if (res == null)
                            res = new MemoryStream();

                        res.Write(buffer, 0, cnt);
                        }
                    }
                while (cnt >= len);

                // The stream is rewound so callers read from the start.
                if (res != null)
                    res.Position = 0;
                }

            return res;
            }


        /// <summary>
        /// Returns null when LoadFile produced nothing.
        /// </summary>
        public static byte[] LoadFileBytes(string fileName)
            {
            byte[] res = null;

            using (MemoryStream stream = LoadFile(fileName))
                {
                if (stream != null)
                    res = stream.ToArray();
                }

            return res;
            }
        }
    #endregion GEDataReader

    internal struct ProgressCounter
        {
        /// <summary>
        /// Stage i spans from stagePercents[i] to stagePercents[i+1], so only stage values 0 to 2
        /// index the table safely.
        /// </summary>
        static float[] stagePercents = { 0, 5, 95, 100 };

        long current;
        long total;
        TProgressStage curStage;

        public void SetStage(TProgressStage stage)
            {
            curStage = stage;
            Clear();
            }

        public void Clear()
            {
            current = 0;
            // total starts at 1 rather than 0, so GetProgress never divides by zero before Catch
            // is called.
            total = 1;
            }

        /// <summary>
        /// Adds the number of items expected in the current stage to the total.
        /// </summary>
        public void Catch(long count)
            {
            total += count;
            }

        public void Count()   // next item has been done
            {
            current++;
            }

        public float GetProgress()   // from 0.0 to 100.0
            {
            float from = stagePercents[(int)curStage];
            float to = stagePercents[(int)curStage + 1] - from;

            // Example for stage 1, which spans 5 to 95 and so has a width of 90. After Catch(9),
            // total is 10. With current at 5, progress is 5 + 5*90/10 = 50.
            return from + ((current * to) / total);
            }
        }
    }
