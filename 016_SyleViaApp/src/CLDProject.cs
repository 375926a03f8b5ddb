/*
 * Presents a CLD project both as a list of lazily wrapped files and as the root of a
 * named-property tree. Files, the operation list, the subroutine list and the machine information
 * are created on first access and then kept. Property lookups start at the CAMProject parameter
 * node of the first file, and only when that file holds external data. That node is searched again
 * on every call, and its children are treated as this root's children. The root carries no value
 * of its own, so its value getters return defaults, and its typed indexers resolve names through
 * NamedPropIterator from this root.
 */
using SyleVia.SDK;
using GeneralUtils.STDefLib;
using STInpCLDataCommands;
using STInpCLDataInterface;

namespace SyleVia.App;
public class CLDProject : ICLDProject, ICLDFileList, INamedPropertyIndexer, IArrayNamedPropertyIndexer, IFloatNamedPropertyIndexer,
                          IIntegerNamedPropertyIndexer, IBooleanNamedPropertyIndexer, IStringNamedPropertyIndexer
{
    private IInpCLDProject fInpCLDProject;
    private CLDSubList? fSubList;
    private CLDTechOperationList? fOperations;
    private ICLDTranslator fCLDTranslator;
    private List<CLDFile?> fFiles;
    private CLDMachineInfo? fMachine;
    /// <summary>
    /// One null slot is reserved per project file here, and GetCLDFile fills a slot on first
    /// request. The count is taken once, and GetCLDFile checks indices against this list rather
    /// than against FileCount.
    /// </summary>
    public CLDProject(IInpCLDProject AnInpCLDProject, ICLDTranslator cldTranslator)
    {
        fInpCLDProject = AnInpCLDProject;
        fCLDTranslator = cldTranslator;
        fFiles = new List<CLDFile?>();
        for (int i = 0; i < fInpCLDProject.FileCount; i++)
        {
            fFiles.Add(null);
        }
    }
    public IInpCLDProject? InpCLDProject
    {
        get
        {
            return fInpCLDProject;
        }
    }
    public ICAMProjectInfo? CAMProjectInfo
    {
        get
        {
            return fInpCLDProject.ProjectInfo as ICAMProjectInfo;
        }
    }
    public int FileCount
    {
        get
        {
            return fInpCLDProject.FileCount;
        }
    }
    /// <summary>
    /// Null for indices outside the slot list; otherwise the same CLDFile instance is returned on
    /// every call for a given index.
    /// </summary>
    public CLDFile? GetCLDFile(int index)
    {
        if (index < 0 || index >= fFiles.Count)
        {
            return null;
        }

        if (fFiles[index] == null)
        {
            fFiles[index] = new CLDFile(fInpCLDProject.get_Files(index), this);
        }

        return fFiles[index]!;
    }
    public ICLDFile? this[int Index]
    {
        get
        {
            return GetCLDFile(Index);
        }
    }
    public ICLDFileList CLDFiles
    {
        get
        {
            return this;
        }
    }
    public string ProjectName
    {
        get
        {
            if (fInpCLDProject.ProjectInfo is ICAMProjectInfo projInfo)
            {
                return projInfo.ProjectName;
            }
            return "";
        }
    }
    /// <summary>
    /// Read from the ProjectFile property through the string indexer; empty when no such property
    /// is found.
    /// </summary>
    public string FilePath
    {
        get
        {
            return Str["ProjectFile"];
        }
    }
    /// <summary>
    /// Created on first access and then reused; CLDSub and Machine follow the same pattern.
    /// </summary>
    public ICLDTechOperationList? Operations
    {
        get
        {
            if (fOperations == null)
            {
                fOperations = new CLDTechOperationList(this);
            }
            return fOperations;
        }
    }
    public ICLDSubList? CLDSub
    {
        get
        {
            if (fSubList == null)
            {
                fSubList = new CLDSubList(this, fCLDTranslator);
            }
            return fSubList;
        }
    }
    public ICLDMachineInfo? Machine
    {
        get
        {
            if (fMachine == null)
            {
                fMachine = new CLDMachineInfo(this);
            }
            return fMachine;
        }
    }

    /// <summary>
    /// Searches the files in order starting at startFile, and startCommand applies only to the
    /// first file searched. After a miss it is reset to 0: for example, startFile 1 with
    /// startCommand 10 searches file 1 from command 10, then file 2 from command 0. A negative
    /// startFile is treated as 0, and null means no later file has a match.
    /// </summary>
    public ICLDCommand? FindCommand(CLDCmdType commandType, int startFile, int startCommand)
    {
        if (startFile < 0)
        {
            startFile = 0;
        }
        for (int i = startFile; i < FileCount; i++)
        {
            CLDFile? tmpFile = GetCLDFile(i);
            int tmpCmdIdx = tmpFile!.IndexOfCmd(commandType, startCommand, tmpFile.CmdCount - 1);
            if (tmpCmdIdx >= 0)
            {
                return tmpFile[tmpCmdIdx];
            }
            else
            {
                startCommand = 0;
            }

        }
        return null;
    }
    /// <summary>
    /// Finds the CAMProject node only when the project has files and the first one has the external
    /// data file type. Nodes are walked with NextIndex from index 0 until it returns a negative
    /// index, and the first parameter entity whose name matches "CAMProject" through SameText is
    /// wrapped. The result is not cached, so each call walks the nodes again.
    /// </summary>
    private INamedProperty? GetProjectProperties()
    {
        INamedProperty? projProp = null;
        if (fInpCLDProject.FileCount > 0)
        {
            IInpCLDFile tmpFile = fInpCLDProject.get_Files(0);
            if (tmpFile != null && tmpFile.FileType == TST_InpCLDFileType.ciCLDFTExtData)
            {
                var ptr = new TInpCLDParamPointer()
                {
                    CLDFile = tmpFile,
                    NodeIndex = 0,
                    VirtualNodeIndex = -1,
                    Entity = null,
                };
                while (ptr.NodeIndex >= 0)
                {
                    if (tmpFile.get_Nodes(ptr.NodeIndex) is IInpCLDParameterEntity paramEntity && STDef.SameText(paramEntity.GetParameterName(ptr), "CAMProject"))
                    {
                        projProp = new CLDNodeProperty(tmpFile, ptr.NodeIndex, ptr.VirtualNodeIndex, paramEntity);
                        break;
                    }
                    else
                    {
                        ptr.NodeIndex = tmpFile.NextIndex(ptr.NodeIndex);
                    }
                }
            }
        }

        return projProp;
    }

    /// <summary>
    /// Linear scan of the CAMProject node's children using SameText on their names; null when the
    /// node or the child is absent.
    /// </summary>
    public INamedProperty? FindChild(string Name)
    {
        var projProp = GetProjectProperties();
        if (projProp == null)
        {
            return null;
        }
        INamedProperty? tmpProp = projProp.GetNextChild(null);
        while (tmpProp != null)
        {
            if (STDef.SameText(tmpProp.Name, Name))
            {
                return tmpProp;
            }
            tmpProp = projProp.GetNextChild(tmpProp);
        }

        return null;
    }

    /// <summary>
    /// Forwards the iteration to the CAMProject node, so the same protocol applies: null gives the
    /// first child, and the previous child gives the next one.
    /// </summary>
    public INamedProperty? GetNextChild(INamedProperty? ChildParam)
    {
        var projProp = GetProjectProperties();
        if (projProp == null)
        {
            return null;
        }
        return projProp.GetNextChild(ChildParam);
    }

    /// <summary>
    /// The project is the root of the tree, so it has no parent.
    /// </summary>
    public INamedProperty? Parent
    {
        get
        {
            return null;
        }
    }

    public string Name
    {
        get
        {
            return "CAMProject";
        }
    }

    /// <summary>
    /// Always complex, so the value getters below return fixed defaults.
    /// </summary>
    public NamedParamType SimpleType
    {
        get
        {
            return NamedParamType.ptComplexType;
        }
    }

    public string ValueAsString
    {
        get
        {
            return "";
        }
        set
        {

        }
    }

    public double ValueAsDouble
    {
        get
        {
            return 0.0;
        }
        set
        {

        }
    }

    public int ValueAsInteger
    {
        get
        {
            return 0;
        }
        set
        {

        }
    }

    public bool ValueAsBoolean
    {
        get
        {
            return false;
        }
        set
        {

        }
    }

    /// <summary>
    /// As in CLDNodeProperty, each indexer resolves the name through NamedPropIterator.FindNode
    /// starting at this project, and returns null, "", 0, 0.0 or false when nothing is found.
    /// </summary>
    INamedProperty? INamedPropertyIndexer.this[string PName]
    {
        get
        {
            return NamedPropIterator.FindNode(PName, this);
        }
    }

    INamedPropertiesCollection? IArrayNamedPropertyIndexer.this[string PName]
    {
        get
        {
            var prop = NamedPropIterator.FindNode(PName, this);
            if (prop is INamedPropertiesCollection npc)
            {
                return npc;
            }

            return null;
        }
    }

    string IStringNamedPropertyIndexer.this[string PName]
    {
        get
        {
            var prop = NamedPropIterator.FindNode(PName, this);
            if (prop != null)
            {
                return prop.ValueAsString;
            }

            return "";
        }
        set
        {

        }
    }

    int IIntegerNamedPropertyIndexer.this[string PName]
    {
        get
        {
            var prop = NamedPropIterator.FindNode(PName, this);
            if (prop != null)
            {
                return prop.ValueAsInteger;
            }

            return 0;
        }
        set
        {

        }
    }

    double IFloatNamedPropertyIndexer.this[string PName]
    {
        get
        {
            var prop = NamedPropIterator.FindNode(PName, this);
            if (prop != null)
            {
                return prop.ValueAsDouble;
            }

            return 0.0;
        }
        set
        {

        }
    }

    /// <summary>
    /// The null test comes first, so ValueAsBoolean is never read on a missing property.
    /// </summary>
    bool IBooleanNamedPropertyIndexer.this[string PName]
    {
        get
        {
            var prop = NamedPropIterator.FindNode(PName, this);
            return (prop != null) && prop.ValueAsBoolean;
        }
        set
        {

        }
    }

    /// <summary>
    /// These accessors return the project cast to one indexer interface; FilePath uses this to
    /// reach Str["ProjectFile"].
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
