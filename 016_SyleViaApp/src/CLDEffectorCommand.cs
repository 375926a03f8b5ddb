/*
 * Reads an effector command: CLD[1] is the effector ID, and CLD[2] is 71 for on or 72 for off. Any
 * other code makes both flags false.
 */
using SyleVia.App;
using SyleVia.SDK;

namespace SyleVia.App
{
    public class CLDEffectorCommand : CLDCommand, ICLDEffectorCommand
    {
        public CLDEffectorCommand(CLDFile ACLDFile, uint ANodeType, int ANodeIndex)
            : base(ACLDFile, ANodeType, ANodeIndex)
        { }

        public bool IsOn => (int)CLD[2] == 71;
        public bool IsOff => (int)CLD[2] == 72;
        public int EffectorID => (int)CLD[1];
    }
}
