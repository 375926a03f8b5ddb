/*
 * Adapts command and file data from the STInpCLDataInterface layer into the SDK's ICLDCommand and
 * ICLDFile objects. CLDFile wraps one input file, turns file-relative command positions into node
 * indices, and builds command objects through CLDCommandFactory. CLDCommand wraps one node: its
 * input file, node index and command entity. It looks up the entity for each node type through a
 * static cache that all instances share. It exposes the command's data array, its neighbouring
 * commands, searches across the file and the project, and its parameters as named properties.
 * TGMAArray is a growable list of axis ID and value pairs, filled through the multi-axes callback
 * interface.
 */
using SyleVia.SDK;
using Geometry.VecMatrLib;
using GeneralUtils.STDefLib;
using STInpCLDataInterface;
using STInpCLDataCommands;
using System;
using System.Collections.Generic;
using System.Linq;







namespace SyleVia.App
{
    /// <summary>
    /// Stores axis ID and value pairs in a growable array; fCount, not the array length, marks how
    /// many slots hold data.
    /// </summary>
    public class TGMAArray : IInpCLDMultiAxesArray
    {
        /// <summary>
        /// Starts null and is created with room for 10 entries, either by the first AddMultiAxis or
        /// by BeginInitMultiAxes.
        /// </summary>
        private TAxisValue[] fAxes;
        /// <summary>
        /// Number of used entries; every index check is made against this, never against
        /// fAxes.Length.
        /// </summary>
        private int fCount;

        private struct TAxisValue
        {
            public string ID;
            public double Value;
        }

        public TGMAArray()
        {
            fAxes = null;
            fCount = 0;
        }

        public int AxesCount
        {
            get { return fCount; }
        }

        /// <summary>
        /// An index outside 0..fCount-1 gives an empty string instead of throwing.
        /// </summary>
        public string GetAxisID(int Index)
        {
            if ((Index < 0) || ( Index >= fCount ))
                return "";
            else
                return fAxes[Index].ID.ToString();
        }

        /// <summary>
        /// Out-of-range indices give 0, so a missing axis cannot be told apart from an axis whose
        /// value is zero.
        /// </summary>
        public double GetAxisValue(int Index)
        {
            if ((Index<0) || (Index>=fCount))
                return 0;
            else
                return fAxes[Index].Value;  
        }

        /// <summary>
        /// Appends an axis with value 0 and returns its index, which SetMultiAxisValue later takes.
        /// When the array is full, its capacity doubles, for example from 10 to 20 when the
        /// eleventh axis is added. A duplicate ID is not checked and gets its own slot.
        /// </summary>
        public int AddMultiAxis(string AxisID)
        {
            // checks
            if (fAxes == null)
                fAxes = new TAxisValue[10];
            else if (fCount + 1 > fAxes.Length)
            {
                //resize
                TAxisValue[] fNewAxes = new TAxisValue[fAxes.Length*2];
                // The copy covers the whole old array, which is full at this point, so no used
                // entry is lost.
                for (int i = 0; i < fAxes.Length; i++)
                {
                    fNewAxes[i] = fAxes[i];
                }
                fAxes = fNewAxes;
            }
            fAxes[fCount].ID = AxisID;
            fAxes[fCount].Value = 0;
            fCount++;
            // fCount was already incremented, so the new entry's index is one less.
            return fCount-1;
        }

        public void BeginFillMultiAxesValues()
        {
            //nothing to do
        }

        /// <summary>
        /// Drops all earlier axes and starts again with capacity 10. The other Begin and End
        /// methods do nothing, so this is the only step in the init and fill sequence that changes
        /// state.
        /// </summary>
        public void BeginInitMultiAxes()
        {
            fAxes = new TAxisValue[10];
            fCount = 0;
        }

        public void EndFillMultiAxesValues()
        {
            //nothing to do
        }

        public void EndInitMultiAxes()
        {
            //nothing to do
        }

        /// <summary>
        /// Writes to an existing slot only; an index not returned by AddMultiAxis is ignored
        /// without any error.
        /// </summary>
        public void SetMultiAxisValue(int AxisIndex, double AxisValue)
        {
            if ((AxisIndex >= 0) && (AxisIndex < fCount))
            {
                fAxes[AxisIndex].Value = AxisValue;
            }
        }

    }


