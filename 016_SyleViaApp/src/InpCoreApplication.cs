/*
 * Hosts the postprocessing core process: Run parses arguments, opens the log, attaches a CLData
 * reader, chooses batch mode or an IPC-driven main loop, and then tears everything down in a fixed
 * order. Translation has three steps (Init, Run and Finalize) that work on an opened postprocessor
 * and CLData project, and each step publishes its result and a state through the InpCoreSharedData
 * singleton. The async variants start those steps as tasks. Batch mode polls the shared state
 * until a step settles, while the main loop waits for all recorded tasks before stopping its IPC
 * server. The project context and the translator hold links to each other, which Finalize and
 * Close undo.
 */
using SyleVia.SDK;
using Geometry;
using Geometry.GeWatchDNClient;
using GeneralUtils.STDefLib;
using IPCUtils.SharedMemIPC;
using STInpCLDataCommands;
using STInpCLDataInterface;
using System.Diagnostics;

namespace SyleVia.App
{
    /// <summary>
    /// Registers itself as the input box factory on construction, but CreateInputBox only works
    /// after Run has created the UI application.
    /// </summary>
    public class InpCoreApplication : IInputBoxFactory
    {
        private InAppParams fParams;
        private TPostprocessor? fPost;
        /// <summary>
        /// Open CLData project. While this is non-null, OpenCLDataProjectFile refuses to open a
        /// second project.
        /// </summary>
        private CAMCLDProjectContext? fProjectContext;
        /// <summary>
        /// Translator for the open project. It exists from InitCLDProjectTranslation until
        /// FinalizeCLDProjectTranslation clears it, and its presence decides whether a finalize
        /// step runs.
        /// </summary>
        private STInpCLDTranslator? fCLDTranslator;
        private CLDViewerClient? fCLDViewer;
        private PostLogger? fLogger;
        /// <summary>
        /// Termination counter, changed only through Interlocked; any nonzero value ends the
        /// StartMainLoop polling loop.
        /// </summary>
        private int fTerminated;
        private TNCStorageManager? fNCStorages;
        private InpCoreUIApplication? fInpCoreUIApplication;
        /// <summary>
        /// Tasks started by the async translation methods; StartMainLoop waits for all of them
        /// before stopping the IPC server.
        /// </summary>
        private List<Task> fStartedTasks;
        /// <summary>
        /// Backing field for the lazily attached CLDataReader property.
        /// </summary>
        private CAMCLDataReader? fCLDataReader;

        public InpCoreApplication()
        {
            fTerminated = 0;
            fParams = new InAppParams();
            fCLDViewer = null;
            // Global registration so that shared code obtains input boxes from this instance,
            // which forwards to the UI application created in Run.
            CommonFuncs.InputBoxFactory = this;
        }

        public TPostprocessor? Postprocessor
        {
            get { return fPost; }
        }

        string GetAppTempDir()
        {
            // Per-process folder under the system temp path; for process 1234 it is
            // <temp>STInpCore\p1234. It holds shared data, the message list and NC storage.
            return Path.GetTempPath() + @"STInpCore\p" + Process.GetCurrentProcess().Id.ToString();
        }

        string GetAppLogFileName()
        {
            // Month-day, hour-minute-second and the process id give each run a distinct log file
            // name.
            var fileName = $"InpCore_{DateTime.Now.ToString("MM-dd_H-mm-ss")}_p{Process.GetCurrentProcess().Id.ToString()}.log";
            if (String.IsNullOrEmpty(fParams.LogsDir))
            {
                fileName = Path.GetTempPath() + @"STInpCore\Log\" + fileName;
            }
            else
            {
                // The trailing separator is trimmed so that the appended backslash is not doubled.
                fileName = Path.TrimEndingDirectorySeparator(fParams.LogsDir) + @"\InpCore\" + fileName;
            }
            return fileName;
        }

