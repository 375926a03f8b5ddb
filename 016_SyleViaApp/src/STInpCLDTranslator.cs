/*
 * Translates the commands of a CLD project into postprocessor calls. Callers set Post and
 * ProjectContext, then call BeginTranslateCLData, TranslateCLData and EndTranslateCLData, and
 * finally OnFinalizeNCFiles once the generated files are handled. BeginTranslateCLData creates an
 * interpreter from the data reader and starts it on the project with this object as its executor.
 * TranslateCLData walks the enabled cutter files and, through TranslateCLDFile, asks the
 * interpreter to interpret each command index, clearing the shared fCLD array first.
 * RunCommandHandlers uses AssignCmd to build fCMD for the interpreter's current file and command,
 * publishes progress to the InpCoreSharedData singleton, and passes fCMD with fCLD to the matching
 * Post handlers.
 */
using GeneralUtils.STDefLib;
using System;
using SyleVia.SDK;
using System.Xml.Serialization;
using STInpCLDataInterface;
using Geometry.VecMatrLib;

namespace SyleVia.App {
    /// <summary>
    /// Acts as the interpreter's executor, the translator seen by the postprocessor, and the
    /// postprocessing log that PostLog returns as itself.
    /// </summary>
    internal class STInpCLDTranslator : IInpExecutor, ICLDTranslator, IInpPostprocessingLog {
        private CAMCLDataReader fCLDataReader;
        private CAMCLDProjectContext fProjectContext;
        private IInpCLDInterpreter fCLDInterpreter;
        private TPostprocessorInfo fPostInfo;
        /// <summary>
        /// Numeric data of the command being handled. TranslateCLDFile clears it before each
        /// command, and every Post handler in RunCommandHandlers receives this same instance.
        /// </summary>
        private TCLDArray fCLD;
        private TGMAArray fGMA;
        private String fCLDataS;
        /// <summary>
        /// Rebuilt by AssignCmd for every command that passes through RunCommandHandlers. It stays
        /// null when AssignCmd exits early.
        /// </summary>
        private CLDCommand fCMD;
        /// <summary>
        /// Changes only in AssignCmd: set when the current file switches to a TechOperation file,
        /// and reset to null when a negative file index falls back to the first file.
        /// </summary>
        private CLDTechOperation fCurrentOperation;
        /// <summary>
        /// Receives the total command count in TranslateCLData, advances once per AssignCmd, and
        /// supplies the percentage published to the shared data.
        /// </summary>
        private ProgressCounter fProgressCounter;


        /// <summary>
        /// Подготовка транслятора.
        /// </summary>
        /// <param name="CLDataReader">Класс для получения данных из NCApp.</param>
        public STInpCLDTranslator(CAMCLDataReader CLDataReader) {
            fCLDataReader = CLDataReader;
            fProjectContext = null;
            fCLDInterpreter = null;
            fPostInfo = null;
            fCLD = new TCLDArray();
            fGMA = new TGMAArray();
            fCLDataS = "";

            // The counter starts from zero, so the first translation's percentage is not skewed by
            // earlier counts.
            fProgressCounter.Clear();
        }

        /// <summary>
        /// Освобождение ресурсов. 
        /// </summary>
        ~STInpCLDTranslator() {
            fCLDInterpreter = null;
            fProjectContext = null;
            fPostInfo = null;
            fCLD = null;
            fGMA = null;
            fCLDataS = null;
            fCLDataReader = null;
        }
         
        /// <summary>
        /// Проект, над которым выполняется трансляция.
        /// </summary>
        ICLDProject ICLDTranslator.CurrentProject { get { return fProjectContext.DotNetProjectWrapper; } }

        /// <summary>
        /// Операция, над которой выполняется трансляция.
        /// </summary>
        ICLDTechOperation ICLDTranslator.CurrentOperation { get { return fCurrentOperation; } }