    /// <summary>
    /// Wraps a single command node and also acts as the root of that command's named-property tree,
    /// so its parameters can be read by path through the typed indexers.
    /// </summary>
    public class CLDCommand : ICLDCommand,
                              INamedProperty,
                              INamedPropertyIndexer,
                              IArrayNamedPropertyIndexer,
                              IFloatNamedPropertyIndexer,
                              IIntegerNamedPropertyIndexer,
                              IBooleanNamedPropertyIndexer,
                              IStringNamedPropertyIndexer
    {
        /// <summary>
        /// Holds the input file, the node index and the command entity; every data access goes
        /// through the entity with this file and node index.
        /// </summary>
        protected TInpCLDCmdPointer fCmd;
        /// <summary>
        /// Lazily built data array for the CLD property; null means it has not been built yet.
        /// </summary>
        protected TCLDArray fCLD;
        protected uint fNodeType;
        /// <summary>
        /// The wrapping CLDFile, used for navigation and for finding the project, while
        /// fCmd.CLDFile is the input-layer file.
        /// </summary>
        protected CLDFile fFile;


        /// <summary>
        /// Static cache from node type to entity, shared by every command in every file until
        /// FinalizeClass clears it.
        /// </summary>
        private static Dictionary<uint, IInpCLDCommandEntity> fEntities;
        /// <summary>
        /// Resolves the entity for a node type once and caches it. A failed lookup is cached as
        /// null too, so the error is logged only on the first miss for that type; later calls
        /// return null silently. With a null file or type 0, nothing is cached, and every call logs
        /// again.
        /// </summary>
        protected static IInpCLDCommandEntity GetEntityOfCommandType(CLDFile ACLDFile, uint ANodeType)
        {
            IInpCLDCommandEntity entity = null;
            if ( fEntities == null)
            {
                fEntities = new Dictionary<uint, IInpCLDCommandEntity>();
            }

            if (!fEntities.TryGetValue(ANodeType, out entity))
            {
                // Only a real file and a nonzero type can reach the shell, so only these lookups
                // are cached.
                if ((ACLDFile != null) && (ANodeType != 0))
                {
                    if (ACLDFile.InpCLDFile.Project.Shell.GetEntityOfType(ANodeType) is IInpCLDCommandEntity theEntity)
                    {
                        entity = theEntity;
                    }

                    fEntities.Add(ANodeType, entity);
                }

                if (entity == null)
                {
                    String theID = "";
                    if (ACLDFile != null)
                    {
                        theID = ACLDFile.ID;
                    }
                    Log.Error(String.Format("Cannot create CLDCommand of CLDFile[{0}], CmdCode={1}",theID, ANodeType));
                }

            }
            return entity;
        }
        /// <summary>
        /// Empties the entity cache, so later commands fetch their entities from the shell again.
        /// </summary>
        public static void FinalizeClass()
        {
            if (fEntities!=null)
            {
                fEntities.Clear();
            }
        }
        /// <summary>
        /// Also resets fCLD, so a command set up again builds its data array afresh from the new
        /// node.
        /// </summary>
        protected virtual void Init(CLDFile ACLDFile, uint ANodeType, int ANodeIndex)
        {
            fFile = ACLDFile;
            fCmd.CLDFile = ACLDFile.InpCLDFile;
            fCmd.NodeIndex = ANodeIndex;
            fCmd.Entity = GetEntityOfCommandType(ACLDFile, ANodeType);
            fCLD = null;
        }

        public CLDCommand(CLDFile ACLDFile, uint ANodeType, int ANodeIndex)
        {
            Init(ACLDFile, ANodeType, ANodeIndex);
        }


        /// <summary>
        /// Reads axis names from the project's machine; gives an empty string if the project info
        /// is not CAM info or the index is outside the machine's axes.
        /// </summary>
        public string GetAxisID(int IntID)
        {
            string Result = "";
            if (fCmd.CLDFile.Project.ProjectInfo is ICAMProjectInfo theInfo)
            {
                if ((IntID >=0) && (IntID < theInfo.Machine.AxesCount))
                {
                    Result = theInfo.Machine.get_AxisID(IntID);
                }
            }
            return Result;
        }

        /// <summary>
        /// Scans machine axes in order and returns the first position whose ID matches under
        /// STDef.SameText, or -1 when none matches.
        /// </summary>
        public int GetAxisIntID(string ID)
        {
            if (fCmd.CLDFile.Project.ProjectInfo is ICAMProjectInfo theInfo)
            {
                for (int i = 0; i < theInfo.Machine.AxesCount; i++)
                {
                    if (STDef.SameText(theInfo.Machine.get_AxisID(i), ID))
                    {
                        return i;
                    }
                }
            }
            return -1;
        }

        public CLDCmdType CmdType { get 
            { 
                return CLDConst.CodeToCLDCmdType(fCmd.Entity.NodeType); 
            } }

        public int CmdTypeCode
        {
            get
            {
                return (int)fCmd.Entity.NodeType;
            }
        }

        /// <summary>
        /// A command with no node (index below 0) has no entity caption to ask for, so its type
        /// name is used instead.
        /// </summary>
        public string Caption
        {
            get { if (fCmd.NodeIndex >= 0)
                {
                    return fCmd.Entity.GetCaption(fCmd.CLDFile, fCmd.NodeIndex);
                }
                else
                    return Name;
            }
        }


        /// <summary>
        /// The node index minus one; the navigation members below work from this value.
        /// </summary>
        public int Index
        {
            get
            {
                return fCmd.NodeIndex - 1;

            }

        }

        /// <summary>
        /// Built on first read and cached. When there is an entity and a node, the values are
        /// filled right away, but naming the array entries is handed over as a callback, so the
        /// names are filled only when the array asks for them. Without an entity or a node, the
        /// array stays empty.
        /// </summary>
        public CLDArray CLD
        {
            get
            {
                if (fCLD == null)
                {
                    fCLD = new TCLDArray();
                    if ((fCmd.Entity != null) && (fCmd.NodeIndex >= 0))
                    {
                        fCmd.Entity.FillCLD(fCmd.CLDFile, fCmd.NodeIndex, fCLD);
                        fCLD.SetInitNamesProc(delegate () { fCmd.Entity.FillCLDArrayNames(fCLD); });                        
                    }
                }
                return fCLD;
            }
        }

        /// <summary>
        /// Only entities that implement IInpCLDStringCommand yield a string; all others give an
        /// empty string.
        /// </summary>
        public string CLDataS
        {
            get
            {
                String Result = "";
                if (fCmd.Entity is IInpCLDStringCommand theEntity)
                {
                    theEntity.FillCLDataString(fCmd.CLDFile, fCmd.NodeIndex, ref Result);
                }
                return Result;
            }
        }

        public ICLDFile CLDFile {
            get { return fFile; }
        }
        

        /// <summary>
        /// Only files of type TechOperation belong to an operation; the operation is found by the
        /// file's position in the project.
        /// </summary>
        public ICLDTechOperation TechOperation 
        { 
            get 
            {
                ICLDTechOperation Result = null;
                if (fFile.FileType == CLDFileType.TechOperation)
                {
                    Result = fFile.Project.Operations.GetOperationByFileIndex(fFile.Index);
                }
                return Result;
            }
        }
        
        /// <summary>
        /// Only NCSub files belong to a subroutine; it is found by the file's position in the
        /// project.
        /// </summary>
        public ICLDSub CLDSub 
        { 
            get
            {
                ICLDSub Result = null;
                if (fFile.FileType == CLDFileType.NCSub)
                {
                    Result = fFile.Project.CLDSub.GetSubByCLDFileIndex(fFile.Index);
                }
                return Result;
            }
        }

        /// <summary>
        /// Makes a new command object on each read. Example: node index 5 gives Index 4; Idx is
        /// then 5, and if 5 is below CmdCount, a command for node 6 is created.
        /// </summary>
        public ICLDCommand Next
        {
            get 
            { 
                if (fCmd.NodeIndex < 0)
                {
                    return null;
                }
                // The bounds test uses Idx, while Idx + 1, the neighbouring node index, goes to
                // the factory.
                int Idx = Index + 1;
                if ((Idx >= 0 ) && (Idx < fFile.CmdCount))
                {
                    return CLDCommandFactory.CreateCommand(fFile, Idx + 1);
                }
                else
                    return null;
            }
            
        }

        public ICLDCommand Prev
        {
            get
            { 
                if (fCmd.NodeIndex < 0)
                {
                    return null;
                }
                int Idx = Index - 1;
                if ((Idx >= 0)&&(Idx < fFile.CmdCount))
                {
                    return CLDCommandFactory.CreateCommand(fFile, Idx + 1);
                }
                else
                    return null;
            }

        }

        /// <summary>
        /// Walks forward from the command after this one, reading node types straight from the
        /// input file, and stops at the first movement type. If the walk reaches CmdCount, the
        /// final check gives null. The result is cast with as, so a factory result that is not a
        /// motion command also gives null.
        /// </summary>
        public ICLDMotionCommand NextMotion 
        { 
            get {
                if (fCmd.NodeIndex < 0)
                {
                    return null;
                }
                int Idx = Index + 1;
                // Here the node is found by adding StartCommandNodeIndex to Idx, but the command
                // is created with Idx + 1 below.
                while (Idx < fFile.CmdCount)
                {
                    int i = fFile.InpCLDFile.StartCommandNodeIndex + Idx;
                    if (((CLDCmdType)(int)fFile.InpCLDFile.get_NodeRec(i).NodeType).IsMovement())
                    {
                        break;
                    }
                    Idx++;
                }
                if ((Idx >= 0) && (Idx < fFile.CmdCount ))
                {
                    return CLDCommandFactory.CreateCommand(fFile, Idx + 1) as ICLDMotionCommand;
                }
                else
                    return null;
            } 
        }

        /// <summary>
        /// The same walk as NextMotion, but backwards; Idx falling below 0 means no earlier
        /// movement was found, and null is returned.
        /// </summary>
        public ICLDMotionCommand PrevMotion
        {
            get {
                if (fCmd.NodeIndex < 0)
                {
                    return null;
                }
                int Idx = Index - 1;
                while (Idx >= 0)
                {
                    int i = fFile.InpCLDFile.StartCommandNodeIndex + Idx;
                    if (((CLDCmdType)(int)fFile.InpCLDFile.get_NodeRec(i).NodeType).IsMovement())
                    {
                        break;
                    }
                    Idx--;
                }
                if ((Idx >= 0) && (Idx < fFile.CmdCount ))
                {
                    return CLDCommandFactory.CreateCommand(fFile, Idx + 1) as ICLDMotionCommand;
                }
                else
                    return null;
            }
        }

        /// <summary>
        /// The search range includes both ends and is cut at the last command. Example: Index 10,
        /// offset 1 and count 3 search positions 11 to 14.
        /// </summary>
        public ICLDCommand FindNextCommand(CLDCmdType commandType, int offset, int commandCount)
        {
            return CLDFile.FindCommand(commandType, Index + offset, Math.Min(Index + offset+commandCount, CLDFile.CmdCount - 1));
        }

        /// <summary>
        /// Searches from Index + offset to the end of the file; an offset of 0 includes this
        /// command's own position.
        /// </summary>
        public ICLDCommand FindNextCommand(CLDCmdType commandType, int offset)
        {
            ICLDFile theCLDFile = CLDFile;
            return theCLDFile.FindCommand(commandType, Index + offset, theCLDFile.CmdCount-1);
        }

        /// <summary>
        /// Starts one position past Index and searches to the end of the file.
        /// </summary>
        public ICLDCommand FindNextCommand(CLDCmdType commandType)
        {
            ICLDFile theCLDFile = CLDFile;
            return theCLDFile.FindCommand(commandType, Index + 1, theCLDFile.CmdCount - 1);
        }

        /// <summary>
        /// Searches the project's files in order, starting at this file plus fileOffset, with the
        /// start clamped to file 0. commandCount falls by one for each command that does not match,
        /// and the search stops with null when it reaches zero. A count of zero or less never
        /// reaches zero, so the search has no limit. Node types are compared with the raw enum
        /// value.
        /// </summary>
        public ICLDCommand FindNextCommandOfProject(CLDCmdType commandType, int fileOffset, int cmdOffset, int commandCount)
        {
            CLDProject theProject = (CLDProject)CLDFile.Project;
            int typeCode = (int)commandType;
            int fIdx = CLDFile.Index + fileOffset;
            if (fIdx < 0)
            {
                fIdx = 0;
            }
            // cmdOffset counts from this command only inside this file; for other files it is an
            // absolute position.
            if (fileOffset == 0)
            {
                cmdOffset = Index + cmdOffset;
            }

            for (int fi = fIdx; fi < theProject.FileCount; fi++)
            {
                CLDFile theCLDFile = (CLDFile)(theProject.CLDFiles[fi]);
                for (int cmdIdx = cmdOffset; cmdIdx < theCLDFile.CmdCount; cmdIdx++)
                {
                    int idx = theCLDFile.InpCLDFile.StartCommandNodeIndex + cmdIdx;
                    if (theCLDFile.InpCLDFile.get_NodeRec(idx).NodeType == typeCode)
                    {
                        return theCLDFile[cmdIdx];
                    }
                    commandCount--;
                    if (commandCount == 0)
                    {
                        return null;
                    }

                }
                // Every file after the first one is searched from its first command.
                cmdOffset = 0;
            }
            return null;
        }

        public ICLDCommand FindNextCommandOfProject(CLDCmdType commandType, int offset, int commandCount)
        {
            return FindNextCommandOfProject(commandType, 0, offset, commandCount);

        }
        /// <summary>
        /// No limit on the count, and the search starts in this command's own file.
        /// </summary>
        public ICLDCommand FindNextCommandOfProject(CLDCmdType commandType, int offset)
        {
            return FindNextCommandOfProject(commandType, offset, int.MaxValue);
        }

        /// <summary>
        /// Starts one position past Index in this file and goes on through every later file.
        /// </summary>
        public ICLDCommand FindNextCommandOfProject(CLDCmdType commandType)
        {
            return FindNextCommandOfProject(commandType, 1, int.MaxValue);
        }



        /// <summary>
        /// Builds a new property wrapper on each call from the command's first complex parameter. A
        /// command with no node, or with no such parameter, gives null, and then all child lookups
        /// find nothing.
        /// </summary>
        private INamedProperty GetCommandProperties()
        {
            if (fCmd.NodeIndex < 0)
            {
                return null;
            }
            TInpCLDParamPointer FirstPars = fCmd.Entity.GetComplexParamsOfCommand(fCmd.CLDFile, 
                                                                                  fCmd.NodeIndex);

            if ((FirstPars.CLDFile != null) && (FirstPars.NodeIndex >= 0))
            {
                return CLDNodeProperty.Create(FirstPars.CLDFile,
                                              FirstPars.NodeIndex,
                                              FirstPars.VirtualNodeIndex,
                                              FirstPars.Entity);
            }
            else
                return null;
        }

        /// <summary>
        /// Goes through the children in order and returns the first whose name matches under
        /// STDef.SameText.
        /// </summary>
        public INamedProperty FindChild(string Name)
        {
            var CmdProp = GetCommandProperties();
            if (CmdProp == null)
            {
                return null;
            }
            INamedProperty PropIter = CmdProp.GetNextChild(null);
            while (PropIter != null)
            {
                if (STDef.SameText(PropIter.Name, Name))
                {
                    return PropIter;
                }
                PropIter = CmdProp.GetNextChild(PropIter);
            }
            return null;
        }

        /// <summary>
        /// Builds the property wrapper again for each step, so walking through N children builds it
        /// N + 1 times.
        /// </summary>
        public INamedProperty GetNextChild(INamedProperty ChildParam)
        {
            var CmdProp = GetCommandProperties();
            if (CmdProp == null)
            {
                return null;
            }
            return CmdProp.GetNextChild(ChildParam);
        }

        /// <summary>
        /// The command is the root of its property tree, so it has no parent.
        /// </summary>
        public INamedProperty Parent
        {
            get { return null; }
        }

        public string Name
        {
            get { return fCmd.Entity.TypeName; }
        }
        public NamedParamType SimpleType
        {
            get { return NamedParamType.ptComplexType; }
        }

        /// <summary>
        /// As a complex node, the command has no value of its own: the value getters give defaults,
        /// and the setters do nothing.
        /// </summary>
        public string ValueAsString
        {
            get { return ""; }
            set { }
        }

        public double ValueAsDouble
        {
            get { return 0; }
            set { }
        }

        public int ValueAsInteger
        {
            get { return 0; }
            set { }
        }

        public bool ValueAsBoolean
        {
            get { return false; }
            set { }
        }

        /// <summary>
        /// These indexers resolve a path through NamedPropIterator starting from this command; the
        /// typed ones give a default value when the path is not found, and their setters do
        /// nothing.
        /// </summary>
        INamedProperty INamedPropertyIndexer.this[string PName] 
        { 
            get{ return NamedPropIterator.FindNode(PName, this);}
        }

        /// <summary>
        /// A node that exists but is not a collection is treated as not found.
        /// </summary>
        INamedPropertiesCollection IArrayNamedPropertyIndexer.this[string PName] 
        { 
            get {
                var R = NamedPropIterator.FindNode(PName, this);
                if (R is INamedPropertiesCollection theCollection)
                {
                    return theCollection;
                }
                return null;

            }
        }

        
        

        string IStringNamedPropertyIndexer.this[string PName]
        {
            get { 
                var R = NamedPropIterator.FindNode(PName, this);
                if (R != null)
                {
                    return R.ValueAsString;
                }
                return "";
            }
            set { }
        }

        int IIntegerNamedPropertyIndexer.this[string PName]
        {
            get {
                var R = NamedPropIterator.FindNode(PName, this);
                if (R != null)
                {
                    return R.ValueAsInteger;
                }
                return 0;
            }
            set { }
        }
        double IFloatNamedPropertyIndexer.this[string PName]
        {
            get
            {
                var R = NamedPropIterator.FindNode(PName, this);
                if (R != null)
                {
                    return R.ValueAsDouble;
                }
                return 0;
            }
            set { }
        }

        bool IBooleanNamedPropertyIndexer.this[string PName]
        {
            get
            {
                var R = NamedPropIterator.FindNode(PName, this);
                if (R != null)
                {
                    return R.ValueAsBoolean;
                }
                return false;
            }
            set { }
        }

        /// <summary>
        /// These members return this, seen through one interface, so callers can reach the
        /// explicitly implemented indexers, for example Flt["X"].
        /// </summary>
        public INamedPropertyIndexer Ptr
        {
            get
            {
                return this;
            }
        }

        public IArrayNamedPropertyIndexer Arr
        {
            get
            {
                return this;
            }
        }

        public IStringNamedPropertyIndexer Str
        {
            get
            {
                return this;
            }
        }

        public IIntegerNamedPropertyIndexer Int
        {
            get
            {
                return this;
            }
        }

        public IFloatNamedPropertyIndexer Flt
        {
            get
            {
                return this;
            }
        }

        public IBooleanNamedPropertyIndexer Bol
        {
            get
            {
                return this;
            }
        }
    }