        public void Run(string[] args)
        {
            //parce application arguments
            fParams.ParseArgs(args);
            // Logging starts right after argument parsing, so LogArgs and every later step are
            // recorded in the file chosen from the parsed parameters.
            InpLog.Initialize(GetAppLogFileName());
            InpLog.Info($"Application started: {Environment.ProcessPath}");
            fParams.LogArgs(args);

            // The getter reads CLDataReader.Shell each time it is called, so the reader is
            // resolved, and attached if needed, when the shell is used rather than now.
            var fileshell = new TGetInpCLDShell(() => CLDataReader.Shell);
            TFileContainerExplorer.GetShell = fileshell;

            //create common data
            InpCoreSharedData.InitSingletone(GetAppTempDir());
            InpCoreSharedData.Singletone.IsBatchMode = fParams.BatchMode;

            fLogger = new PostLogger(Path.Combine(GetAppTempDir(), "MessageList.txt"));
            fInpCoreUIApplication = new InpCoreUIApplication();
            fStartedTasks = new List<Task>();

            //set reader parameters
            if (CLDataReader == null)
                return;
            // Reaching here means the reader attached. The early return above happens before the
            // try block, so the finally cleanup does not run on that path.
            if (!String.IsNullOrEmpty(fParams.Token))
            {
                CLDataReader.SetToken(fParams.Token);
            }
            // Viewer mode opens a debug-postprocessors session; other modes select the
            // postprocessor file and begin NC generation. The finally block ends whichever session
            // was begun here.
            if (fParams.CLDViewerMode)
            {
                CLDataReader.Shell.BeginDebugPostprocessors();
            }
            else
            {
                CLDataReader.Shell.SetCurrentPostprocessor(fParams.PostFileName);
                CLDataReader.Shell.BeginGenerateNC();
            }

            try
            {
                //is allowed
                var ret = CLDataReader.Shell.GetProcessStatus();
                // A nonzero status from the shell stops processing before any mode runs; the code
                // is only logged.
                if (ret != 0)
                {
                    Log.Error("This variant of postprocessing is not available under the terms of your license. Error code: " + ret.ToString());
                }
                //run
                else if (!fParams.BatchMode && !fParams.CLDViewerMode && !fParams.ServiceMode)
                {
                    // With no mode flag, only a warning is logged and Run goes straight on to
                    // cleanup.
                    InpLog.Warning("Specify '-batchmode', '-cldviewermode' or '-servicemode' argument");
                }
                else if (fParams.BatchMode)
                {
                    RunInBatchMode();
                }
                else
                {
                    // Reached for viewer or service mode; both are driven through the IPC server.
                    StartMainLoop();
                }
                // The UI is closed only on normal completion, while Dispose in finally runs in
                // every case.
                fInpCoreUIApplication.Close();
            }
            finally
            {
                CLDCommand.FinalizeClass();
                fInpCoreUIApplication.Dispose();
                //free reader
                if (fParams.CLDViewerMode)
                {
                    CLDataReader.Shell.EndDebugPostprocessors();
                }
                else
                {
                    CLDataReader.Shell.EndGenerateNC();
                }
                // The setter detaches the current reader before clearing it.
                CLDataReader = null;
                // Garbage collection and pending finalizers are forced before the logger and
                // shared data are torn down.
                GC.Collect();
                GC.WaitForPendingFinalizers();
                fLogger.Dispose();
                InpCoreSharedData.FinalizeSingletone();
            }
            
            InpLog.Info("InpCore application finished");
            InpLog.UnInifialize();
        }

