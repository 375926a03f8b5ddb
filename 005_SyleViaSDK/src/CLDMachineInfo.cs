namespace SyleVia.SDK
{
    /// <summary>
    /// Interface for machine axis information
    /// </summary>
    public interface ICLDMachineAxisInfo
    {
        /// <summary>
        /// Index in the array of axes
        /// </summary>
        int Index { get; }

        /// <summary>
        /// Axial motion identifier
        /// </summary>
        string AxisID   { get; }

        /// <summary>
        /// Address for marking the position of the axis in the NC block, can be empty in case of following axes
        /// </summary>
        string Address { get; }

        /// <summary>
        /// Returns <see langword="true"/> if axis is rotary
        /// </summary>
        bool IsRotary { get; }

        /// <summary>
        /// Returns <see langword="true"/> if axis is enabled
        /// </summary>
        bool Enabled { get; }
        /// <summary>
        /// Default interface members: each is true when AxisID matches the axis name under
        /// STDef.SameText.
        /// </summary>
        public bool IsX
        {
            get { return GeneralUtils.STDefLib.STDef.SameText(this.AxisID, "AxisXPos"); }
        }
        public bool IsY
        {
            get { return GeneralUtils.STDefLib.STDef.SameText(this.AxisID, "AxisYPos"); }
        }
        public bool IsZ
        {
            get { return GeneralUtils.STDefLib.STDef.SameText(this.AxisID, "AxisZPos"); }
        }
        public bool IsA
        {
            get { return GeneralUtils.STDefLib.STDef.SameText(this.AxisID, "AxisAPos"); }
        }
        public bool IsB
        {
            get { return GeneralUtils.STDefLib.STDef.SameText(this.AxisID, "AxisBPos"); }
        }
        public bool IsC
        {
            get { return GeneralUtils.STDefLib.STDef.SameText(this.AxisID, "AxisCPos"); }
        }
        public bool IsC1
        {
            get { return GeneralUtils.STDefLib.STDef.SameText(this.AxisID, "AxisC1Pos"); }
        }
        public bool IsC2
        {
            get { return GeneralUtils.STDefLib.STDef.SameText(this.AxisID, "AxisC2Pos"); }
        }
        public bool IsA1
        {
            get { return GeneralUtils.STDefLib.STDef.SameText(this.AxisID, "AxisA1Pos"); }
        }
        public bool IsA2
        {
            get { return GeneralUtils.STDefLib.STDef.SameText(this.AxisID, "AxisA2Pos"); }
        }
        public bool IsA3
        {
            get { return GeneralUtils.STDefLib.STDef.SameText(this.AxisID, "AxisA3Pos"); }
        }
        public bool IsA4
        {
            get { return GeneralUtils.STDefLib.STDef.SameText(this.AxisID, "AxisA4Pos"); }
        }
        public bool IsA5
        {
            get { return GeneralUtils.STDefLib.STDef.SameText(this.AxisID, "AxisA5Pos"); }
        }
        public bool IsA6
        {
            get { return GeneralUtils.STDefLib.STDef.SameText(this.AxisID, "AxisA6Pos"); }
        }
        public bool IsE1
        {
            // External axes use the ExtAxisNPos names.
            get { return GeneralUtils.STDefLib.STDef.SameText(this.AxisID, "ExtAxis1Pos"); }
        }
        public bool IsE2
        {
            get { return GeneralUtils.STDefLib.STDef.SameText(this.AxisID, "ExtAxis2Pos"); }
        }
        public bool IsE3
        {
            get { return GeneralUtils.STDefLib.STDef.SameText(this.AxisID, "ExtAxis3Pos"); }
        }
    }

    /// <summary>
    /// Interface for machine information
    /// </summary>
    public interface ICLDMachineInfo
    {
        /// <summary>
        /// Machine type ID string
        /// </summary>
        string MachineID { get; }

        /// <summary>
        /// Machine type name, can be empty
        /// </summary>
        string MachineName { get; }

        /// <summary>
        /// Machine group, can be empty
        /// </summary>
        string Group { get; }

        /// <summary>
        /// Axes count in the array of axes
        /// </summary>
        int AxesCount { get; }

        /// <summary>
        /// Indexer for array of axes
        /// </summary>
        ICLDMachineAxesIndexer Axes { get; }

        /// <summary>
        /// Find axis by AxisID and return his index, -1 if axis with specified ID absent
        /// </summary>
        int IndexOfAxis(string axisID);

        /// <summary>
        /// Interface to properties of the machine group, can be NIL, always not NIL if Group<>''
        /// </summary>
        INamedProperty Equipment { get; }
        /// <summary>
        /// Each Has check relies on the Axes indexer returning null for an axis name the machine
        /// lacks.
        /// </summary>
        public bool HasXAxis
        { get { return Axes["AxisXPos"] != null; } }
        public bool HasYAxis
        { get { return Axes["AxisYPos"] != null; } }
        public bool HasZAxis
        { get { return Axes["AxisZPos"] != null; } }
        public bool HasAAxis
        { get { return Axes["AxisAPos"] != null; } }
        public bool HasBAxis
        { get { return Axes["AxisBPos"] != null; } }
        public bool HasCAxis
        { get { return Axes["AxisCPos"] != null; } }
        public bool HasC1Axis
        { get { return Axes["AxisC1Pos"] != null; } }
        public bool HasC2Axis
        { get { return Axes["AxisC2Pos"] != null; } }
        public bool HasA1Axis
        { get { return Axes["AxisA1Pos"] != null; } }
        public bool HasA2Axis
        { get { return Axes["AxisA2Pos"] != null; } }
        public bool HasA3Axis
        { get { return Axes["AxisA3Pos"] != null; } }
        public bool HasA4Axis
        { get { return Axes["AxisA4Pos"] != null; } }
        public bool HasA5Axis
        { get { return Axes["AxisA5Pos"] != null; } }
        public bool HasA6Axis
        { get { return Axes["AxisA6Pos"] != null; } }
        public bool HasE1Axis
        { get { return Axes["ExtAxis1Pos"] != null; } }
        public bool HasE2Axis
        { get { return Axes["ExtAxis2Pos"] != null; } }
        public bool HasE3Axis
        { get { return Axes["ExtAxis3Pos"] != null; } }
    }
}
