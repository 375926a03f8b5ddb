/*
 * Wraps one parameter node of a CLD file, identified by a pointer holding the file, node index,
 * virtual node index and entity, as a named property that can be navigated and read. Create is the
 * factory that every navigation step uses: it resolves the entity, picks the array subclass for
 * array entities, and returns null when no parameter entity exists. Child, sibling and parent
 * moves ask the entity for a new pointer and wrap it again, so property objects hold no tree of
 * their own. Values are read according to the entity's simple type and converted to the requested
 * type. The typed indexers resolve names through NamedPropIterator.FindNode starting from this
 * node and return defaults when nothing is found.
 */
using SyleVia.SDK;
using GeneralUtils.STDefLib;
using STInpCLDataCommands;
using STInpCLDataInterface;

namespace SyleVia.App;
public class CLDNodeProperty : INamedProperty, INamedPropertyIndexer, IArrayNamedPropertyIndexer, IFloatNamedPropertyIndexer,
                               IIntegerNamedPropertyIndexer, IBooleanNamedPropertyIndexer, IStringNamedPropertyIndexer
{
    /// <summary>
    /// Pointer passed to every entity call; subclasses read it too, and GetNextChild reads it from
    /// the previous child instance to continue the iteration.
    /// </summary>
    protected TInpCLDParamPointer fPP;

    /// <summary>
    /// When no entity is given, the node stored at NodeIndex is used if it is a parameter entity.
    /// Otherwise Entity stays null, so navigation returns null and SimpleType reports a complex
    /// type, which makes every value getter return its default.
    /// </summary>
    public CLDNodeProperty(IInpCLDFile CLDFile, int NodeIndex, int VirtualNodeIndex, IInpCLDParameterEntity? Entity = null)
    {
        fPP.CLDFile = CLDFile;
        fPP.NodeIndex = NodeIndex;
        fPP.VirtualNodeIndex = VirtualNodeIndex;
        fPP.Entity = Entity;
        if ((fPP.Entity == null) && ((CLDFile.get_Nodes(NodeIndex) as IInpCLDParameterEntity) != null))
        {
            var nodeEntity = CLDFile.get_Nodes(NodeIndex);
            if (nodeEntity != null)
            {
                if (nodeEntity is IInpCLDParameterEntity entity)
                {
                    fPP.Entity = entity;
                }
            }

        }

    }


    /// <summary>
    /// Returns null for a null file, a negative index, or a node that is neither given nor stored
    /// as a parameter entity. An array parameter entity yields a CLDNodeArrayProperty and any other
    /// entity a plain CLDNodeProperty, so callers can test the result for
    /// INamedPropertiesCollection.
    /// </summary>
    public static INamedProperty? Create(IInpCLDFile CLDFile, int NodeIndex, int VirtualNodeIndex, STInpCLDataInterface.IInpCLDParameterEntity? Entity = null)
    {
        if ((CLDFile == null) || (NodeIndex < 0))
        {
            return null;
        }

        STInpCLDataInterface.IInpCLDParameterEntity? paramEntity = Entity;
        if ((paramEntity == null) && (CLDFile.get_Nodes(NodeIndex) as STInpCLDataInterface.IInpCLDParameterEntity != null))
        {
            var nodeEntity = CLDFile.get_Nodes(NodeIndex);
            if (nodeEntity != null)
            {
                if (nodeEntity is STInpCLDataInterface.IInpCLDParameterEntity entity)
                {
                    paramEntity = entity;
                }
            }
        }

        if (paramEntity != null)
        {
            if (paramEntity is STInpCLDataInterface.IInpCLDArrayParameterEntity)
            {
                return new CLDNodeArrayProperty(CLDFile, NodeIndex, VirtualNodeIndex, paramEntity);
            }
            else
            {
                return new CLDNodeProperty(CLDFile, NodeIndex, VirtualNodeIndex, paramEntity);
            }

        }

        return null;
    }

    /// <summary>
    /// The entity searches its own children by name; a returned pointer with a null file or a
    /// negative index means no match.
    /// </summary>
    public INamedProperty? FindChild(string Name)
    {
        if (fPP.Entity != null)
        {
            var childPtr = fPP.Entity.FindChild(fPP, Name);
            if (childPtr.CLDFile != null && childPtr.NodeIndex >= 0)
            {
                return Create(childPtr.CLDFile, childPtr.NodeIndex, childPtr.VirtualNodeIndex, childPtr.Entity);
            }
        }

        return null;
    }

    /// <summary>
    /// Pass null to get the first child, then the previously returned child to get the next one;
    /// null ends the list. A child that is not a CLDNodeProperty also yields null, because there is
    /// no pointer to continue from.
    /// </summary>
    public INamedProperty? GetNextChild(INamedProperty? ChildParam)
    {
        if (fPP.Entity != null)
        {
            if (ChildParam == null || (ChildParam as CLDNodeProperty != null))
            {
                TInpCLDParamPointer ptr;

                if (ChildParam != null)
                {
                    ptr = (ChildParam as CLDNodeProperty)!.fPP;
                }
                else
                {
                    // Start marker: a null file and -1 indices ask the entity for the first child.
                    ptr = new TInpCLDParamPointer()
                    {
                        CLDFile = null,
                        NodeIndex = -1,
                        VirtualNodeIndex = -1,
                        Entity = null,
                    };
                }

                ptr = fPP.Entity.GetNextChild(fPP, ptr);
                if (ptr.CLDFile != null && ptr.NodeIndex >= 0)
                {
                    return Create(ptr.CLDFile, ptr.NodeIndex, ptr.VirtualNodeIndex, ptr.Entity);
                }
            }
        }

        return null;
    }

    /// <summary>
    /// Null at the top of the tree or when no entity is bound.
    /// </summary>
    public INamedProperty? Parent
    {
        get
        {
            if (fPP.Entity != null)
            {
                var ptr = fPP.Entity.GetParent(fPP);
                if (ptr.CLDFile != null && ptr.NodeIndex >= 0)
                {
                    return Create(ptr.CLDFile, ptr.NodeIndex, ptr.VirtualNodeIndex, ptr.Entity);
                }
            }

            return null;
        }
    }

    /// <summary>
    /// Empty when no entity is bound.
    /// </summary>
    public string Name
    {
        get
        {
            if (fPP.Entity != null)
            {
                return fPP.Entity.GetParameterName(fPP);
            }

            return "";
        }
    }

    /// <summary>
    /// Any parameter type not listed, and a missing entity, is reported as ptComplexType. Handles are
    /// reported as ptInt64, which the value getters do not handle, so those read as defaults.
    /// </summary>
    public NamedParamType SimpleType
    {
        get
        {
            if (fPP.Entity != null)
            {
                var simpleEntityType = fPP.Entity.GetSimpleType(fPP);
                if (simpleEntityType == TST_InpCLDParamType.ciCLDPT_String)
                {
                    return NamedParamType.ptString;
                }
                else if (simpleEntityType == TST_InpCLDParamType.ciCLDPT_Float)
                {
                    return NamedParamType.ptFloat;
                }
                else if (simpleEntityType == TST_InpCLDParamType.ciCLDPT_Integer)
                {
                    return NamedParamType.ptInteger;
                }
                else if (simpleEntityType == TST_InpCLDParamType.ciCLDPT_Boolean)
                {
                    return NamedParamType.ptBoolean;
                }
                else if (simpleEntityType == TST_InpCLDParamType.ciCLDPT_Handle)
                {
                    return NamedParamType.ptInt64;
                }
            }

            return NamedParamType.ptComplexType;
        }
    }

    /// <summary>
    /// Floats are formatted with STDef.STFloatToStr and booleans with bool.ToString, giving "True"
    /// or "False"; complex types, handles and a missing entity give an empty string.
    /// </summary>
    public string ValueAsString
    {
        get
        {
            // ptUnsigned is never produced by SimpleType here but is mapped together with
            // ptInteger.
            switch (this.SimpleType)
            {
                case NamedParamType.ptString:
                    {
                        return fPP.Entity.GetValueAsString(fPP); ;
                    }
                case NamedParamType.ptInteger:
                case NamedParamType.ptUnsigned:
                    {
                        int iValue = fPP.Entity.GetValueAsInteger(fPP);
                        return iValue.ToString();
                    }
                case NamedParamType.ptBoolean:
                    {
                        bool bValue = fPP.Entity.GetValueAsBoolean(fPP);
                        return bValue.ToString();
                    }
                case NamedParamType.ptFloat:
                    {
                        double dValue = fPP.Entity.GetValueAsDouble(fPP);
                        return STDef.STFloatToStr(dValue);
                    }
            }

            return "";													// Undefined
        }
        set
        {

        }
    }

    /// <summary>
    /// Strings are parsed with STTryStrToFloat and give 0 when parsing fails; booleans give 1.0 or
    /// 0; handles and complex types give 0.0.
    /// </summary>
    public double ValueAsDouble
    {
        get
        {
            double Result = 0.0;

            switch (this.SimpleType)
            {
                case NamedParamType.ptString:
                    {
                        if (STDef.STTryStrToFloat(fPP.Entity.GetValueAsString(fPP), out Result))
                            return Result;
                        else
                            return 0;
                    }
                case NamedParamType.ptInteger:
                case NamedParamType.ptUnsigned:
                    {
                        return fPP.Entity.GetValueAsInteger(fPP);
                    }
                case NamedParamType.ptBoolean:
                    {
                        if (fPP.Entity.GetValueAsBoolean(fPP) == true)
                            return 1.0;
                        else
                            return 0;
                    }
                case NamedParamType.ptFloat:
                    {
                        return fPP.Entity.GetValueAsDouble(fPP);
                    }
            }

            return Result;													// unknown
        }
        set
        {

        }
    }

    /// <summary>
    /// Strings are parsed with TryStrToInt and give 0 when parsing fails; booleans give 1 or 0;
    /// handles and complex types give 0.
    /// </summary>
    public int ValueAsInteger
    {
        get
        {
            int Result = 0;

            switch (this.SimpleType)
            {
                case NamedParamType.ptString:
                    {
                        if (STDef.TryStrToInt(fPP.Entity.GetValueAsString(fPP), out Result))
                            return Result;
                        else
                            return 0;
                    }
                case NamedParamType.ptInteger:
                case NamedParamType.ptUnsigned:
                    {
                        return fPP.Entity.GetValueAsInteger(fPP);
                    }
                case NamedParamType.ptBoolean:
                    {
                        if (fPP.Entity.GetValueAsBoolean(fPP) == true)
                            return 1;
                        else
                            return 0;
                    }
                case NamedParamType.ptFloat:
                    {
                        // Math.Round defaults to rounding midpoints to even, so 2.5 gives 2 and
                        // 3.5 gives 4; Convert.ToInt32 throws OverflowException when the rounded
                        // value is outside the int range.
                        return Convert.ToInt32(Math.Round(fPP.Entity.GetValueAsDouble(fPP)));
                    }
            }

            return Result;													// unknown
        }
        set
        {

        }
    }

    /// <summary>
    /// A string that parses as an integer is true when it is non-zero, so "0" is false and "5" is
    /// true; any other string is true only when SameText matches it with "True". Numbers are true
    /// when non-zero.
    /// </summary>
    public bool ValueAsBoolean
    {
        get
        {
            switch (this.SimpleType)
            {
                case NamedParamType.ptString:
                    {
                        int Res = 0;
                        string Str = fPP.Entity.GetValueAsString(fPP);
                        if (STDef.TryStrToInt(Str, out Res))
                            return Res != 0;
                        else
                            return STDef.SameText(Str, "True");
                    }
                case NamedParamType.ptInteger:
                case NamedParamType.ptUnsigned:
                    {
                        return fPP.Entity.GetValueAsInteger(fPP) != 0;
                    }
                case NamedParamType.ptBoolean:
                    {
                        return fPP.Entity.GetValueAsBoolean(fPP);
                    }
                case NamedParamType.ptFloat:
                    {
                        return fPP.Entity.GetValueAsDouble(fPP) != 0.0;
                    }
            }

            return false;													// unknown
        }
        set
        {

        }
    }

    /// <summary>
    /// Looks up a property by name through NamedPropIterator.FindNode, starting from this node;
    /// null when nothing is found.
    /// </summary>
    INamedProperty? INamedPropertyIndexer.this[string PName]
    {
        get
        {
            return NamedPropIterator.FindNode(PName, this);
        }
    }

    /// <summary>
    /// Returns the found property only when it is a collection, which Create produces for array
    /// entities; null otherwise.
    /// </summary>
    INamedPropertiesCollection? IArrayNamedPropertyIndexer.this[string PName]
    {
        get
        {
            var prop = NamedPropIterator.FindNode(PName, this);
            if (prop is INamedPropertiesCollection namedPropCollection)
            {
                return namedPropCollection;
            }

            return null;
        }
    }

    /// <summary>
    /// Each typed indexer converts the found property with its ValueAs getter and returns "", 0,
    /// 0.0 or false when the name is not found.
    /// </summary>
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
    /// Ptr, Arr, Str, Int, Flt and Bol return this object cast to one indexer interface, which
    /// makes the explicit indexers reachable, for example as prop.Int["Name"].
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