        /// <summary>
        /// CLD файл, содержащий операцию, над которой выполняется трансляция.
        /// </summary>
        ICLDFile ICLDTranslator.CurrentFile {
            get {
                CLDFile Result = null;
                // A negative current index falls back to the first file when the project has any
                // files. With no files the result is null. For example, index -1 with three files
                // returns file 0.
                int Index = fProjectContext.CurrentFile;
                if (Index >= 0) {
                    Result = fProjectContext.DotNetProjectWrapper.GetCLDFile(Index);
                }
                else if (Project.FileCount > 0) {
                    Result = fProjectContext.DotNetProjectWrapper.GetCLDFile(0);
                }
                return Result;
            }
        }

        /// <summary>
        /// Команда проигрываемого файла НВ.
        /// </summary>
        ICLDCommand ICLDTranslator.CurrentCmd { get { return fCMD; } }


        public TPostprocessor Post {
            get {
                // Reads through fPostInfo, so it throws while no postprocessor is assigned; the
                // guards in the translate methods depend on this getter.
                return fPostInfo.Post;
            }
            set {
                // The previous postprocessor is detached from this translator before a new wrapper
                // replaces it, so only the current one keeps a back reference.
                if (fPostInfo != null) { fPostInfo.Post.SetCLDTranslator(null); }
                if (value != null) {
                    fPostInfo = new TPostprocessorInfo(value);
                    fPostInfo.Post.SetCLDTranslator(this);
                    // The new postprocessor also becomes the default owner of NC files. Clearing
                    // Post sets that owner to null as well.
                    TNCFilesManager.Singletone.DefaultNCFilesOwner = value;
                }
                else {
                    fPostInfo = null;
                    TNCFilesManager.Singletone.DefaultNCFilesOwner = value;
                }
            }
        }

        /// <summary>
        /// Контекст проекта, на котором будет проводиться трансляция.
        /// </summary>
        public CAMCLDProjectContext ProjectContext {
            get { return fProjectContext; }
            set {
                fProjectContext = value;
                // The project is loaded right away only while an interpreter exists, between
                // BeginTranslateCLData and EndTranslateCLData. Otherwise StartInterpretation
                // receives it at the next begin.
                if (fCLDInterpreter != null && fProjectContext != null) {
                    fCLDInterpreter.LoadProject(fProjectContext.Project);
                    InpCoreSharedData.Singletone.CLDProjectFile = fProjectContext.FileName;
                }
            }
        }


        /// <summary>
        /// Начать трансляцию УП.
        /// </summary>
        /// <returns>false - в процессе трансляции произошла ошибка, и трансляция не завершена.</returns>
        public bool BeginTranslateCLData() {
            // Returns false without side effects unless the reader, the project context and the
            // postprocessor are all set. Each call creates a new interpreter, replacing any
            // earlier one.
            bool Result = false;
            if (fCLDataReader == null)   return Result;
            if (fProjectContext == null) return Result;
            if (Post == null)            return Result;

            fProgressCounter.SetStage(TProgressStage.StartProject);

            fCLDInterpreter = fCLDataReader.CreateCLDInterpreter();
            fCLDInterpreter.StartInterpretation(fProjectContext.Project, this);

            // Success here means the postprocessor was not broken off while interpretation
            // started.
            Result = !Post.IsBreakedTranslation;

            return Result;
        }

        /// <summary>
        /// Закончить трансляцию УП.
        /// </summary>
        /// <returns>false - в процессе трансляции произошла ошибка, и трансляция не завершена.</returns>
        public bool EndTranslateCLData() {
            bool Result = false;
            if (fCLDataReader == null)    return Result;
            if (fProjectContext == null)  return Result;
            if (Post == null)             return Result;
            // Requires the interpreter made by BeginTranslateCLData. Because it is cleared below,
            // TranslateCLData returns false afterwards until Begin is called again.
            if (fCLDInterpreter == null)  return Result;

            fProgressCounter.SetStage(TProgressStage.FinishProject);

            fCLDInterpreter.StopInterpretation();
            fCLDInterpreter = null;

            Result = !Post.IsBreakedTranslation;

            return Result;
        }

