/*
 * Collects a project's technological operation files in file order and gives access by list
 * position or by project file index. Operations use IndexOfOp and GetOpByIndex to find their
 * neighbours.
 */
using System;
using System.Collections.Generic;
using SyleVia.SDK;
using STInpCLDataInterface;

namespace SyleVia.App
{
    public class CLDTechOperationList : ICLDTechOperationList
    {
        private CLDProject fProject;
        private List<CLDTechOperation> fOperations;

        public CLDTechOperationList(CLDProject project)
        {
            fProject = project;
            fOperations = [];
            for (var i = 0; i < fProject.FileCount; i++)
            {
                // Only TechOperation files are listed, and the list does not change after
                // construction.
                if (fProject[i].FileType == CLDFileType.TechOperation)
                {
                    CLDTechOperation Op = new CLDTechOperation(this, i);
                    fOperations.Add(Op);
                }
            }
        }

        public CLDTechOperation GetOpByIndex(int index)
        {
            // Unlike the indexer, this has no range check, so an out-of-range index makes the List
            // throw ArgumentOutOfRangeException.
            return fOperations[index];
        }

        public int IndexOfOp(CLDTechOperation op)
        {
            return fOperations.IndexOf(op);
        }

        public CLDProject Project => fProject;

        public ICLDTechOperation GetOperationByFileIndex(int cldFileIndex)
        {
            // This is a linear search that returns null when no operation uses that file index.
            for (var i = 0; i < fOperations.Count; i++)
            {
                CLDTechOperation Op = GetOpByIndex(i);
                if (Op.FileIndex == cldFileIndex)
                    return Op;
            }
            return null;
        }

        public int Count => fOperations.Count;

        public ICLDTechOperation this[int index]
        {
            get
            {
                // Out-of-range positions return null.
                if (index < 0 || index >= fOperations.Count)
                    return null;
                return fOperations[index];
            }
        }
    }
}
