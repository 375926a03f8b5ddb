/*
 * Declares a Stop command that adds no members beyond CLDCommand.
 */
namespace SyleVia.App;

using SyleVia.SDK;

public class CLDStopCommand : CLDCommand, ICLDStopCommand
{
    public CLDStopCommand(CLDFile ACLDFile, uint ANodeType, int ANodeIndex) : base(ACLDFile, ANodeType, ANodeIndex)
    {
    }
}
