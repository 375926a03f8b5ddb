/*
 * Represents one axis value of a multi-axis motion and lets callers walk the axes of such a
 * motion. CLDMultiMotionAxis exposes an integer ID, a string ID and a position value from
 * overriding subclasses, converts implicitly to that value and reports which named axis it is.
 * Each Is* check compares the string ID for its axis name, then stores the integer ID of the first
 * match in a static field shared by all instances. After that, checks compare integers only.
 * MultiMotionAxesEnumerator walks an ICLDMultiAxisArray by index from 0 to AxesCount - 1.
 */
using System;
using System.Collections;
using GeneralUtils.STDefLib;

namespace SyleVia.SDK
{
    public class CLDMultiMotionAxis
    {
        /// <summary>
        /// Static per-axis caches of the integer ID first seen with the matching name. -1 means
        /// nothing is learned yet; once set, a field is never reset, so every instance for the rest
        /// of the process is judged by that integer.
        /// </summary>
        private static int fAxisXid = -1;
        private static int fAxisYid = -1;
        private static int fAxisZid = -1;
        private static int fAxisAid = -1;
        private static int fAxisBid = -1;
        private static int fAxisCid = -1;
        private static int fAxisC1id = -1;
        private static int fAxisC2id = -1;
        private static int fAxisA1id = -1;
        private static int fAxisA2id = -1;
        private static int fAxisA3id = -1;
        private static int fAxisA4id = -1;
        private static int fAxisA5id = -1;
        private static int fAxisA6id = -1;
        private static int fAxisE1id = -1;
        private static int fAxisE2id = -1;
        private static int fAxisE3id = -1;

        public virtual int    IntID => default;
        public virtual string ID => "";
        public virtual double Value => default;