        /// <summary>
        /// Нужно вызывать после того, как все сгенерированные файлы обработаны.
        /// </summary>
        public void OnFinalizeNCFiles() {
            if (Post != null) {
                // Postprocessor exceptions are logged and not rethrown, so finalization problems
                // do not reach the caller.
                try {
                    Post.OnFinalizeNCFiles(TNCFilesManager.Singletone);
                }
                catch (Exception e) {
                    Log.Exception(e);
                }
            }
        }



        /// <summary>
        /// Выполняет трансляцию УП.
        /// </summary>
        /// <returns>false - в процессе трансляции произошла ошибка, и трансляция не завершена.</returns>
        public bool TranslateCLData() {
            bool Result = false;
            if (fCLDataReader == null)    return Result;
            if (fProjectContext == null)  return Result;
            if (Post == null)             return Result;
            // Needs the interpreter created by BeginTranslateCLData, so it returns false if Begin
            // was skipped or End was already called.
            if (fCLDInterpreter == null)  return Result;

            InpCoreSharedData.Singletone.CLDProjectFile = fProjectContext.FileName;

            IInpCLDProject IProject = fProjectContext.Project;
            fProgressCounter.SetStage(TProgressStage.Translation);

            // The first pass sums End minus Start over every file, including disabled and
            // non-cutter ones. Files spanning 10..50 and 0..20 give 40 + 20 = 60.
            for (Int32 i=0; i < IProject.FileCount; ++i) {
                var file = fProjectContext.Project.get_Files(i);
                fProgressCounter.Catch(file.EndCommandNodeIndex - file.StartCommandNodeIndex);
            }
            for (Int32 i=0; i < IProject.FileCount; ++i) {
                // Only enabled cutter files are translated. The break check after each file stops
                // the loop once the postprocessor has been interrupted, even in the middle of a
                // file.
                if (IProject.get_Files(i).Enabled && IProject.get_Files(i).FileType == TST_InpCLDFileType.ifCutterFile) {
                    TranslateCLDFile(i);
                }
                if (Post.IsBreakedTranslation) break;
            }

            Result = !Post.IsBreakedTranslation;
            // The counter is cleared after each run, so the next run's totals start fresh.
            fProgressCounter.Clear();
            return Result;
        }



        /// <summary>
        /// Признак того, что трансляция УП была прервана.
        /// </summary>
        public bool IsBreakedTranslation {
            get { return Post.IsBreakedTranslation; }
        }

        /// <summary>
        /// Прерывает трансляцию УП.
        /// </summary>
        public void BreakTranslation() {
            Post.BreakTranslation();
        }

        public int FlagIn() {
            int Value;
            // Returns the interpreter's intersection mode as it is, or -1 when there is no
            // interpreter or the calculation reports failure.
            if (fCLDInterpreter != null && fCLDInterpreter.CalcIntersectionMode(out Value)) {
                return Value;
            }
            return -1;
        }

        public int Cross() {
            int Value;
            if (fCLDInterpreter != null && fCLDInterpreter.CalcIntersectionMode(out Value)) {
                // Same source as FlagIn but with the sign removed. A mode of -3 gives 3, while an
                // unavailable mode still gives -1.
                return STDef.Abs(Value);
            }
            return -1;
        }

        public int NextToolNum(bool getFirstToolAtFinish) {
            // The interpreter is used without a null check, so this is valid only between
            // BeginTranslateCLData and EndTranslateCLData. The flag selects argument 1 or 0.
            return getFirstToolAtFinish ? fCLDInterpreter.GetNextToolNum(1) : fCLDInterpreter.GetNextToolNum(0);
        }

        public int ToolChange() {
            return fCLDInterpreter.GetToolChangeState();
        }

        /// <summary>
        /// Shortcut for the interpreter-side project, so it needs ProjectContext to be set.
        /// </summary>
        private IInpCLDProject Project { get { return fProjectContext.Project; } }



        /// <summary>
        /// The three log callbacks forward postprocessing messages to the application log at the
        /// matching level.
        /// </summary>
        void IInpPostprocessingLog.AddInfo(string msg) {
            Log.Info(msg);
        }