    /// <summary>
    /// Wraps one input file and its project; command positions in its public members are relative,
    /// with position 0 at StartCommandNodeIndex.
    /// </summary>
    public class CLDFile : ICLDFile, ICLDFileCmdIndexer
    {
        private IInpCLDFile fInpCLDFile;
        private CLDProject fProject;

        public CLDFile(IInpCLDFile AnInpCLDFile, CLDProject project)
        {
            fInpCLDFile = AnInpCLDFile;
            fProject = project;
        }


        public IInpCLDFile InpCLDFile
        {
            get
            {
                return fInpCLDFile;
            }
        }

        /// <summary>
        /// Counts both ends. Example: start 3 and end 7 give 5 commands. A negative start means the
        /// file has no commands.
        /// </summary>
        public int CmdCount
        {
            get
            {
                if ( fInpCLDFile.StartCommandNodeIndex >= 0)
                {
                    return fInpCLDFile.EndCommandNodeIndex - fInpCLDFile.StartCommandNodeIndex + 1;
                }
                else
                    return 0;
            }
        }

        /// <summary>
        /// Changes a relative position into a node index for the factory; positions out of range
        /// give null.
        /// </summary>
        public ICLDCommand this[int Index]
        {
            get
            {
                if ((Index >= 0) && (Index < this.CmdCount))
                {
                    return CLDCommandFactory.CreateCommand(this, Index + fInpCLDFile.StartCommandNodeIndex);
                }
                else
                    return null;
            }
        }

