/*
 * Takeover command whose target connector ID is the command's string data CLDataS, returned
 * unchanged.
 */
using SyleVia.App;
using SyleVia.SDK;

namespace SyleVia.App
{
    public class CLDTakeoverCommand : CLDCommand, ICLDTakeoverCommand
    {
        public CLDTakeoverCommand(CLDFile ACLDFile, uint ANodeType, int ANodeIndex)
            : base(ACLDFile, ANodeType, ANodeIndex)
        { }

        public string TargetConnectorID => this.CLDataS;
    }
}
