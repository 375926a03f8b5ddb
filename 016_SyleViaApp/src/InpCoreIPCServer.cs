/*
 * Exposes the application over a shared-memory server. Each request starts with an object id and a
 * method id followed by that method's arguments, and HandleRequest reads them in order and writes
 * any result to the response. Application commands go to InpCoreApplication, while PostLoader
 * commands inspect postprocessor files without making them current. The three translation commands
 * only start async tasks and answer at once, so clients track progress through the shared state
 * data whose location cmGetCurrentStateSharedFileID reports. Application must be assigned before
 * Start, because the handlers use it without a null check.
 */
using IPCUtils.SharedMemIPC;
using System.Diagnostics;

namespace SyleVia.App
{
    public class InpCoreIPCServer
    {
        /// <summary>
        /// Shared memory size, 0x8000 = 32768, passed to SharedMemServer together with the name.
        /// </summary>
        const Int32 DefaultSharedMemSize = 0x8000;
        const Int32 ConnectTimeout = 5000;

        /// <summary>
        /// Object id for application commands; the cm constants below it are method ids within this
        /// object.
        /// </summary>
        const Int32 coApplication = 1;
        const Int32 cmIsRunning = 1;
        const Int32 cmTerminate = 2;
        const Int32 cmGetCurrentStateSharedFileID = 3;
        const Int32 cmOpenPostprocessor = 4;
        const Int32 cmClosePostprocessor = 5;
        const Int32 cmSetPostprocessorSettings = 6;
        const Int32 cmOpenCLDataProjectFile = 7;
        const Int32 cmCloseCLDataProjectFile = 8;
        const Int32 cmAddCLDataBreakpoint = 9;
        const Int32 cmDeleteCLDataBreakpoint = 10;
        const Int32 cmClearCLDataBreakpoints = 11;
        const Int32 cmInitCLDProjectTranslation = 12;
        const Int32 cmRunCLDProjectTranslation = 13;
        const Int32 cmFinalizeCLDProjectTranslation = 14;
        const Int32 cmSetCLDProjectTag = 15;

        /// <summary>
        /// Object id for postloader queries. Its method ids reuse the values 1 to 3, so a method id
        /// has meaning only together with the object id.
        /// </summary>
        const Int32 coPostLoader = 2;
        const Int32 cmGetSettingsOfPostprocessor = 1;
        const Int32 cmIsCorrectPostprocessorDll = 2;
        const Int32 cmGetPostSettingsStringAndClassName = 3;

        private SharedMemServer fServer;
        private InpCoreApplication? fApplication;

        public InpCoreIPCServer(String SharedFileName)
        {
            fServer = new SharedMemServer(SharedFileName, DefaultSharedMemSize);
            // Every request arrives through this callback.
            fServer.OnHandleRequest = new HandleRequestProc(HandleRequest);
        }

        public InpCoreApplication? Application
        {
            get { return fApplication; }
            set { fApplication = value; }
        }

        public void Start()
        {
            fServer.Start();
        }

        public void Stop()
        {
            fServer.Stop();
        }

