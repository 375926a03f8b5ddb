/*
 * Declares an OpStop command that adds no members beyond CLDCommand.
 */
namespace SyleVia.App;

using SyleVia.SDK;

public class CLDOpStopCommand : CLDCommand, ICLDOpStopCommand
{
    public CLDOpStopCommand(CLDFile ACLDFile, uint ANodeType, int ANodeIndex) : base(ACLDFile, ANodeType, ANodeIndex)
    {
    }
}