        void IInpPostprocessingLog.AddWarning(string msg) {
            Log.Warning(msg);
        }

        void IInpPostprocessingLog.AddError(string msg) {
            Log.Error(msg);
        }



        /// <summary>
        /// Дополнительные данные, получаемые от NCApp-а.
        /// </summary>
        public string CLDataS {
            get { return fCLDataS; }
            set { fCLDataS = value; }
        }

        /// <summary>
        /// The interpreter writes command values through this receiver into fCLD, the same array
        /// the handlers later read.
        /// </summary>
        IInpCLDFloatArrayReceiver IInpExecutor.CLDArray { get { return fCLD; } }

        public IInpCLDMultiAxesArray GMA { get { return fGMA; } }

        public IInpPostprocessingLog PostLog { get { return this; } }

        /// <summary>
        /// Gives the interpreter the postprocessor wrapper, which is null while no postprocessor is
        /// assigned.
        /// </summary>
        IInpPostprocessor IInpExecutor.Postprocessor { get { return fPostInfo; } }

        public void StartNCSub(int NCSubID) {
        }

        public void EndNCSub(int NCSubID) {
        }

        private void DoStopOnCLData() {
            // Called from RunCommandHandlers when the project context reports a breakpoint at the
            // current position, before any handler for that command runs.
            Post.StopOnCLData();
        }

