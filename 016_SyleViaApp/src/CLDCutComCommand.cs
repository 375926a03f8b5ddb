/*
 * Decodes a CutCom command from the CLD array: slot 1 holds on/off, slot 2 length or radius, slot
 * 3 the corrector number and slot 10 the side.
 */
namespace SyleVia.App;

using SyleVia.SDK;

public class CLDCutComCommand : CLDCommand, ICLDCutComCommand
{
    public CLDCutComCommand(CLDFile ACLDFile, uint ANodeType, int ANodeIndex)
        : base(ACLDFile, ANodeType, ANodeIndex)
    {
    }

    #region ICLDCutComCommand Members
    public bool IsOn => (int)CLD[1] == 71;
    public bool IsOff => (int)CLD[1] == 72;
    /// <summary>
    /// IsLength and IsRadius test the same slot, so at most one is true, and any other code makes
    /// both false.
    /// </summary>
    public bool IsLength => (int)CLD[2] == 9;
    public bool IsRadius => (int)CLD[2] == 23;
    public bool IsRightDirection => (int)CLD[10] == 24;
    public bool IsLeftDirection => (int)CLD[10] == 8;
    public int CorrectorNumber => (int)CLD[3];
    #endregion
}
