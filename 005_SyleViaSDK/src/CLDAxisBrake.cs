/*
 * Models one axis entry of an axes-brake command and lets callers walk the axes of such a command.
 * CLDAxisBrake exposes an axis identifier string and an on/off brake state, both supplied by
 * overriding subclasses. Its IsX-style checks compare that identifier, ignoring case, against
 * fixed axis names. BrakeAxesEnumerator steps through an ICLDAxesBrakeCommand by index from 0 to
 * AxesCount - 1 and returns each Axis entry as an object.
 */
using System;
using System.Collections;
using GeneralUtils.STDefLib;

namespace SyleVia.SDK
{
    /// <summary>
    /// The base class returns 0, an empty ID and false for every value, so each Is* check is false
    /// until a subclass overrides ID.
    /// </summary>
    public class CLDAxisBrake
    {
        public virtual int   IntID     => default;
        public virtual string ID      => "";
        public virtual bool StateIsOn => default;

        /// <summary>
        /// Lets an axis be used directly in a condition by reading its brake state; a null
        /// reference throws here because StateIsOn is read on it.
        /// </summary>
        public static implicit operator bool(CLDAxisBrake ax)
        {
            return ax.StateIsOn;
        }
        /// <summary>
        /// Each Is* property repeats the name comparison on every call with no caching, so it
        /// always follows the current ID.
        /// </summary>
        public bool IsX
        {
            get
            {
                return STDef.SameText(this.ID, "AxisXPos");
            }
        }
        public bool IsY
        {
            get
            {
                return STDef.SameText(this.ID, "AxisYPos");
            }
        }
        public bool IsZ
        {
            get
            {
                return STDef.SameText(this.ID, "AxisZPos");
            }
        }
        public bool IsA
        {
            get
            {
                return STDef.SameText(this.ID, "AxisAPos");
            }
        }
        public bool IsB
        {
            get
            {
                return STDef.SameText(this.ID, "AxisBPos");
            }
        }
        public bool IsC
        {
            get
            {
                return STDef.SameText(this.ID, "AxisCPos");
            }
        }
        public bool IsC1
        {
            get
            {
                return STDef.SameText(this.ID, "AxisC1Pos");
            }
        }
        public bool IsC2
        {
            get
            {
                return STDef.SameText(this.ID, "AxisC2Pos");
            }
        }
        public bool IsA1
        {
            get
            {
                return STDef.SameText(this.ID, "AxisA1Pos");
            }
        }
        public bool IsA2
        {
            get
            {
                return STDef.SameText(this.ID, "AxisA2Pos");
            }
        }
        public bool IsA3
        {
            get
            {
                return STDef.SameText(this.ID, "AxisA3Pos");
            }
        }
        public bool IsA4
        {
            get
            {
                return STDef.SameText(this.ID, "AxisA4Pos");
            }
        }
        public bool IsA5
        {
            get
            {
                return STDef.SameText(this.ID, "AxisA5Pos");
            }
        }
        public bool IsA6
        {
            get
            {
                return STDef.SameText(this.ID, "AxisA6Pos");
            }
        }
        public bool IsE1
        {
            get
            {
                return STDef.SameText(this.ID, "ExtAxis1Pos");
            }
        }
        public bool IsE2
        {
            get
            {
                return STDef.SameText(this.ID, "ExtAxis2Pos");
            }
        }
        public bool IsE3
        {
            get
            {
                return STDef.SameText(this.ID, "ExtAxis3Pos");
            }
        }
    }

    public class BrakeAxesEnumerator : IEnumerator
    {
        private ICLDAxesBrakeCommand fCmd;

        /// <summary>
        /// -1 places the cursor before the first axis, as IEnumerator requires before the first
        /// MoveNext.
        /// </summary>
        private int position = -1;

        public BrakeAxesEnumerator(ICLDAxesBrakeCommand Cmd)
        {
            this.fCmd = Cmd;
        }

        // Declare the MoveNext method required by IEnumerator:
        public bool MoveNext()
        {
            position++;
            // AxesCount is read again on every step, so a command whose count changes mid-walk
            // shortens or lengthens the walk; with zero axes the first call already returns false.
            return (position < fCmd.AxesCount);
        }

        // Declare the Reset method required by IEnumerator:
        public void Reset()
        {
            position = -1;
        }

        // Declare the Current property required by IEnumerator:
        object IEnumerator.Current
        {
            get
            {
                // Current is valid only between a successful MoveNext and the end, so reading it
                // before the first step or after MoveNext returned false throws.
                if (position < 0 || position >= fCmd.AxesCount)
                    throw new InvalidOperationException();
                return fCmd.Axis[position];
            }
        }
    }
}