        /// <summary>
        /// Метод инициирует вызов всех обработчиков команды.
        /// </summary>
        public void RunCommandHandlers(uint CommandType) {
            // A missing postprocessor makes the call a no-op. Post is null only while fPostInfo
            // holds a wrapper with no postprocessor, because an empty fPostInfo makes the getter
            // throw.
            if (Post == null) { return; }

            // Builds fCMD and updates progress from the interpreter's current file and command, so
            // this must run before any handler reads fCMD.
            AssignCmd(CommandType, fCLDInterpreter.CurFileIndex, fCLDInterpreter.CurCmd);

            CLDCmdType cmdType = (CLDCmdType)CommandType;

            if (fProjectContext.HasBreakpointAtCurrentPos()) { DoStopOnCLData(); }

            // Any handler exception is logged with the file and command indices and handed to
            // Post.OnException without rethrowing, so the next command is still interpreted.
            try {
                // The project-start hook runs for FileData before the generic before-command hook.
                if (cmdType == CLDCmdType.FileData) { Post.OnStartProject(fProjectContext.DotNetProjectWrapper); }
                Post.OnBeforeCommandHandle(fCMD, fCLD);

                // Motion commands get before and after movement hooks around the type-specific
                // handler, inside the generic before and after command hooks.
                bool isMovement = cmdType.IsMovement();
                if (isMovement) { Post.OnBeforeMovement(fCMD as ICLDMotionCommand, fCLD); }

                // Each case casts fCMD with "as", so a command object of an unexpected type
                // reaches its handler as null rather than throwing here.
                switch (cmdType) {
                    case CLDCmdType.AxesBrake:          Post.OnAxesBrake(fCMD as ICLDAxesBrakeCommand, fCLD);                                                                                                                                              break;
                    case CLDCmdType.Circle:             Post.OnCircle(fCMD as ICLDCircleCommand, fCLD);                                                                                                                                                    break;
                    case CLDCmdType.Clamp:              Post.OnClamp(fCMD as ICLDClampCommand, fCLD);                                                                                                                                                      break;
                    case CLDCmdType.Comment:            Post.OnComment(fCMD as ICLDCommentCommand, fCLD);                                                                                                                                                  break;
                    case CLDCmdType.Coolnt:            Post.OnCoolant(fCMD as ICLDCoolantCommand, fCLD);                                                                                                                                                  break;
                    // After the general handler, element 2 of fCLD picks an extra call: 9 adds the
                    // length-compensation handler and 23 adds the radius-compensation handler. Any
                    // other value gets only OnCutCom.
                    case CLDCmdType.CutCom:             Post.OnCutCom(fCMD as ICLDCutComCommand, fCLD); if ((Int32)fCLD[2] == 9) { Post.OnLengthCompensation(fCMD as ICLDCutComCommand, fCLD); } else if ((Int32)fCLD[2] == 23) { Post.OnRadiusCompensation(fCMD as ICLDCutComCommand, fCLD); }    break;
                    case CLDCmdType.Cycle:              Post.OnCycle(fCMD as ICLDCycleCommand, fCLD);                                                                                                                                                      break;
                    case CLDCmdType.Delay:              Post.OnDelay(fCMD as ICLDDelayCommand, fCLD);                                                                                                                                                      break;
                    case CLDCmdType.EDMMove:            Post.OnEDMMove(fCMD as ICLDEDMMoveCommand, fCLD);                                                                                                                                                  break;
                    case CLDCmdType.Effector:           Post.OnEffector(fCMD as ICLDEffectorCommand, fCLD);                                                                                                                                                break;

                    case CLDCmdType.ExtCycle:
                        Post.OnExtCycle(fCMD as ICLDExtCycleCommand, fCLD);
                        // Element 2 selects the specialised handler: 400–404 turning, 473 and
                        // 481–492 hole, 500 probe, 550 welding, 600–601 pick-and-place. Other
                        // codes get only OnExtCycle.
                        switch ((uint)fCLD[2]) {
                            case 400:          case 401:             case 402:           case 403:          case 404:          Post.OnTurnExtCycle(fCMD as ICLDExtCycleCommand, fCLD);            break;
                            case 473:          case 481:             case 482:           case 483:          case 484:          case 485:     case 486:
                            case 487:          case 488:             case 489:           case 490:          case 491:          case 492:     Post.OnHoleExtCycle(fCMD as ICLDExtCycleCommand, fCLD);      break;
                            case 500:          Post.OnProbeExtCycle(fCMD as ICLDExtCycleCommand, fCLD);                                                                                break;
                            case 550:          Post.OnWeldingExtCycle(fCMD as ICLDExtCycleCommand, fCLD);                                                                              break;
                            case 600:          case 601:             Post.OnPickAndPlaceExtCycle(fCMD as ICLDExtCycleCommand, fCLD);     break;
                        }
                        break;

                    // Feedrate and Rapid both call OnMoveVelocity first, followed by their own
                    // handler.
                    case CLDCmdType.Fedrat:           Post.OnMoveVelocity(fCMD as ICLDMoveVelocityCommand, fCLD);  Post.OnFeedrate(fCMD as ICLDFeedrateCommand, fCLD);                                                                                                      break;
                    case CLDCmdType.Fini:               Post.OnFini(fCMD as ICLDFiniCommand, fCLD);                                                                                                                                                        break;
                    case CLDCmdType.From:               Post.OnFrom(fCMD as ICLDFromCommand, fCLD);                                                                                                                                                        break;
                    case CLDCmdType.GoHome:             Post.OnGoHome(fCMD as ICLDGoHomeCommand, fCLD);                                                                                                                                                    break;
                    case CLDCmdType.Goto:               Post.OnGoto(fCMD as ICLDGotoCommand, fCLD);                                                                                                                                                        break;
                    case CLDCmdType.Insert:             Post.OnInsert(fCMD as ICLDInsertCommand, fCLD);                                                                                                                                                    break;

                    case CLDCmdType.Interpolation:
                        Post.OnInterpolation(fCMD as ICLDInterpolationCommand, fCLD);
                        // Element 2 is compared with the polar, cylindric and XYZAB user
                        // interpolation types. Any other value gets only OnInterpolation.
                        switch ((uint)fCLD[2]) {
                            case (uint)TST_InpCLDUserInterpolationTypeNC.itPolar:      Post.OnInterpPolar(fCMD as ICLDInterpolationCommand, fCLD); break;
                            case (uint)TST_InpCLDUserInterpolationTypeNC.itCylindric:  Post.OnInterpCylindrical(fCMD as ICLDInterpolationCommand, fCLD); break;
                            case (uint)TST_InpCLDUserInterpolationTypeNC.itXYZAB:      Post.OnInterp5x(fCMD as ICLDInterpolationCommand, fCLD); break;
                        }
                        break;

                    case CLDCmdType.LoadTl:           Post.OnLoadTool(fCMD as ICLDLoadToolCommand, fCLD);                                                                                                                                                break;
                    case CLDCmdType.MultiArc:           Post.OnMultiArc(fCMD as ICLDMultiArcCommand, fCLD);                                                                                                                                                break;
                    case CLDCmdType.MultiGoto:          Post.OnMultiGoto(fCMD as ICLDMultiGotoCommand, fCLD);                                                                                                                                              break;
                    case CLDCmdType.OpStop:             Post.OnOpStop(fCMD as ICLDOpStopCommand, fCLD);                                                                                                                                                    break;

                    case CLDCmdType.Origin:
                        // This case casts to the concrete class because IsWorkpieceCS is read from
                        // it. The flag sends the command to either the workpiece or the local
                        // coordinate-system handler, never both.
                        var originCmd = fCMD as CLDOriginCommand;
                        Post.OnOrigin(originCmd, fCLD);
                        if (originCmd.IsWorkpieceCS) { Post.OnWorkpieceCS(originCmd, fCLD); } else { Post.OnLocalCS(originCmd, fCLD); }
                        break;


                    case CLDCmdType.PPFun:
                        Post.OnPPFun(fCMD as ICLDPPFunCommand, fCLD);
                        // Element 1 selects the follow-up: 58 and 59 start and finish the
                        // operation found for the interpreter's current file index. 50, 51 and 52
                        // start, finish and call the NC subprogram indexed by element 2.
                        switch ((int)fCLD[1]) {
                            case 58:
                                var strtOper = fProjectContext.DotNetProjectWrapper.Operations.GetOperationByFileIndex(fCLDInterpreter.CurFileIndex);
                                Post.OnStartTechOperation(strtOper, fCMD as ICLDPPFunCommand, fCLD);
                                break;
                            case 59:
                                var finishOper = fProjectContext.DotNetProjectWrapper.Operations.GetOperationByFileIndex(fCLDInterpreter.CurFileIndex);
                                Post.OnFinishTechOperation(finishOper, fCMD as ICLDPPFunCommand, fCLD);
                                break;
                            case 50:
                                var subStart = fProjectContext.DotNetProjectWrapper.CLDSub[(int)fCLD[2]];
                                Post.OnStartNCSub(subStart, fCMD as ICLDPPFunCommand, fCLD);
                                break;
                            case 51:
                                var subEnd = fProjectContext.DotNetProjectWrapper.CLDSub[(int)fCLD[2]];
                                Post.OnFinishNCSub(subEnd, fCMD as ICLDPPFunCommand, fCLD);
                                break;
                            case 52:
                                var sub = fProjectContext.DotNetProjectWrapper.CLDSub[(int)fCLD[2]];
                                Post.OnCallNCSub(sub, fCMD as ICLDPPFunCommand, fCLD);
                                break;
                        }
                        break;

                    case CLDCmdType.PPrint:              Post.OnPrint(fCMD as ICLDPrintCommand, fCLD);                                                                                                                                                      break;
                    case CLDCmdType.PartNo:            Post.OnPartNo(fCMD as ICLDPartNoCommand, fCLD);                                                                                                                                                    break;
                    case CLDCmdType.PhysicGoto:         Post.OnPhysicGoto(fCMD as ICLDPhysicGotoCommand, fCLD);                                                                                                                                            break;
                    case CLDCmdType.Plane:              Post.OnPlane(fCMD as ICLDPlaneCommand, fCLD);                                                                                                                                                      break;
                    case CLDCmdType.Power:              Post.OnPower(fCMD as ICLDPowerCommand, fCLD);                                                                                                                                                      break;
                    case CLDCmdType.Rapid:              Post.OnMoveVelocity(fCMD as ICLDMoveVelocityCommand, fCLD);  Post.OnRapid(fCMD as ICLDRapidCommand, fCLD);                                                                                                         break;
                    case CLDCmdType.SelWorkpiece:       Post.OnSelWorkpiece(fCMD as ICLDSelWorkpieceCommand, fCLD);                                                                                                                                        break;
                    case CLDCmdType.SingleThread:   Post.OnSinglePassThread(fCMD as ICLDSinglePassThreadCommand, fCLD);                                                                                                                                        break;
                    case CLDCmdType.Spindl:            Post.OnSpindle(fCMD as ICLDSpindleCommand, fCLD);                                                                                                                                                  break;
                    case CLDCmdType.Stop:               Post.OnStop(fCMD as ICLDStopCommand, fCLD);                                                                                                                                                        break;
                    case CLDCmdType.Structure:          Post.OnStructure(fCMD as ICLDStructureCommand, fCLD);                                                                                                                                              break;
                    case CLDCmdType.TLContact:          Post.OnTLContact(fCMD as ICLDTLContactCommand, fCLD);                                                                                                                                              break;
                    case CLDCmdType.Takeover:           Post.OnTakeover(fCMD as ICLDTakeoverCommand, fCLD);                                                                                                                                                break;
                    case CLDCmdType.WaitSyncPoint:           Post.OnSyncWait(fCMD as ICLDSyncWaitCommand, fCLD);                                                                                                                                                break;
                    case CLDCmdType.SyncAxes:           Post.OnSyncAxes(fCMD as ICLDSyncAxesCommand, fCLD);                                                                                                                                                break;

                    // A type with no case is logged as an error, but the before, after and
                    // movement hooks around the switch still run for it.
                    default: Log.Error(String.Format("Unknown CLD command type {0}", CommandType)); break;
                }

                if (isMovement) { Post.OnAfterMovement(fCMD as ICLDMotionCommand, fCLD); }
                Post.OnAfterCommandHandle(fCMD, fCLD);
                // The project-finish hook runs for FileFin after the generic after-command hook.
                if (cmdType == CLDCmdType.FileFin) { Post.OnFinishProject(fProjectContext.DotNetProjectWrapper); }
            }
            catch (Exception E) {
                Log.Exception(E);
                Log.Error($"CLD command whith problem - CLDFile {fCMD.CLDFile.Index}, Cmd {fCMD.Index}, CmdType {cmdType} - {fCMD.Caption}");
                Post.OnException(E);
            }

        }

