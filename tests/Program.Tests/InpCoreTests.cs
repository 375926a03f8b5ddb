/*
 * Tests the postprocessing host: parsing start arguments, loading a postprocessor assembly, the
 * service-mode request handler, reading CLData commands, the translator's handler order, the text
 * NC storage, and a full run of the example postprocessor. The CAM side is built from fakes:
 * HostFile keeps nodes as (type, CLD values, text), Entity copies a node's values into a command,
 * and Project wires the file, shell, machine and project info into a CLDProject. Translate joins
 * these to a translator whose interpreter fake feeds each node to the executor. Private fields and
 * singletons are set by reflection and cleared in finally blocks.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.MemoryMappedFiles;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Text;
using System.Threading;
using IPCUtils.SharedMemIPC;
using STInpCLDataCommands;
using STInpCLDataInterface;
using SyleVia.App;
using SyleVia.SDK;
using Xunit;
using Fake = Program.Tests.SdkTests.Fake;

namespace Program.Tests
{
    /// <summary>
    /// The postprocessing host (016): start arguments, loading a postprocessor, the CLData commands
    /// and the translator. The CAM system's reader (files, node entities, interpreter) is supplied
    /// here, as the host program supplies it. In the SDK tests' collection, as both set the SDK's
    /// statics.
    /// </summary>
    [Collection("SyleVia statics")]
    public class InpCoreTests
    {
        /// <summary>A CLData file of the reader: node 0 is the file's header, commands follow.</summary>
        public class HostFile : IInpCLDFile
        {
            /// <summary>
            /// The list index is the node index. StartCommandNodeIndex is 1 and EndCommandNodeIndex
            /// is Count-1, so n Add calls give n commands on nodes 1..n, and command k reads node
            /// k+1.
            /// </summary>
            public List<(uint Type, double[] Cld, string Text)> Nodes = new() { (0, new double[0], "") };
            public IInpCLDShell Shell { get; set; }
            public IInpCLDProject Project { get; set; }
            public string Caption => "Op1";
            public string ID => "1";
            public TST_InpCLDFileType FileType => TST_InpCLDFileType.ifCutterFile;
            public bool Enabled { get; set; } = true;
            public int StartCommandNodeIndex => 1;
            public int EndCommandNodeIndex => Nodes.Count - 1;
            /// <summary>
            /// Per index only the node type is given; command entities come from the shell by type
            /// instead (see Project).
            /// </summary>
            public TInpCLDNodeRec get_NodeRec(int Index) => new TInpCLDNodeRec { NodeType = Nodes[Index].Type };
            public IInpCLDNodeEntity get_Nodes(int Index) => null;
            public IInpCLDNodeEntity get_NodeEntity(int Index) => null;
            public int NextIndex(int Index) => -1;
            /// <summary>
            /// Appends in call order and returns the file, so calls chain; the first Add becomes
            /// node 1.
            /// </summary>
            public HostFile Add(CLDCmdType type, string text, params double[] cld)
            {
                Nodes.Add(((uint)type, cld, text));
                return this;
            }
        }

        /// <summary>A command entity of the reader: it fills a command's CLD array from its node.</summary>
        public interface IHostEntity : IInpCLDCommandEntity, IInpCLDStringCommand { }

        /// <summary>
        /// Fake.Of routes each member call by name m with arguments a, and null is returned for
        /// every member not handled. For FillCLD, a[0] is the file, a[1] the node index and a[2]
        /// the receiver: the count is set first, then each value. FillCLDataString puts the node's
        /// text into the third argument.
        /// </summary>
        static IInpCLDNodeEntity Entity(uint type) => Fake.Of<IHostEntity>((m, a) =>
        {
            switch (m)
            {
                case "get_NodeType": return type;
                case "get_TypeName": return ((CLDCmdType)type).ToString();
                case "FillCLD":
                    var cld = ((HostFile)a[0]).Nodes[(int)a[1]].Cld;
                    var receiver = (IInpCLDFloatArrayReceiver)a[2];
                    receiver.SetCount(cld.Length);
                    for (int i = 0; i < cld.Length; i++)
                        receiver.SetValue(i, cld[i]);
                    break;
                case "FillCLDataString": a[2] = ((HostFile)a[0]).Nodes[(int)a[1]].Text; break;
            }
            return null;
        });

        /// <summary>One project with the given file, on a machine with the axes X and A.</summary>
        static CLDProject Project(HostFile file)
        {
            CLDCommand.FinalizeClass();
            // Two machine axes: index 0 is AxisXPos and index 1 is AxisAPos. The MultiGoto checks
            // on AxesCount and HasAxis rely on these.
            var machine = Fake.Of<ICAMMachineInfo>((m, a) =>
                m == "get_AxesCount" ? 2 : m == "get_AxisID" ? new[] { "AxisXPos", "AxisAPos" }[(int)a[0]] : null);
            // Every member except get_Machine returns "Part"; it reappears as the program name and
            // in the output file Part.nc.
            var info = Fake.Of<ICAMProjectInfo>((m, a) => m == "get_Machine" ? machine : "Part");
            // The shell hands out a fresh Entity for whatever node type is asked.
            file.Shell = Fake.Of<IInpCLDShell>((m, a) => m == "GetEntityOfType" ? Entity((uint)a[0]) : null);
            // A project of one file at index 0, pointing back to the same shell and info.
            file.Project = Fake.Of<IInpCLDProject>((m, a) => m switch
            {
                "get_FileCount" => 1,
                "get_Files" => file,
                "IndexOfFile" => 0,
                "get_Shell" => file.Shell,
                "get_ProjectInfo" => info,
                _ => null,
            });
            return new CLDProject(file.Project, null);
        }

        /// <summary>
        /// Captures what ParseArgs prints, which is the usage text when the arguments are
        /// incomplete; the console is restored even if parsing throws.
        /// </summary>
        static string Usage(params string[] args)
        {
            var p = new InAppParams();
            var o = Console.Out;
            var w = new StringWriter();
            Console.SetOut(w);
            try { p.ParseArgs(args); }
            finally { Console.SetOut(o); }
            return w.ToString();
        }

        [Fact]
        public void ParseArgsReadsOptionsAndModes()
        {
            var p = new InAppParams();
            // Quotes around a value are removed for postfile, settingsfile and logsdir, but the
            // token keeps them. The -BatchMode spelling is accepted, and -unknown is ignored
            // without error.
            p.ParseArgs(new[] { "-postfile:\"C:\\My Posts\\p.dll\"", "-cldfile:D:\\a.stcp", "-settingsfile:\"s.xml\"",
                "-stcxfile:x.stcx", "-logsdir:\"L\"", "-sharedfile:Sh", "-token:\"QUJD\"", "-BatchMode", "-unknown" });
            Assert.Equal("C:\\My Posts\\p.dll", p.PostFileName);
            Assert.Equal("D:\\a.stcp", p.CLDataFileName);
            Assert.Equal("s.xml", p.PostSettingsFile);
            Assert.Equal("x.stcx", p.StcxFileName);
            Assert.Equal("L", p.LogsDir);
            Assert.Equal("Sh", p.SharedFileName);
            Assert.Equal("\"QUJD\"", p.Token);
            Assert.True(p.BatchMode);
            Assert.False(p.CLDViewerMode || p.ServiceMode);
        }

        [Fact]
        public void ParseArgsPrintsUsageWithoutModeOrFiles()
        {
            // Usage is printed for batch mode without both a post and a CLData file, or for
            // service mode with an empty -sharedfile:. A complete batch call or service mode alone
            // prints nothing.
            Assert.Contains("-batchmode", Usage("-postfile:p.dll", "-cldfile:a.stcp"));
            Assert.Contains("-batchmode", Usage("-batchmode", "-postfile:p.dll"));
            Assert.Contains("-batchmode", Usage("-servicemode", "-sharedfile:"));
            Assert.DoesNotContain("-batchmode", Usage("-batchmode", "-postfile:p.dll", "-cldfile:a.stcp"));
            Assert.DoesNotContain("-batchmode", Usage("-servicemode"));
        }

        [Fact]
        public void PostLoaderCreatesTheExamplePostprocessor()
        {
            string dll = typeof(SyleVia.Post.Postprocessor).Assembly.Location;
            // The post class name is found in the example assembly; a missing file gives "" rather
            // than an exception.
            Assert.Equal("SyleVia.Post.Postprocessor", PostLoader.GetPostClassName(dll));
            Assert.Equal("", PostLoader.GetPostClassName(dll + ".missing"));

            TPostprocessor post = PostLoader.CreatePost(dll);
            Assert.IsType<SyleVia.Post.Postprocessor>(post);
            // The example's default program number; it becomes O1001 in the output below.
            Assert.Equal(1001, post.Settings.Params.Int["Program.Number"]);
            var info = new TPostprocessorInfo(post);
            // The example post reports no circle support, so the Translate helper hands circles to
            // it as moves.
            Assert.False(info.SupportCircles || info.DivideCirclesIntoQuarters || info.DivideCirclesInHalf || info.SupportHelix);
            Assert.Equal(0.005, info.LinearApproxPrec);

            Assert.True(PostLoader.IsCorrectPostprocessorDll(dll));
            Assert.True(PostLoader.GetPostSettingsString(dll, out string xml));
            Assert.Contains("<UserDefinedParameters>", xml);
        }

        [Fact]
        public void ServiceModeOpensThePostprocessorAndSetsItsSettings()
        {
            // The process id makes the server name unique to this test run.
            var app = new InpCoreApplication();
            var srv = new InpCoreIPCServer("InpCoreTests" + Environment.ProcessId) { Application = app };
            // The private SharedMemServer is read out so requests go straight to OnHandleRequest,
            // without the shared-memory transport.
            var server = (SharedMemServer)typeof(InpCoreIPCServer).GetField("fServer", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(srv);
            // A request is an object id, a method id and an optional string; both streams are
            // rewound before use. The delayed procedure the handler may return is ignored.
            Stream Ask(int obj, int method, string arg = null)
            {
                var request = new MemoryStream();
                IPCStream.WriteInt(request, obj);
                IPCStream.WriteInt(request, method);
                if (arg != null) IPCStream.WriteString(request, arg);
                request.Position = 0;
                var response = new MemoryStream();
                DelayedProcedure delayed = null;
                server.OnHandleRequest(request, response, ref delayed);
                response.Position = 0;
                return response;
            }
            string dll = typeof(SyleVia.Post.Postprocessor).Assembly.Location;
            try
            {
                // Method 4 with a DLL path loads the post and answers true.
                Assert.True(IPCStream.ReadBool(Ask(1, 4, dll)));
                // Method 6 applies a settings XML; the new Program.Number 2002 is visible on the
                // loaded post.
                Assert.True(IPCStream.ReadBool(Ask(1, 6, "<Settings><UserDefinedParameters><Group ID='Program'>" +
                    "<Parameter ID='Number' Type='Integer'>2002</Parameter></Group></UserDefinedParameters></Settings>")));
                Assert.Equal(2002, app.Postprocessor.Settings.Params.Int["Program.Number"]);
                // Malformed XML answers false.
                Assert.False(IPCStream.ReadBool(Ask(1, 6, "<Settings>")));

                // Method 5 writes no answer and leaves no postprocessor, after which settings and
                // a missing DLL both answer false.
                Assert.Equal(0, Ask(1, 5).Length);
                Assert.Null(app.Postprocessor);
                Assert.False(IPCStream.ReadBool(Ask(1, 6, "<Settings/>")));
                Assert.False(IPCStream.ReadBool(Ask(1, 4, dll + ".missing")));
            }
            finally
            {
                // Cleared in finally so later tests start without a files manager.
                TNCFilesManager.Singletone = null;
            }
        }

        [Fact]
        public void PostLoaderRefusesOtherFiles()
        {
            var log = new List<string>();
            // Each log call is recorded by its second argument, the message text.
            Log.Receiver = Fake.Of<IPostprocessingLogReceiver>((m, a) => { log.Add((string)a[1]); return null; });
            string text = Path.GetTempFileName();
            try
            {
                // An assembly that does exist but yields no postprocessor instance: creation
                // returns null and the first log message names the path.
                string lib = typeof(GeneralUtils.STDefLib.STDef).Assembly.Location;
                Assert.Null(PostLoader.CreatePost(lib));
                Assert.StartsWith("Cannot create postprocessor instance: SyleVia.Post.Postprocessor, " + lib, log[0]);
                Assert.False(PostLoader.IsCorrectPostprocessorDll(lib));

                // A plain text file fails earlier, at loading the assembly, which gives the second
                // message.
                File.WriteAllText(text, "not an assembly");
                Assert.Null(PostLoader.CreatePost(text));
                Assert.Equal("Cannot load postprocessor assemply: " + text, log[1]);
                Assert.False(PostLoader.CheckFileIsAssembly(text));
            }
            finally
            {
                Log.Receiver = null;
                File.Delete(text);
            }
        }

        [Fact]
        public void CommandsReadTheirCLDArrays()
        {
            // Each node's values are read back through the command interfaces below. The circle's
            // start (10,0) is not in its own array; it is the end point of the Goto before it.
            // With centre (0,0,5) and radius 10 the arc runs from 0 to 90 degrees, and its length
            // is 10*pi/2 = 5*pi.
            var file = new HostFile()
                .Add(CLDCmdType.Goto, "", 10, 0, 5)
                .Add(CLDCmdType.Spindl, "", 71, -1500, 2, 1, 0)
                .Add(CLDCmdType.Circle, "", 0, 10, 5, 0, 0, 5, 10, -1, 17)
                .Add(CLDCmdType.Plane, "", CLDConst.WZXPlan)
                .Add(CLDCmdType.Fedrat, "", 250, CLDConst.WMmpr, 0, 0)
                .Add(CLDCmdType.MultiGoto, "", 1, 2, 3, 0, 0, 0, 1, 0, 0, 1, 45)
                .Add(CLDCmdType.Comment, "@Mill D10", 0)
                .Add(CLDCmdType.Coolnt, "", 72);
            // Eight nodes give CmdCount 8 with commands 0..7; index 8 is past the end, so f[8] is
            // null and its type Unknown.
            ICLDFile f = Project(file).CLDFiles[0];
            Assert.Equal(8, f.CmdCount);

            var go = Assert.IsType<CLDGotoCommand>(f[0]);
            Assert.Equal((10.0, 0.0, 5.0), (go.EP.X, go.EP.Y, go.EP.Z));
            Assert.Equal(CLDCmdType.Goto, go.CmdType);

            var sp = Assert.IsAssignableFrom<ICLDSpindleCommand>(f[1]);
            Assert.True(sp.IsOn && sp.IsRPM);
            Assert.Equal(-1500.0, sp.RPMValue);
            Assert.Equal(CLDRotationDir.CCW, sp.RotationDir);
            Assert.Equal(2, sp.GearRange);

            var c = Assert.IsAssignableFrom<ICLDCircleCommand>(f[2]);
            Assert.Equal((0.0, 0.0, 5.0), (c.Center.X, c.Center.Y, c.Center.Z));
            Assert.Equal(10.0, c.R);
            Assert.Equal((10.0, 0.0), (c.SP.X, c.SP.Y));
            Assert.Equal((0.0, 10.0), (c.SAng, c.RIso));
            Assert.Equal(90.0, c.EAng, 9);
            Assert.Equal(90.0, c.Ang, 9);
            Assert.Equal(5 * Math.PI, c.Length, 9);

            var pl = Assert.IsAssignableFrom<ICLDPlaneCommand>(f[3]);
            // The ZX plane maps to G18 with sign 1.
            Assert.Equal((CLDPlaneType.ZX, 18, 1), (pl.Plane, pl.PlaneGCode, pl.PlaneSign));

            var fr = Assert.IsAssignableFrom<ICLDMoveVelocityCommand>(f[4]);
            Assert.Equal((250.0, CLDFeedUnits.MPR, false), (fr.FeedValue, fr.FeedUnits, fr.IsRapid));

            var mg = Assert.IsAssignableFrom<ICLDMultiGotoCommand>(f[5]);
            Assert.Equal(2, mg.AxesCount);
            Assert.Equal(45.0, mg.Axis.A.Value);
            Assert.True(mg.HasAxis("axisxpos") && !mg.HasAxis("AxisBPos"));
            Assert.Equal(3.0, mg.EP.Z);

            var cm = Assert.IsAssignableFrom<ICLDCommentCommand>(f[6]);
            Assert.True(cm.IsToolName && !cm.IsOperationName);
            Assert.Equal("@MILL D10", cm.UpperCaseText);

            Assert.True(Assert.IsAssignableFrom<ICLDCoolantCommand>(f[7]).IsOff);
            Assert.Null(f[8]);
            Assert.Equal(CLDCmdType.Unknown, f.GetCommandType(8));
            // Searching commands 0..7 for a circle finds index 2.
            Assert.Equal(2, f.IndexOfCmd(CLDCmdType.Circle, 0, 7));
            Assert.Equal(5, f[0].FindNextCommand(CLDCmdType.MultiGoto).Index);
            // Searches stop at the file's last command and look at it.
            Assert.Null(f[5].FindNextCommand(CLDCmdType.Goto, 1, 5));
            // The project-wide search from command 0 finds the coolant command at 7.
            Assert.Equal(7, f[0].FindNextCommandOfProject(CLDCmdType.Coolnt, 1).Index);
        }

        /// <summary>Records the handlers the translator calls, with what each command reads.</summary>
        class RecordingPost : TPostprocessor
        {
            /// <summary>
            /// Each handler appends one string, so the test compares the exact sequence of calls.
            /// </summary>
            public List<string> Calls = new();
            public override void OnStartTechOperation(ICLDTechOperation op, ICLDPPFunCommand cmd, CLDArray cld) => Calls.Add($"StartOp {op.Comment} G{op.PlaneCommand.PlaneGCode}");
            public override void OnBeforeCommandHandle(ICLDCommand cmd, CLDArray cld) => Calls.Add("Before " + cmd.CmdType);
            public override void OnAfterCommandHandle(ICLDCommand cmd, CLDArray cld) => Calls.Add("After");
            public override void OnBeforeMovement(ICLDMotionCommand cmd, CLDArray cld) => Calls.Add("BeforeMove");
            public override void OnAfterMovement(ICLDMotionCommand cmd, CLDArray cld) => Calls.Add("AfterMove");
            public override void OnPPFun(ICLDPPFunCommand cmd, CLDArray cld) => Calls.Add("PPFun " + cmd.SubCode);
            public override void OnPlane(ICLDPlaneCommand cmd, CLDArray cld) => Calls.Add("Plane");
            public override void OnSpindle(ICLDSpindleCommand cmd, CLDArray cld) => Calls.Add("Spindle " + cmd.RPMValue);
            /// <summary>
            /// cld[3] yields 5, the third value, for the node (10,0,5): the CLDArray index starts
            /// at 1.
            /// </summary>
            public override void OnGoto(ICLDGotoCommand cmd, CLDArray cld) => Calls.Add($"Goto {cmd.EP.X} {cmd.EP.Y} {(double)cld[3]}");
            public override void OnCircle(ICLDCircleCommand cmd, CLDArray cld) => Calls.Add($"Circle {cmd.EP.X} {cmd.EP.Y}");
            public override void OnCutCom(ICLDCutComCommand cmd, CLDArray cld) => Calls.Add("CutCom " + cmd.CorrectorNumber);
            public override void OnLengthCompensation(ICLDCutComCommand cmd, CLDArray cld) => Calls.Add("Length");
            /// <summary>
            /// A handler exception is recorded too, so an unexpected one shows up in the sequence.
            /// </summary>
            public override void OnException(Exception e) => Calls.Add("Exception " + e.Message);
        }

        /// <summary>
        /// The shared state that the host reads over named shared memory, which only Windows has:
        /// the same object laid over an anonymous map.
        /// </summary>
        static void SharedDataOverAnonymousMap()
        {
            // Builds the object without its constructor and fills the map (1,024,000 bytes), view,
            // mutex and static singleton by hand. FinalizeSingletone must be called afterwards, as
            // Translate and the storage test do in finally.
            var t = typeof(InpCoreSharedData);
            var data = RuntimeHelpers.GetUninitializedObject(t);
            var map = MemoryMappedFile.CreateNew(null, 1024000);
            t.GetField("fSharedFile", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(data, map);
            t.GetField("fAccessor", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(data, map.CreateViewAccessor());
            t.GetField("fLockMutex", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(data, new Mutex());
            t.GetField("fSingletone", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, data);
        }

        /// <summary>
        /// Translates the file with the post. The reader's interpreter is the host's: it fills the
        /// executor's CLD array for each node and runs its handlers; where the post does not support
        /// circles, it hands a circle on as a move to the circle's end point.
        /// </summary>
        static void Translate(HostFile file, TPostprocessor post, INCStorageManager storages, Action check)
        {
            // The project comes first, since it also sets file.Shell, which is then put into the
            // reader's Shell property.
            CLDProject prj = Project(file);
            var reader = new CAMCLDataReader();
            typeof(CAMCLDataReader).GetProperty("Shell").SetValue(reader, file.Shell);
            SharedDataOverAnonymousMap();
            // The given storage manager backs the files manager for this run only.
            TNCFilesManager.Singletone = new TNCFilesManager(storages);
            try
            {
                var tr = new STInpCLDTranslator(reader);
                tr.Post = post;
                var context = new CAMCLDProjectContext(file.Project, "part.stcp");
                tr.ProjectContext = context;
                // The context and the translator refer to each other, so both links are set.
                context.CLDTranslator = tr;

                IInpExecutor exec = tr;
                // The node index being interpreted; get_CurCmd reports it back to the translator.
                int curCmd = -1;
                var interpreter = Fake.Of<IInpCLDInterpreter>((m, a) =>
                {
                    if (m == "get_CurFileIndex") return 0;
                    if (m == "get_CurCmd") return curCmd;
                    if (m != "InterpretCmd") return null;
                    curCmd = (int)a[1];
                    var (type, cld, _) = file.Nodes[curCmd];
                    // Without circle support a circle is handed on as a Goto with only its first
                    // three values, its end point.
                    if (type == (uint)CLDCmdType.Circle && !exec.Postprocessor.SupportCircles) { type = (uint)CLDCmdType.Goto; cld = cld.Take(3).ToArray(); }
                    exec.CLDArray.SetCount(cld.Length);
                    for (int i = 0; i < cld.Length; i++)
                        exec.CLDArray.SetValue(i, cld[i]);
                    exec.RunCommandHandlers(type);
                    return null;
                });
                // Put in after construction, so the translator uses this interpreter instead of
                // its own.
                typeof(STInpCLDTranslator).GetField("fCLDInterpreter", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(tr, interpreter);

                // check runs inside the try, before the finally clears the singletons, so it can
                // still read them.
                Assert.True(tr.TranslateCLData());
                check();
            }
            finally
            {
                InpCoreSharedData.FinalizeSingletone();
                TNCFilesManager.Singletone = null;
            }
        }

        [Fact]
        public void TranslatorCallsTheHandlersInOrder()
        {
            // The Comment and Plane nodes follow the PPFun, yet StartOp already shows "Roughing"
            // and G17, so the operation reads them ahead. RecordingPost keeps the base class's
            // circle support, so the circle reaches OnCircle.
            var file = new HostFile()
                .Add(CLDCmdType.PPFun, "", 58)
                .Add(CLDCmdType.Comment, "Roughing", 1)
                .Add(CLDCmdType.Plane, "", CLDConst.WXYPlan)
                .Add(CLDCmdType.Spindl, "", 71, 1200)
                .Add(CLDCmdType.Goto, "", 10, 0, 5)
                .Add(CLDCmdType.Circle, "", 0, 10, 5, 0, 0, 5, 10, -1, 17)
                .Add(CLDCmdType.CutCom, "", 71, 9, 3);
            var post = new RecordingPost();
            Translate(file, post, Fake.Of<INCStorageManager>((m, a) => null), () =>
            {
                Assert.Equal(new[]
                {
                    "Before PPFun", "PPFun 58", "StartOp Roughing G17", "After",
                    "Before Comment", "After",
                    "Before Plane", "Plane", "After",
                    "Before Spindl", "Spindle 1200", "After",
                    "Before Goto", "BeforeMove", "Goto 10 0 5", "AfterMove", "After",
                    "Before Circle", "BeforeMove", "Circle 0 10", "AfterMove", "After",
                    "Before CutCom", "CutCom 3", "Length", "After",
                }, post.Calls);
                // The project file comes from the context, and the last command translated is node
                // 7, the CutCom.
                Assert.Equal("part.stcp", InpCoreSharedData.Singletone.CLDProjectFile);
                Assert.Equal(7, InpCoreSharedData.Singletone.TranslatingCLDCommand);
            });
        }

        /// <summary>
        /// A storage as the storage manager makes it, with its fragment map laid over a map without
        /// a name, as only Windows has named maps.
        /// </summary>
        static TNCStorage Storage(string dir)
        {
            // Created without a constructor; Set writes a private field by name, and Init runs
            // only after every field is in place.
            var storage = (TNCStorage)RuntimeHelpers.GetUninitializedObject(typeof(TNCStorage));
            void Set(string field, object value) => typeof(TNCStorage).GetField(field, BindingFlags.NonPublic | BindingFlags.Instance).SetValue(storage, value);
            var map = MemoryMappedFile.CreateFromFile(Path.Combine(dir, "s.mmf"), FileMode.CreateNew, null, 28 + 25 * 100000);
            var view = map.CreateViewAccessor();
            bool added = false;
            // The extra reference keeps the view's handle from being released while fPointer holds
            // its raw address.
            view.SafeMemoryMappedViewHandle.DangerousAddRef(ref added);
            Set("fDataFileName", Path.Combine(dir, "s.ncs"));
            Set("fStream", new FileStream(Path.Combine(dir, "s.ncs"), FileMode.CreateNew, FileAccess.ReadWrite));
            Set("fMapFileName", Path.Combine(dir, "s.mmf"));
            Set("fMMF", map);
            Set("fAccessor", view);
            Set("fPointer", (ulong)view.SafeMemoryMappedViewHandle.DangerousGetHandle());
            Set("fLabels", new List<TFloatingNCLabel>());
            typeof(TNCStorage).GetMethod("Init", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(storage, null);
            return storage;
        }

        [Fact]
        public void TextStorageKeepsLongTextsCutsAndLastLines()
        {
            SharedDataOverAnonymousMap();
            // The shared data must exist before the storage is used; it is finalized in finally.
            string dir = Directory.CreateTempSubdirectory("ncs").FullName, nl = Environment.NewLine;
            var storage = Storage(dir);
            try
            {
                // One fragment holds at most 65535 bytes, two bytes a char.
                string big = new string('x', 40000);
                storage.AppendString("N1" + nl);
                // 40,000 chars take 80,000 bytes, more than one fragment's 65,535, so this text
                // spans two fragments.
                storage.AppendString(big);
                storage.AppendString(nl + "N3");
                // The cut ends where the long text begins; what follows it stays.
                Assert.Equal("N1" + nl, storage.CutString(storage.StorageStartPos, 2 + nl.Length));
                // The cut fragment is taken again, and the rest of the text goes after it.
                storage.AppendString("N4" + nl + "N5");
                string text = big + nl + "N3N4" + nl + "N5";
                // Reading one char past the text yields only '\0' padding, which is trimmed before
                // comparing.
                Assert.Equal(text, storage.ReadString(storage.StorageStartPos, text.Length + 1).TrimEnd('\0'));

                // Skipping all but two chars puts the read position at the start of "N5".
                int skip = text.Length - 2;
                // ReadLine runs on a worker task with a 10-second wait, so a hang fails the test
                // instead of blocking the run.
                var last = System.Threading.Tasks.Task.Run(() => storage.ReadLine(storage.SeekChars(storage.StorageStartPos, ref skip)));
                Assert.True(last.Wait(10_000));
                Assert.Equal("N5", last.Result);
            }
            finally
            {
                storage.Dispose();
                InpCoreSharedData.FinalizeSingletone();
                Directory.Delete(dir, true);
            }
        }

        [Fact]
        public void ExamplePostprocessorWritesTheProgramWithArcsAsMoves()
        {
            // FileData and FileFin frame the program, and Rapid makes the next Goto a rapid move.
            var file = new HostFile()
                .Add(CLDCmdType.FileData, "")
                .Add(CLDCmdType.Rapid, "")
                .Add(CLDCmdType.Goto, "", 10, 0, 5)
                .Add(CLDCmdType.Circle, "", 0, 10.25, 5, 0, 0, 5, 10, -1, 17)
                .Add(CLDCmdType.FileFin, "");
            var text = new StringBuilder();
            var saved = new Dictionary<string, string>();
            // Collects every appended string; SaveToFile stores the collected text under the given
            // file name.
            var storage = Fake.Of<ITextNCStorage>((m, a) =>
            {
                switch (m)
                {
                    case "get_ID": return 7;
                    case "AppendString": text.Append((string)a[0]); break;
                    case "SaveToFile": saved[(string)a[0]] = text.ToString(); break;
                }
                return null;
            });
            var storages = Fake.Of<INCStorageManager>((m, a) => m == "CreateNewTextStorage" ? storage : null);
            TPostprocessor post = PostLoader.CreatePost(typeof(SyleVia.Post.Postprocessor).Assembly.Location);

            // The output is saved while the files manager singleton is still set.
            Translate(file, post, storages, () => TNCFilesManager.Singletone.SaveOuputFiles());

            string nl = Environment.NewLine;
            // Program number 1001 and name Part open the program, and blocks are numbered in steps
            // of 10. The rapid Goto is G00, and the circle arrives as a G01 to its end point (0,
            // 10.25); its Z of 5 is not repeated because it is unchanged.
            Assert.Equal($"%{nl}O1001 (Part){nl}N0010 G90{nl}N0020 G00 X10 Y0 Z5{nl}N0030 G01 X0 Y10.25{nl}N0040 M30{nl}%{nl}", saved["Part.nc"]);
        }
    }
}
