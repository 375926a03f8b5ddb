/*
 * Reads a tool load command, mixing numeric CLD slots with named values from the Bol, Int and Str
 * lookups. Through Geom the same object also serves as its own tool geometry, whose seven values
 * come from slots 5 and 8 through 13.
 */
namespace SyleVia.App;

using SyleVia.SDK;

public class CLDLoadToolCommand : CLDCommand, ICLDLoadToolCommand, IToolGeometry
{
    public CLDLoadToolCommand(CLDFile ACLDFile, uint ANodeType, int ANodeIndex) : base(ACLDFile, ANodeType, ANodeIndex)
    {
    }

    #region ICLDLoadToolCommand Members
    public bool ToolChanged => Bol["ToolChanged"];
    public int Number => (int)CLD[1];
    public int LCorNum => (int)CLD[6];
    public int RCorNum => (int)CLD[7];
    public int ConnectorIndex => Int["HolderID"];
    public string RevolverID => Str["RevolverID"];
    /// <summary>
    /// Overhang combines slots 2-4 with slots 19-22 into one location, and a new value is built on
    /// each read.
    /// </summary>
    public TInpLocation Overhang => new TInpLocation(CLD[2], CLD[3], CLD[4], CLD[19], CLD[20], CLD[21], CLD[22]);
    public CLDPlaneType Plane => CLDConst.PlaneCodeToType((int)CLD[14]);
    public double Durability => CLD[17];
    public IToolGeometry Geom => this;
    #endregion

    #region IToolGeometry Members
    double IToolGeometry.D => (double)CLD[5];
    double IToolGeometry.R => (double)CLD[11];
    double IToolGeometry.Rc => (double)CLD[13];
    double IToolGeometry.L => (double)CLD[8];
    double IToolGeometry.P => (double)CLD[9];
    double IToolGeometry.A => (double)CLD[10];
    double IToolGeometry.H => (double)CLD[12];
    #endregion

}