        /// <summary>
        /// Resolves the CLD file, creates fCMD for the command and publishes the position and
        /// progress. Every early return leaves fCMD null and skips the shared-data update.
        /// </summary>
        private void AssignCmd(uint NodeType, int CLDFileIndex, int CmdIndex) {
            fCMD = null;
            CLDFile cldFile;
            // A negative file index falls back to the first file and clears the current operation.
            // A project with no files logs an error and stops.
            if (CLDFileIndex >= 0) {
                cldFile = fProjectContext.DotNetProjectWrapper.GetCLDFile(CLDFileIndex);
            }
            else if (Project.FileCount > 0) {
                cldFile = fProjectContext.DotNetProjectWrapper.GetCLDFile(0);
                fCurrentOperation = null;
            }
            else {
                Log.Error("Project has no CLD files");
                return;
            }

                // The entity is looked up by the caller's node type. An unknown type is logged,
                // and fCMD stays null.
                IInpCLDNodeEntity nodeEntity = fCLDataReader.Shell.GetEntityOfType(NodeType);
                if (nodeEntity == null) {
                    Log.Error(String.Format("Unknown CLD command type {0}", NodeType));
                    return;
                }

                IInpCLDCommandEntity ice = nodeEntity as IInpCLDCommandEntity;
                // Command entities give fCLD a procedure that fills its element names from the
                // entity. The delegate captures the entity and fills the array it is handed.
                if (ice != null) {
                    fCLD.SetInitNamesProc(delegate () { 
                                              ice.FillCLDArrayNames(fCLD); });
                }

                // The type starts as the caller's value. For a real command index it is replaced
                // by the type stored in the node record at that index, so -1 keeps the caller's
                // type.
                uint nodeType = NodeType;
                if (CmdIndex >= 0) {
                    nodeType = cldFile.InpCLDFile.get_NodeRec(CmdIndex).NodeType;
                    // When the caller passes 5005 and the record holds a different type, a
                    // CLDGotoFromCircleCommand is built with the caller's type and the current
                    // fCLD instead of a factory command.
                    if ((nodeType != NodeType) && (NodeType == 5005u)) {
                        var createdCircMove = new CLDGotoFromCircleCommand(cldFile, NodeType, CmdIndex, fCLD);
                        fCMD = createdCircMove;
                    }
                }
                if (fCMD == null) {
                    fCMD = CLDCommandFactory.CreateCmd(nodeType, cldFile, CmdIndex);
                }

            InpCoreSharedData info = InpCoreSharedData.Singletone;
            // The shared data updates are bracketed by BeginUpdate and EndUpdate, and the finally
            // block makes sure EndUpdate runs even if the operation lookup throws.
            info.BeginUpdate();
            try {
                // File-level state changes only when the index differs from the stored one. Moving
                // to a file that is not a TechOperation keeps the previous fCurrentOperation.
                if (fProjectContext.CurrentFile != CLDFileIndex) { 
                    fProjectContext.CurrentFile = CLDFileIndex;
                    info.TranslatingCLDFile = CLDFileIndex;
                    if ((cldFile != null) && (cldFile.FileType == CLDFileType.TechOperation)) {
                        fCurrentOperation = (CLDTechOperation)(fProjectContext.DotNetProjectWrapper.Operations.GetOperationByFileIndex(cldFile.Index));
                    }
                }
                fProjectContext.CurrentCmd = CmdIndex;

                // Progress advances once per assigned command, and the recomputed percentage is
                // published with the command index.
                fProgressCounter.Count();
                info.TranslatingCLDCommand = CmdIndex;
                info.ProgressPercent = fProgressCounter.GetProgress();

            } finally {
                info.EndUpdate();
            }
        }