        /// <summary>
        /// Lets an axis be used as a number in expressions; a null reference throws because Value
        /// is read on it.
        /// </summary>
        public static implicit operator double(CLDMultiMotionAxis ax)
        {
            return ax.Value;
        }
        public bool IsX
        {
            get
            {
                // Once learned, the result depends only on IntID. For example, if the first axis
                // named AxisXPos had IntID 3, any later axis with IntID 3 is X and every other
                // axis is not, whatever its ID string says. This requires each integer ID to stand
                // for the same axis name across all motions.
                if (fAxisXid >= 0) return this.IntID == fAxisXid;
                bool res = STDef.SameText(this.ID, "AxisXPos");
                // Only a match is cached: non-matching axes leave the field at -1 and keep doing
                // the string comparison. A negative IntID stored here still fails the >= 0 test,
                // so the cache stays unlearned.
                if (res) fAxisXid = this.IntID;
                return res;
            }
        }
        /// <summary>
        /// Every Is* property below follows the same learn-once pattern, each with its own static
        /// field and axis name.
        /// </summary>
        public bool IsY
        {
            get
            {
                if (fAxisYid >= 0) return this.IntID == fAxisYid;
                bool res = STDef.SameText(this.ID, "AxisYPos");
                if (res) fAxisYid = this.IntID;
                return res;
            }
        }
        public bool IsZ
        {
            get
            {
                if (fAxisZid >= 0) return this.IntID == fAxisZid;
                bool res = STDef.SameText(this.ID, "AxisZPos");
                if (res) fAxisZid = this.IntID;
                return res;
            }
        }
        public bool IsA
        {
            get
            {
                if (fAxisAid >= 0) return this.IntID == fAxisAid;
                bool res = STDef.SameText(this.ID, "AxisAPos");
                if (res) fAxisAid = this.IntID;
                return res;
            }
        }
        public bool IsB
        {
            get
            {
                if (fAxisBid >= 0) return this.IntID == fAxisBid;
                bool res = STDef.SameText(this.ID, "AxisBPos");
                if (res) fAxisBid = this.IntID;
                return res;
            }
        }
        public bool IsC
        {
            get
            {
                if (fAxisCid >= 0) return this.IntID == fAxisCid;
                bool res = STDef.SameText(this.ID, "AxisCPos");
                if (res) fAxisCid = this.IntID;
                return res;
            }
        }
        public bool IsC1
        {
            get
            {
                if (fAxisC1id >= 0) return this.IntID == fAxisC1id;
                bool res = STDef.SameText(this.ID, "AxisC1Pos");
                if (res) fAxisC1id = this.IntID;
                return res;
            }
        }
        public bool IsC2
        {
            get
            {
                if (fAxisC2id >= 0) return this.IntID == fAxisC2id;
                bool res = STDef.SameText(this.ID, "AxisC2Pos");
                if (res) fAxisC2id = this.IntID;
                return res;
            }
        }
        public bool IsA1
        {
            get
            {
                if (fAxisA1id >= 0) return this.IntID == fAxisA1id;
                bool res = STDef.SameText(this.ID, "AxisA1Pos");
                if (res) fAxisA1id = this.IntID;
                return res;
            }
        }
        public bool IsA2
        {
            get
            {
                if (fAxisA2id >= 0) return this.IntID == fAxisA2id;
                bool res = STDef.SameText(this.ID, "AxisA2Pos");
                if (res) fAxisA2id = this.IntID;
                return res;
            }
        }
        public bool IsA3
        {
            get
            {
                if (fAxisA3id >= 0) return this.IntID == fAxisA3id;
                bool res = STDef.SameText(this.ID, "AxisA3Pos");
                if (res) fAxisA3id = this.IntID;
                return res;
            }
        }
        public bool IsA4
        {
            get
            {
                if (fAxisA4id >= 0) return this.IntID == fAxisA4id;
                bool res = STDef.SameText(this.ID, "AxisA4Pos");
                if (res) fAxisA4id = this.IntID;
                return res;
            }
        }
        public bool IsA5
        {
            get
            {
                if (fAxisA5id >= 0) return this.IntID == fAxisA5id;
                bool res = STDef.SameText(this.ID, "AxisA5Pos");
                if (res) fAxisA5id = this.IntID;
                return res;
            }
        }
        public bool IsA6
        {
            get
            {
                if (fAxisA6id >= 0) return this.IntID == fAxisA6id;
                bool res = STDef.SameText(this.ID, "AxisA6Pos");
                if (res) fAxisA6id = this.IntID;
                return res;
            }
        }
        public bool IsE1
        {
            get
            {
                if (fAxisE1id >= 0) return this.IntID == fAxisE1id;
                bool res = STDef.SameText(this.ID, "ExtAxis1Pos");
                if (res) fAxisE1id = this.IntID;
                return res;
            }
        }
        public bool IsE2
        {
            get
            {
                if (fAxisE2id >= 0) return this.IntID == fAxisE2id;
                bool res = STDef.SameText(this.ID, "ExtAxis2Pos");
                if (res) fAxisE2id = this.IntID;
                return res;
            }
        }
        public bool IsE3
        {
            get
            {
                if (fAxisE3id >= 0) return this.IntID == fAxisE3id;
                bool res = STDef.SameText(this.ID, "ExtAxis3Pos");
                if (res) fAxisE3id = this.IntID;
                return res;
            }
        }
    }

    public class MultiMotionAxesEnumerator : IEnumerator
    {
        private ICLDMultiAxisArray fCmd;

        /// <summary>
        /// -1 is the position before the first axis, which is required before the first MoveNext.
        /// </summary>
        private int position = -1;

        public MultiMotionAxesEnumerator(ICLDMultiAxisArray Cmd)
        {
            this.fCmd = Cmd;
        }

        // Declare the MoveNext method required by IEnumerator:
        public bool MoveNext()
        {
            position++;
            // AxesCount is reread on each step; with zero axes the first call returns false.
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
                // Throws when read before the first MoveNext or after the walk has ended, as the
                // IEnumerator contract expects.
                if (position < 0 || position >= fCmd.AxesCount)
                    throw new InvalidOperationException();
                // Axis is indexed from 0 here, unlike the 1-based CLDArray.
                return fCmd.Axis[position];
            }
        }
    }
}