        /// <summary>
        /// Passes through to the public indexer, so the Cmd view and direct indexing act the same.
        /// </summary>
        ICLDCommand ICLDFileCmdIndexer.this[int Index]
        {
            get
            {
                return this[Index];
            }
        }

        public ICLDFileCmdIndexer Cmd
        {
            get
            {
                return this;
            }
        }

        /// <summary>
        /// get the type of the file indexed commad
        /// </summary>
        /// <param name="Index"></param>
        /// <returns></returns>
        public CLDCmdType GetCommandType(int Index)
        {
            // Converts the relative index to a node index. Anything outside the file's command
            // range gives Unknown.
            int AbsIndex = Index + fInpCLDFile.StartCommandNodeIndex;
            if (
                 (AbsIndex >= fInpCLDFile.StartCommandNodeIndex) &&
                 (AbsIndex <= fInpCLDFile.EndCommandNodeIndex)
               )
            {
                return (CLDCmdType)(int)fInpCLDFile.get_NodeRec(AbsIndex).NodeType;
            }
            else
                return CLDCmdType.Unknown;

        }

        /// <summary>
        /// get the index of the commad of the type specified in the range specified
        /// </summary>
        /// <param name="CommandType"></param>
        /// <param name="SearchFrom"></param>
        /// <param name="SearchTo"></param>
        /// <returns></returns>
        public int IndexOfCmd(CLDCmdType CommandType, int SearchFrom, int SearchTo)
        {
            uint CmdNodeTypeCode = CLDConst.CLDCmdTypeToCode(CommandType);
            // The loop does not cut SearchFrom or SearchTo to the file's range, so callers have to
            // keep them within 0..CmdCount-1.
            for (int i = SearchFrom + fInpCLDFile.StartCommandNodeIndex; i <= SearchTo + fInpCLDFile.StartCommandNodeIndex;i++)
            {
                if (fInpCLDFile.get_NodeRec(i).NodeType == CmdNodeTypeCode)
                {
                    // Gives back a position relative to the file, not a node index.
                    return i - fInpCLDFile.StartCommandNodeIndex;
                }
            }
            return -1;
        }