        private void StartMainLoop()
        {
            // Initializing is published before the viewer and server exist. Idle is set just
            // before the server starts, so the first client request sees a ready state.
            InpCoreSharedData.Singletone.State = InpCoreState.Initializing;
            //prepare cld viewer
            if (fParams.CLDViewerMode)
            {
                if (!File.Exists(fParams.PostFileName))
                {
                    // Exit code 2 marks a missing postprocessor file and 1 marks a viewer that
                    // would not start; in both cases no IPC server is created.
                    Environment.ExitCode = 2;
                    InpLog.Error($"Postprocessor file not found: {fParams.PostFileName}");
                    return;
                }
                fCLDViewer = new CLDViewerClient();
                if (!fCLDViewer.StartCLDViewer())
                {
                    Environment.ExitCode = 1;
                    InpLog.Error("Cannot start CLDViewer.exe");
                    fCLDViewer = null;
                    return;
                }
                // The GeWatch client is initialized only in viewer mode and is freed after the
                // loop under the same condition.
                STGeWatchClient.Initialize();
            }

            //prepare main ipc server
            var srv = new InpCoreIPCServer(fParams.SharedFileName + Environment.ProcessId.ToString());
            // The server name is the shared file name plus this process id, so clients must know
            // the id. Handlers dereference Application, so it is set before Start.
            srv.Application = this;
            InpCoreSharedData.Singletone.State = InpCoreState.Idle;
            srv.Start();
            
            //start cldviewer debug session
            if (fParams.CLDViewerMode)
            {
                // The debug session and the optional CLData file are opened only after the server
                // is running.
                fCLDViewer.StartDebugSession(fParams.PostFileName);
                if (!String.IsNullOrEmpty(fParams.CLDataFileName))
                {
                    fCLDViewer.OpenCLDataFile(fParams.CLDataFileName, fParams.StcxFileName);
                }
            }
            //wait termination
            while (fTerminated == 0)
            {
                // Polls twice a second. Termination comes either from Terminate, reached by the
                // IPC cmTerminate command, or from a worker setting the shared state to
                // Terminated.
                Thread.Sleep(500);
                if (InpCoreSharedData.Singletone.State == InpCoreState.Terminated)
                    Terminate();
            }
            // Pending translation tasks finish before the state is marked Terminated and the
            // server stops, so running steps complete before shutdown.
            Task.WaitAll(fStartedTasks.ToArray());
            InpCoreSharedData.Singletone.State = InpCoreState.Terminated;
            srv.Stop();
            if (fParams.CLDViewerMode)
            {
                STGeWatchClient.Free();
            }
        }

        public void Terminate()
        {
            InpLog.Info("Terminating application");
            // Interlocked makes the increment visible to the polling thread; repeated calls just
            // raise the counter.
            Interlocked.Increment(ref fTerminated);
        }

        private void RunInBatchMode()
        {
            InpCoreSharedData.Singletone.State = InpCoreState.Initializing;
            // Batch mode needs the postprocessor loaded first; on failure it returns without
            // touching the CLData file.
            if (!OpenPostprocessor(fParams.PostFileName))
            {
                Log.Error($"Cannot load postprocessor file: {fParams.PostFileName}");
                return;
            }
            //input params
            if (!String.IsNullOrEmpty(fParams.PostSettingsFile) && File.Exists(fParams.PostSettingsFile))
            {
                var postSettings = File.ReadAllText(fParams.PostSettingsFile);
                if (!String.IsNullOrEmpty(postSettings))
                {
                    SetPostprocessorSettings(postSettings);
                }
            }

            // Runs the async steps and blocks on them through WaitForAsyncTranslation, so the
            // postprocessor is closed only after translation settles.
            FullTranslateCLDataAsync(fParams.CLDataFileName);
            ClosePostprocessor();
            InpCoreSharedData.Singletone.State = InpCoreState.Terminated;
        }

        public IInputBox CreateInputBox()
        {
            // fInpCoreUIApplication is created in Run; a call before that fails the assertion in
            // debug builds.
            System.Diagnostics.Debug.Assert(fInpCoreUIApplication != null);
            return fInpCoreUIApplication.CreateInputBox();
        }

        private bool IsFileOrContainerExists(String fileName)
        {
            bool fileExists = File.Exists(fileName);
            if (!fileExists)
            {
                // For a path inside a container, the path is cut after the first matching
                // extension and the container file itself is checked. Markers are tried in the
                // order .stfc/, .stc/, .stcp/, .stcp.~back/, and stfc_len is each extension's
                // length without the slash. For example, C:\p\a.stc/x.dll is checked as the prefix
                // ending in a.stc.
                int fp = STDef.Pos(@".stfc/", fileName);
                int stfc_len = 5;
                if (fp < 0)
                {
                    fp = STDef.Pos(@".stc/", fileName);
                    stfc_len = 4;
                }
                if (fp < 0)
                {
                    fp = STDef.Pos(@".stcp/", fileName);
                    stfc_len = 5;
                }
                if (fp < 0)
                {
                    fp = STDef.Pos(@".stcp.~back/", fileName);
                    stfc_len = 11;
                }
                if (fp > 0)
                {
                    fileExists = File.Exists(STDef.Copy(fileName, 0, fp + stfc_len));
                }
            }
            return fileExists;
        }

