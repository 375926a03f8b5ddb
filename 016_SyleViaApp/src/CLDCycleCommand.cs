/*
 * Wraps a cycle command whose cycle type is the integer part of CLD slot 1.
 */
namespace SyleVia.App;

using SyleVia.SDK;

public class CLDCycleCommand : CLDCommand, ICLDCycleCommand
{
    public CLDCycleCommand(CLDFile ACLDFile, uint ANodeType, int ANodeIndex) : base(ACLDFile, ANodeType, ANodeIndex)
    {
    }

    #region ICLDCycleCommand Members

    public int CycleType => (int)CLD[1];

    #endregion

}