        private void HandleRequest(Stream Request, Stream Response, ref DelayedProcedure? DelayedProc)
        {
            // Both ids are read before dispatch, and the rest of the request layout depends on the
            // pair. Unknown pairs leave the response empty.
            Int32 objID = IPCStream.ReadInt(Request);
            Int32 methodID = IPCStream.ReadInt(Request);        //request process procedure
            switch (objID)
            {
                case coApplication:
                    {
                        switch (methodID)
                        {
                            // Answers true whenever a request can be handled, which serves as a
                            // liveness check.
                            case cmIsRunning:
                                IPCStream.WriteBool(Response, true);
                                break;
                            case cmTerminate:
                                // Termination is handed back through DelayedProc instead of being
                                // called inside the handler. Terminate only flags the main loop,
                                // which then waits for tasks and stops this server.
                                DelayedProc = delegate ()
                                {
                                    Application.Terminate();
                                };
                                break;
                            case cmGetCurrentStateSharedFileID:
                                {
                                    // The response is the shared data directory string followed by
                                    // the process id int, in that order.
                                    var sharedFileDir = InpCoreSharedData.Singletone.SharedFileDir;
                                    var processID = Process.GetCurrentProcess().Id;
                                    IPCStream.WriteString(Response, sharedFileDir);
                                    IPCStream.WriteInt(Response, processID);
                                    break;
                                }
                            case cmOpenPostprocessor:
                                {
                                    // The request carries the postprocessor path; the response is
                                    // a single bool from OpenPostprocessor.
                                    var postGlobalFileName = IPCStream.ReadString(Request);
                                    var ret = Application.OpenPostprocessor(postGlobalFileName);
                                    IPCStream.WriteBool(Response, ret);
                                    break;
                                }
                            case cmClosePostprocessor:
                                {
                                    Application.ClosePostprocessor();
                                    break;
                                }
                            case cmSetPostprocessorSettings:
                                {
                                    var postSettingsXMLString = IPCStream.ReadString(Request);
                                    var ret = Application.SetPostprocessorSettings(postSettingsXMLString);
                                    IPCStream.WriteBool(Response, ret);
                                    break;
                                }
                            case cmOpenCLDataProjectFile:
                                {
                                    var CLDataProjectFileName = IPCStream.ReadString(Request);
                                    // The request is the project path followed by a bool array of
                                    // enabled flags, matched to cutter files by index.
                                    var CheckedCLDFiles = IPCStream.ReadArray<Boolean>(Request, 1);
                                    var ret = Application.OpenCLDataProjectFile(CLDataProjectFileName, CheckedCLDFiles);
                                    IPCStream.WriteBool(Response, ret);
                                    break;
                                }
                            case cmCloseCLDataProjectFile:
                                {
                                    Application.CloseCLDataProjectFile();
                                    break;
                                }
                            case cmAddCLDataBreakpoint:
                                {
                                    // Breakpoints are addressed by file index and then command
                                    // index, read in that order.
                                    var fileInd = IPCStream.ReadInt(Request);
                                    var commInd = IPCStream.ReadInt(Request);
                                    Application.AddCLDataBreakpoint(fileInd, commInd);
                                    break;
                                }
                            case cmDeleteCLDataBreakpoint:
                                {
                                    var fileInd = IPCStream.ReadInt(Request);
                                    var commInd = IPCStream.ReadInt(Request);
                                    Application.DeleteCLDataBreakpoint(fileInd, commInd);
                                    break;
                                }
                            case cmClearCLDataBreakpoints:
                                {
                                    Application.ClearCLDataBreakpoints();
                                    break;
                                }
                            case cmInitCLDProjectTranslation:
                                {
                                    // Returns true once the task is started, not the step result;
                                    // clients poll the shared state for completion.
                                    var ret = Application.InitCLDProjectTranslationAsync();
                                    IPCStream.WriteBool(Response, ret);
                                    break;
                                }
                            case cmRunCLDProjectTranslation:
                                {
                                    var ret = Application.RunCLDProjectTranslationAsync();
                                    IPCStream.WriteBool(Response, ret);
                                    break;
                                }
                            case cmFinalizeCLDProjectTranslation:
                                {
                                    var ret = Application.FinalizeCLDProjectTranslationAsync();
                                    IPCStream.WriteBool(Response, ret);
                                    break;
                                }
                            case cmSetCLDProjectTag:
                                {
                                    // The tag is a single int, and no response is written.
                                    var cldProjectTag = IPCStream.ReadInt(Request);
                                    Application.SetCLDProjectTag(cldProjectTag);
                                    break;
                                }
                        }
                        break;
                    }
                case coPostLoader:
                    {
                        switch (methodID)
                        {
                            case cmGetSettingsOfPostprocessor:
                                {
                                    // On failure the response is false alone; on success it is
                                    // true followed by the settings XML string.
                                    var filename = IPCStream.ReadString(Request);
                                    string settingsXMLString;
                                    if (PostLoader.GetPostSettingsString(filename, out settingsXMLString))
                                    {
                                        IPCStream.WriteBool(Response, true);
                                        IPCStream.WriteString(Response, settingsXMLString);
                                    }
                                    else
                                    {
                                        IPCStream.WriteBool(Response, false);
                                    }      
                                    break;
                                }
                            case cmIsCorrectPostprocessorDll:
                                {
                                    var filename = IPCStream.ReadString(Request);
                                    // Checks the file without making it the current postprocessor;
                                    // the response is one bool.
                                    var ret = PostLoader.IsCorrectPostprocessorDll(filename);
                                    IPCStream.WriteBool(Response, ret);
                                    break;
                                }
                            case cmGetPostSettingsStringAndClassName:
                                {
                                    var filename = IPCStream.ReadString(Request);
                                    string settingsXMLString, className;
                                    // On success the response is true, then the settings string,
                                    // then the class name; on failure it is false alone.
                                    if (PostLoader.GetPostSettingsStringAndClassName(filename, out settingsXMLString, out className))
                                    {
                                        IPCStream.WriteBool(Response, true);
                                        IPCStream.WriteString(Response, settingsXMLString);
                                        IPCStream.WriteString(Response, className);
                                    }
                                    else
                                    {
                                        IPCStream.WriteBool(Response, false);
                                    }
                                    break;
                                }
                        }
                        break;
                    }
            }
        }
    }
}