        public bool OpenPostprocessor(String PostFileName)
        {
            InpLog.Info("Postprocessor opening: " + PostFileName);
            bool ret = false;
            if (IsFileOrContainerExists(PostFileName))
            {
                // A new NC storage manager in the process temp dir is created on each open, even
                // when loading then fails. True is returned only when the loader yields a
                // postprocessor.
                fNCStorages = new TNCStorageManager(GetAppTempDir());
                fPost = PostLoader.CreatePost(PostFileName);
                ret = (fPost != null);
            }
            return ret;
        }

        public void ClosePostprocessor()
        {
            // Only drops the references; no disposal is called here.
            fPost = null;
            fNCStorages = null;
            InpLog.Info("Postprocessor closed");
        }

        public bool SetPostprocessorSettings(String PostSettingsXMLString)
        {
            if (fPost == null)
            {
                return false;
            }
            // The settings text is logged whether or not the assignment succeeded; the return
            // value reports which.
            var ret = fPost.Settings.AssignUserDefinedParameters(PostSettingsXMLString);
            InpLog.Info($"Postprocessor settings assigned: \n\r{PostSettingsXMLString}");
            return ret;
        }

        internal CAMCLDataReader? CLDataReader
        {
            get
            {
                // Attach is retried on every get while it keeps failing; each failure is logged
                // and yields null.
                if(fCLDataReader == null)
                {
                    fCLDataReader = new CAMCLDataReader();
                    if(!fCLDataReader.Attach())
                    {
                        InpLog.Error("Cannot create CAMCLDataReader");
                        fCLDataReader = null;
                    }                    
                }
                return fCLDataReader;
            }
            set
            {
                // Replacing the reader detaches the old one first; Run assigns null here to
                // release it.
                if(fCLDataReader != null)
                {
                    fCLDataReader.Detach();
                }
                fCLDataReader = value;
            }
        }

        public bool OpenCLDataProjectFile(String CLDataProjectFileName, bool[]? CheckedFiles)
        {
            bool ret = false;
            // Only one project can be open; a second open is refused until CloseCLDataProjectFile
            // clears the context.
            if (CLDataReader == null || fProjectContext != null)
                return ret;
            // A missing file is only logged. BeginReadProject is still tried, and its result
            // decides success.
            var fileName = CLDataReader.TryUnfoldPath(CLDataProjectFileName);
            if(!File.Exists(fileName))
            {
                Log.Error("The project CLData file is not exists");
            }
            var proj = CLDataReader.BeginReadProject(fileName);
            ret = proj != null;
            if (ret)
            {
                InpLog.Info($"CAM project opened: {fileName}");
                //initialize rec.Enabled propertyies
                if (CheckedFiles != null)
                {
                    // Flags apply by index to the first min(FileCount, length) files, and only to
                    // cutter files. For example, 5 files and 3 flags touch files 0 to 2.
                    var cnt = Math.Min(proj.FileCount, CheckedFiles.Length);
                    for (var i = 0; i < cnt; i++)
                    {
                        IInpCLDFile file = proj.get_Files(i);
                        if (file.FileType == TST_InpCLDFileType.ifCutterFile)
                            file.Enabled = CheckedFiles[i];
                    }
                }
                fProjectContext = new CAMCLDProjectContext(proj, fileName);
                //mutual link
                if(fCLDTranslator != null)
                {
                    fCLDTranslator.ProjectContext = fProjectContext;
                    fProjectContext.CLDTranslator = fCLDTranslator;
                }
            }
            else
            {
                Log.Error($"Cannot open CAM project: {fileName}");
            }
            return ret;
        }

        public void CloseCLDataProjectFile()
        {
            if (fProjectContext == null) return;
            var proj = fProjectContext.Project;
            // The field is cleared before the reader ends the project, and proj is passed by
            // reference.
            fProjectContext = null;
            CLDataReader.EndReadProject(ref proj);
            InpLog.Info("CAM project closed");
        }

