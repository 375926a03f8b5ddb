/*
 * Wraps a delay command; its TimeSpan is a double read from CLD slot 1, not a System.TimeSpan.
 */
namespace SyleVia.App;

using SyleVia.SDK;

public class CLDDelayCommand : CLDCommand, ICLDDelayCommand
{
    public CLDDelayCommand(CLDFile ACLDFile, uint ANodeType, int ANodeIndex)
        : base(ACLDFile, ANodeType, ANodeIndex)
    {
    }

    #region ICLDDelayCommand Members

    public double TimeSpan => (double)CLD[1];

    #endregion
}
