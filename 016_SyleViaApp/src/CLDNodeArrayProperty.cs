/*
 * Exposes a parameter node whose entity is an array as an indexed collection. Each query is
 * forwarded to the array entity with this node's parameter pointer, and each child pointer is
 * wrapped again through Create.
 */
using SyleVia.SDK;
using STInpCLDataInterface;

namespace SyleVia.App;
public class CLDNodeArrayProperty : CLDNodeProperty, INamedPropertiesCollection
{
    private IInpCLDArrayParameterEntity? fArrayEntity;
    public CLDNodeArrayProperty(IInpCLDFile CLDFile, int NodeIndex, int VirtualNodeIndex, IInpCLDParameterEntity? Entity = null) : base(CLDFile, NodeIndex, VirtualNodeIndex, Entity)
    {
        fArrayEntity = fPP.Entity as IInpCLDArrayParameterEntity;
    }
    /// <summary>
    /// Index runs from 0 to TopItem; the result is null when Create finds no parameter entity for
    /// the child.
    /// </summary>
    public INamedProperty? this[int Index]
    {
        get
        {
            var ptr = fArrayEntity!.GetChildParamByIndex(fPP, Index);
            return Create(ptr.CLDFile, ptr.NodeIndex, ptr.VirtualNodeIndex, ptr.Entity);
        }
    }
    /// <summary>
    /// Last valid index, so an empty array gives -1.
    /// </summary>
    public int TopItem
    {
        get
        {
            return (fArrayEntity!.GetChildParamCount(fPP)) - 1;
        }
    }
    public string CollectionKeyField
    {
        get
        {
            return fArrayEntity!.GetCollectionKeyField(fPP);
        }
    }

    public string CollectionKeyValueField
    {
        get
        {
            return fArrayEntity!.GetCollectionValueField(fPP);
        }
    }

}