        public bool InitCLDProjectTranslation()
        {
            bool ret = false;
            // Requires an open project, a loaded postprocessor and no existing translator. On
            // every path, finally publishes the result and IntermediateIdle, which is the state
            // WaitForAsyncTranslation waits for.
            InpCoreSharedData.Singletone.State = InpCoreState.Running;
            try
            {
                if (fCLDTranslator != null || fProjectContext == null || fPost == null)
                {
                    return ret;
                }
                InpLog.Info($"CLDProject translation initialization");
                // Success is reset first, so a poller reading it mid-step does not see the
                // previous step's value.
                InpCoreSharedData.Singletone.IsTranslationSuccess = false;
                fCLDTranslator = new STInpCLDTranslator(CLDataReader);
                fCLDTranslator.Post = fPost;
                fCLDTranslator.ProjectContext = fProjectContext;
                fProjectContext.CLDTranslator = fCLDTranslator;
            
                ret = fCLDTranslator.BeginTranslateCLData();
            }
            finally
            {
                InpCoreSharedData.Singletone.IsTranslationSuccess = ret; 
                InpCoreSharedData.Singletone.State = InpCoreState.IntermediateIdle;
            }
            return ret;
        }
        public bool RunCLDProjectTranslation()
        {
            bool ret = false;
            InpCoreSharedData.Singletone.State = InpCoreState.Running;
            try
            {
                // Needs the translator made by InitCLDProjectTranslation. Without it the step
                // returns false but still publishes IntermediateIdle.
                if (fCLDTranslator == null || fProjectContext == null || fPost == null)
                {
                    return ret;
                }
                InpCoreSharedData.Singletone.IsTranslationSuccess = false;
                InpLog.Info($"CLDProject translation");
                ret = fCLDTranslator.TranslateCLData();
            }
            finally
            {
                InpCoreSharedData.Singletone.IsTranslationSuccess = ret;
                InpCoreSharedData.Singletone.State = InpCoreState.IntermediateIdle;
            }
            return ret;
        }

        public bool FinalizeCLDProjectTranslation()
        {
            bool ret = false;
            InpCoreSharedData.Singletone.State = InpCoreState.Running;
            try
            {
                if (fCLDTranslator == null || fProjectContext == null || fPost == null)
                {
                    return ret;
                }
                InpLog.Info($"CLDProject translation finalization");
                InpCoreSharedData.Singletone.IsTranslationSuccess = false;
                ret = fCLDTranslator.EndTranslateCLData();
                // Output files are saved and the NC-file finalization hook runs only when not in
                // reverse interpretation.
                if (!CommonFuncs.IsReverseInterpretation)
                {
                    TNCFilesManager.Singletone.SaveOuputFiles();
                    fCLDTranslator.OnFinalizeNCFiles();
                }
                // Unlinking both sides lets a later InitCLDProjectTranslation create a new
                // translator for the same project.
                fProjectContext.CLDTranslator = null;
                fCLDTranslator = null;
            }
            finally
            {
                InpCoreSharedData.Singletone.IsTranslationSuccess = ret;
                InpCoreSharedData.Singletone.State = InpCoreState.IntermediateIdle;
            }
            return ret;
        }

        public bool InitCLDProjectTranslationAsync()
        {
            // Initializing is set synchronously before the task starts, so a waiter does not
            // mistake the previous step's IntermediateIdle for completion of this one. The return
            // is always true and only means the task was started; the step's result goes to
            // IsTranslationSuccess.
            InpCoreSharedData.Singletone.State = InpCoreState.Initializing;
            var task = Task.Factory.StartNew(() => InitCLDProjectTranslation());
            fStartedTasks.Add(task);
            return true;
        }
        public bool RunCLDProjectTranslationAsync()
        {
            InpCoreSharedData.Singletone.State = InpCoreState.Initializing;
            var task = Task.Factory.StartNew(() => RunCLDProjectTranslation());
            // Recorded so that StartMainLoop can wait for it before shutting down.
            fStartedTasks.Add(task);
            return true;
        }

