/*
 * Walks a tree of STCustomProp nodes by holding one current node and following its Child, Sibling
 * or Parent link. Each move returns false and leaves the position unchanged when the link is null.
 * Copies and Assign share nodes rather than duplicating the tree.
 */
using STCustomPropTypes;

namespace SyleVia.App
{
    //Класс интератора для обхода дерева полльзовательских свойств.
    class STCustomPropIterator: IST_CustomPropIterator
    {
        private STCustomProp fCurProp;
        public IST_CustomProp CurProp => fCurProp;

        public STCustomPropIterator(STCustomProp curProp)
        {
            fCurProp = curProp;
        }
        public void Assign(IST_CustomPropIterator it)
        {
            // A current node that is not an STCustomProp, or is null, sets this iterator's node to
            // null.
            if (it.CurProp is STCustomProp curProp)
                fCurProp = curProp;
            else
                fCurProp = null;
        }

        public IST_CustomPropIterator GetCopy()
        {
            return new STCustomPropIterator(fCurProp);
        }

        public bool IsEq(IST_CustomPropIterator it)
        {
            // Compares by reference; two iterators both at null are not equal, because the type
            // pattern fails on null.
            return it.CurProp is STCustomProp curProp && fCurProp == curProp;
        }

        public bool MoveToChild()
        {
            bool res = fCurProp.Child != null;
            if (res)
                fCurProp = fCurProp.Child;
            return res;
        }
        public bool MoveToSibling()
        {
            bool res = fCurProp.Sibling != null;
            if (res)
                fCurProp = fCurProp.Sibling;
            return res;
        }
        public bool MoveToParent()
        {
            bool res = fCurProp.Parent != null;
            if (res)
                fCurProp = fCurProp.Parent;
            return res;
        }
    }
}
