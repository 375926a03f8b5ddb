/*
 * Collects a project's subroutine files in file order and translates them through the
 * ICLDTranslator given at construction. Subs can be found by list position, by project file index
 * or by sub code; code lookups return the first match. Each sub's Translated flag records whether
 * it has been translated, and the bulk Translate uses it to skip subs already done.
 */
using System.Collections.Generic;
using SyleVia.SDK;
using STInpCLDataInterface;

namespace SyleVia.App
{
    public class CLDSubList : ICLDSubList
    {
        private CLDProject fProject;
        private ICLDTranslator fCLDTranslator;
        private List<CLDSub> fSubs;

        public CLDSubList(CLDProject project, ICLDTranslator cldTranslator)
        {
            fProject = project;
            fCLDTranslator = cldTranslator;
            fSubs = [];
            for (var i = 0; i < fProject.FileCount; i++)
            {
                // Only NCSub files become subs, and the list does not change after construction.
                if (fProject[i].FileType == CLDFileType.NCSub)
                {
                    CLDSub Sub = new CLDSub(this, i);
                    fSubs.Add(Sub);
                }
            }
        }

        public CLDProject Project => fProject;

        public int SubCount => fSubs.Count;

        public ICLDSub GetSubByIndex(int index)
        {
            // An out-of-range position gives null instead of throwing.
            if (index < 0 || index >= fSubs.Count)
                return null;
            return fSubs[index];
        }

        public ICLDSub GetSubByCLDFileIndex(int cldFileIndex)
        {
            for (var i = 0; i < fSubs.Count; i++)
            {
                CLDSub Sub = fSubs[i];
                if (Sub.FileIndex == cldFileIndex)
                    return Sub;
            }
            return null;
        }

        private int IndexOfSubCode(int cldSubCode)
        {
            for (var i = 0; i < fSubs.Count; i++)
            {
                if (fSubs[i].SubCode == cldSubCode)
                    return i;
            }
            return -1;
        }

        public ICLDSub this[int cldSubCode]
        {
            get
            {
                var Index = IndexOfSubCode(cldSubCode);
                if (Index >= 0)
                    return fSubs[Index];
                return null;
            }
        }

        public void Translate()
        {
            for (var i = 0; i < fSubs.Count; i++)
            {
                // The check runs before each sub, so a break requested through the translator
                // stops between files, and subs already done stay marked.
                if (fCLDTranslator.IsBreakedTranslation) break;
                CLDSub Sub = fSubs[i];
                // Subs that are already marked are skipped, so a second call only picks up the
                // remaining ones.
                if (!Sub.Translated)
                {
                    fCLDTranslator.TranslateCLDFile(Sub.CLDFile.Index);
                    Sub.Translated = true;
                }
            }
        }

        public void Translate(int cldSubCode)
        {
            Translate(cldSubCode, true);
        }

        public void Translate(int cldSubCode, bool markTranslated)
        {
            var Index = IndexOfSubCode(cldSubCode);
            if (Index < 0)
                return;
            CLDSub Sub = fSubs[Index];
            // This translates even a sub that is already marked. With markTranslated false the
            // flag is left unchanged, so a later bulk Translate can still translate it again.
            fCLDTranslator.TranslateCLDFile(Sub.CLDFile.Index);
            if (markTranslated)
                Sub.Translated = true;
        }
    }
}