        public bool FinalizeCLDProjectTranslationAsync()
        {
            InpCoreSharedData.Singletone.State = InpCoreState.Initializing;
            var task = Task.Factory.StartNew(() => FinalizeCLDProjectTranslation());
            fStartedTasks.Add(task);
            return true;
        }

        public void FullTranslateCLData(String CLDFileName)
        {
            bool ul = false;
            ul = OpenCLDataProjectFile(CLDFileName, null);
            if (!ul)
            {
                return;
            }
            try
            {
                // Run executes only after a successful Init. Finalize runs whenever a translator
                // exists, and it is written first in the && so it is called even when an earlier
                // step failed.
                ul = InitCLDProjectTranslation();
                if (ul)
                    ul = RunCLDProjectTranslation();
                if (fCLDTranslator != null)
                    ul = FinalizeCLDProjectTranslation() && ul;
            }
            finally
            {
                // The project is closed on every path after a successful open, including
                // exceptions.
                CloseCLDataProjectFile();
            }
        }

        private void WaitForAsyncTranslation(ref bool success)
        {
            // A failed start skips waiting. Otherwise the method polls each second, logging
            // progress, until the state is Idle, IntermediateIdle or Terminated, and then takes
            // the step's outcome from the shared flag.
            if (!success)
                return;
            var state = InpCoreState.Idle;
            do
            {
                Thread.Sleep(1000);
                InpLog.Info($"    Progress: {(int)InpCoreSharedData.Singletone.ProgressPercent}%");
                state = InpCoreSharedData.Singletone.State;
            } while (state != InpCoreState.Idle && state != InpCoreState.IntermediateIdle && state != InpCoreState.Terminated);
            success = InpCoreSharedData.Singletone.IsTranslationSuccess;
        }
        public void FullTranslateCLDataAsync(String CLDFileName)
        {
            bool ul = false;
            // Same step order as FullTranslateCLData, but each step runs as a task and this thread
            // blocks until that step settles.
            InpCoreSharedData.Singletone.State = InpCoreState.Initializing;
            ul = OpenCLDataProjectFile(CLDFileName, null);
            if (!ul)
            {
                return;
            }
            try
            {
                ul = InitCLDProjectTranslationAsync();
                WaitForAsyncTranslation(ref ul);
                if (ul)
                {
                    ul = RunCLDProjectTranslationAsync();
                    WaitForAsyncTranslation(ref ul);
                }
                // Checked after the Run step, so a translator left by a failed Run is still
                // finalized.
                if (fCLDTranslator != null)
                {
                    ul = FinalizeCLDProjectTranslationAsync();
                    WaitForAsyncTranslation(ref ul);
                }
                // The message list logger is disposed once translation ends, before the Finalizing
                // state is published.
                fLogger.Dispose();
                InpCoreSharedData.Singletone.State = InpCoreState.Finalizing;
            }
            finally
            {
                CloseCLDataProjectFile();
                // Idle is published last on every path, including when a step throws.
                InpCoreSharedData.Singletone.State = InpCoreState.Idle;
            }
        }

        public void AddCLDataBreakpoint(int CLDFile, int CLDCommand)
        {
            InpLog.Info("CLData breakpoint added");
            // Apart from the log line, breakpoint calls do nothing when no project is open.
            fProjectContext?.AddBreakpoint(CLDFile, CLDCommand);
        }

        public void DeleteCLDataBreakpoint(int CLDFile, int CLDCommand)
        {
            InpLog.Info("CLData breakpoint removed");
            fProjectContext?.DeleteBreakpoint(CLDFile, CLDCommand);
        }

        public void ClearCLDataBreakpoints()
        {
            InpLog.Info($"CLData breakpoints cleared");
            fProjectContext?.ClearBreakpoints();
        }

        public void SetCLDProjectTag(Int32 cldProjectTag)
        {
            InpLog.Info($"CLData project tag assigned - {cldProjectTag}");
            // The tag is stored in shared data rather than in this object.
            InpCoreSharedData.Singletone.CLDProjectTag = cldProjectTag;
        }
    }
}