        /// <summary>
        /// get the index of the command of the command specified
        /// </summary>
        /// <param name="CommandTypeName"></param>
        /// <param name="SearchFrom"></param>
        /// <param name="SearchTo"></param>
        /// <returns></returns>
        public int IndexOfCmdName(string CommandTypeName, int SearchFrom, int SearchTo)
        {
            // Finds the command type by its name through the shell; an unknown name gives -1
            // without any search.
            var Entity = fInpCLDFile.Shell.GetEntityOfName(CommandTypeName);
            if (Entity != null)
            {
                return IndexOfCmd(CLDConst.CodeToCLDCmdType(Entity.NodeType), SearchFrom, SearchTo);
            }
            else
                return -1;
        }

        /// <summary>
        /// Returns null when no match is found in the range, which includes both ends.
        /// </summary>
        public ICLDCommand FindCommand(CLDCmdType commandType, int searchFrom, int searchTo)
        {
            int Idx = IndexOfCmd(commandType, searchFrom, searchTo);
            if (Idx >= 0)
            {
                return this[Idx];
            }
            else
                return null;
        }

        /// <summary>
        /// Searches to the last command of the file.
        /// </summary>
        public ICLDCommand FindCommand(CLDCmdType commandType, int searchFrom)
        {
            return FindCommand(commandType, searchFrom,this.CmdCount-1);
        }
        

        public string Caption
        {
            get
            {
                return fInpCLDFile.Caption;
            }
        }

        public string ID
        {
            get 
            {
                return fInpCLDFile.ID;
            }
        }

        public CLDFileType FileType
        {
            get 
            {
                switch (fInpCLDFile.FileType)
                {
                    case TST_InpCLDFileType.ifMain: return CLDFileType.CAMProject;
                    case TST_InpCLDFileType.ifSub: return CLDFileType.NCSub;
                    case TST_InpCLDFileType.ifCutterFile: return CLDFileType.TechOperation;
                }
                // Any file type not listed above is Unknown.
                return CLDFileType.Unknown;
            }
        }

        public ICLDProject Project
        {
            get
            {
                return fProject;
            }
        }

        public bool Enabled
        {
            get 
            {
                return fInpCLDFile.Enabled;
            }
        }

        /// <summary>
        /// Position of this file in the input project's file list, as reported by IndexOfFile;
        /// TechOperation and CLDSub use it for their lookups.
        /// </summary>
        public int Index
        {
            get
            {
                return fInpCLDFile.Project.IndexOfFile(fInpCLDFile);
            }
        }
    }


}
