/*
 * Collects values and names from the CLData input interfaces into 1-based arrays. Slot 0 is
 * unused, and receiver index i is stored at i + 1. SetCount must come before the values or names
 * are written, because writes into a null or too-short array are dropped without notice. Values
 * and names are sized separately through the two SetCount methods.
 */
using SyleVia.SDK;
using STInpCLDataInterface;

namespace SyleVia.App
{
    public class TCLDArray : CLDArray, IInpCLDFloatArrayReceiver, IInpCLDArrayNamesReceiver
    {
        public TCLDArray() : base()
        {
        }

        public void SetInitNamesProc(InitNamesProc proc)
            => fInitNamesProc = proc;

        public void SetCount(int ACount)
        {
            // Example: ACount 3 gives length 4, and indexes 0 to 2 land in slots 1 to 3; zero or a
            // negative count clears the array.
            if (ACount > 0)
                Values = new InpNumber[ACount + 1];
            else
                Values = null;
        }

        /// <summary>
        /// An index outside 0 to count - 1, or a call before SetCount, is ignored.
        /// </summary>
        public void SetValue(int Index, double Value)
        {
            if (Values != null)
                if (Index >= 0 && Index + 1 < Values.Length)
                    Values[Index + 1] = (InpNumber)Value;
        }

        /// <summary>
        /// Explicit implementation, so the names count is set only through
        /// IInpCLDArrayNamesReceiver; the public SetCount sizes Values.
        /// </summary>
        void IInpCLDArrayNamesReceiver.SetCount(int ACount)
        {
            if (ACount > 0)
                Names = new string[ACount + 1];
            else
                Names = null;
        }

        void IInpCLDArrayNamesReceiver.SetName(int Index, string Name)
        {
            if (Names != null)
                if (Index >= 0 && Index + 1 < Names.Length)
                    Names[Index + 1] = Name;
        }

        /// <summary>
        /// Array.Clone makes a new array, so resizing or replacing entries in it leaves Values
        /// alone; returns null when there are no values.
        /// </summary>
        public InpNumber[] ToArray()
        {
            if (Values is not null)
                return (InpNumber[])Values.Clone();
            return null;
        }

        public void Clear()
        {
            Values = null;
            Names = null;
        }
    }
}