        public void TranslateCLDFile(int FileIndex) {
            // A file whose start index is negative is skipped entirely, with no flush and no
            // locking.
            IInpCLDFile inpCldFile = fProjectContext.Project.get_Files(FileIndex);
            if (inpCldFile.StartCommandNodeIndex < 0) {
                return;
            }

            long flushLastTm = Environment.TickCount64;

            InpCoreSharedData info = InpCoreSharedData.Singletone;
            // In batch mode the shared data stays locked for the whole file, apart from the short
            // windows opened below.
            if (info.IsBatchMode) { info.Lock(); }
            // The range is inclusive of EndCommandNodeIndex. Clearing fCLD first keeps the
            // previous command's values from leaking into the next interpretation.
            for (int i = inpCldFile.StartCommandNodeIndex; i <= inpCldFile.EndCommandNodeIndex; ++i) {
                fCLD.Clear();
                fCLDInterpreter.InterpretCmd(FileIndex, i);
                // An interrupted postprocessor ends the loop after the current command, and the
                // final flush and unlock below still run.
                if (Post.IsBreakedTranslation) { break; }

                if (info.IsBatchMode) {
                    long nw = Environment.TickCount64;
                    // After more than 300 ms of TickCount64 time, NC output is flushed and the
                    // lock is released and retaken. With commands at 0, 120 and 310 ms, the flush
                    // happens at 310 and the next one comes after 610.
                    if ((nw - flushLastTm) > 300) {
                        flushLastTm = nw;
                        TNCFilesManager.Singletone.Flush();
                        info.Unlock();
                        info.Lock();
                    }
                }
            }
            // A final flush writes output that was produced after the last timed flush, or all of
            // it outside batch mode. The unlock then balances the lock taken before the loop.
            TNCFilesManager.Singletone.Flush();
            if (info.IsBatchMode) { info.Unlock(); }
        }
    }
}
