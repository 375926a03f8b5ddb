/*
 * Wraps an axes-brake command as a fixed set of per-axis brake entries, one for each axis counted
 * in CLD[1] when the command is constructed. The command hands itself out as the axis indexer and
 * as the enumerable, so all lookups go to the same array. Axes can be found by position, or by ID
 * through a linear STDef.SameText scan. The lettered shortcuts A to E3 are string lookups with
 * fixed IDs.
 */
using SyleVia.SDK;
using GeneralUtils.STDefLib;

namespace SyleVia.App
{
    public class CLDAxesBrakeCommand : CLDCommand, ICLDAxesBrakeCommand, ICLDBrakeAxesIndexer, System.Collections.IEnumerable
    {
        /// <summary>
        /// Sized once in the constructor and never resized, so AxesCount and valid indexes stay
        /// fixed for the life of the command.
        /// </summary>
        TCLDAxisBrake[] fAxes;

        public CLDAxesBrakeCommand(CLDFile ACLDFile, uint ANodeType, int ANodeIndex)
            : base(ACLDFile, ANodeType, ANodeIndex)
        {
            // CLD[1] gives the axis count; entry i is built with its own position i, so a count of
            // 3 gives entries 0, 1 and 2.
            fAxes = new TCLDAxisBrake[(int)CLD[1]];
            for (int i = 0; i < fAxes.Length; i++)
                fAxes[i] = new TCLDAxisBrake(this, i);
        }

        public int AxesCount { get { return fAxes.Length; } }
        public ICLDBrakeAxesIndexer Axis { get { return this; } }
        public System.Collections.IEnumerable Axes { get { return this; } }

        public System.Collections.IEnumerator GetEnumerator()
            => new BrakeAxesEnumerator(this);

        /// <summary>
        /// Returns the first match, so with duplicate IDs the later entries are never reached by
        /// ID; returns -1 when nothing matches.
        /// </summary>
        int IndexOfAxisID(string ID)
        {
            for (int i = 0; i < fAxes.Length; i++)
                if (STDef.SameText(fAxes[i].ID, ID))
                    return i;
            return -1;
        }

        public bool HasAxis(string ID) => IndexOfAxisID(ID) >= 0;

        CLDAxisBrake ICLDBrakeAxesIndexer.this[int Index]
        {
            get
            {
                // An out-of-range index logs an error and yields null instead of throwing, so
                // callers must check for null.
                if (Index >= 0 && Index < fAxes.Length)
                    return fAxes[Index];
                else
                {
                    Log.Error($"{Name}: axis index '{Index}' out of bounds.");
                    return null;
                }
            }
        }

        CLDAxisBrake ICLDBrakeAxesIndexer.this[string ID]
        {
            get
            {
                // Unlike the integer indexer, an unknown ID returns null without logging anything.
                int idx = IndexOfAxisID(ID);
                if (idx >= 0)
                    return fAxes[idx];
                else
                    return null;
            }
        }

        /// <summary>
        /// Each shortcut yields null when the command has no axis with that fixed ID.
        /// </summary>
        CLDAxisBrake ICLDBrakeAxesIndexer.A => Axis["AxisAPos"];
        CLDAxisBrake ICLDBrakeAxesIndexer.B => Axis["AxisBPos"];
        CLDAxisBrake ICLDBrakeAxesIndexer.C => Axis["AxisCPos"];
        CLDAxisBrake ICLDBrakeAxesIndexer.C1 => Axis["AxisC1Pos"];
        CLDAxisBrake ICLDBrakeAxesIndexer.C2 => Axis["AxisC2Pos"];
        CLDAxisBrake ICLDBrakeAxesIndexer.E1 => Axis["ExtAxis1Pos"];
        CLDAxisBrake ICLDBrakeAxesIndexer.E2 => Axis["ExtAxis2Pos"];
        CLDAxisBrake ICLDBrakeAxesIndexer.E3 => Axis["ExtAxis3Pos"];
    }
}
