/*
 * Represents one subroutine CL data file of a project, identified by its file index in the project
 * and by a numeric code parsed from the file's ID. Translate calls go back to the owning
 * CLDSubList, which finds the sub by that code.
 */
using SyleVia.SDK;
using STInpCLDataInterface;

namespace SyleVia.App
{
    public class CLDSub : ICLDSub
    {
        private CLDSubList fOwner;
        private int fFileIndex;
        private int fSubCode;

        public CLDSub(CLDSubList owner, int fileIndex)
        {
            fOwner = owner;
            fFileIndex = fileIndex;
            Name = "";
            fSubCode = -1;
            ICLDFile CLDFile = this.CLDFile;
            if (CLDFile is not null)
            {
                Name = CLDFile.Caption;
                // TryParse writes 0 on failure, so -1 is restored explicitly. An ID of "12" gives
                // 12, while a non-numeric ID gives -1.
                if (!int.TryParse(CLDFile.ID, out fSubCode))
                    fSubCode = -1;
            }
            StartCaption = "";
            EndCaption = "";
            Translated = false;
        }

        public int FileIndex => fFileIndex;

        public ICLDFile CLDFile => fOwner.Project.CLDFiles[fFileIndex];

        public string Name { get; set; }

        public int SubCode => fSubCode;

        public int Tag { get; set; }

        public object Data { get; set; }

        public string StartCaption { get; set; }

        public string EndCaption { get; set; }

        public INCLabel StartLabel { get; set; }

        public INCLabel EndLabel { get; set; }

        public bool Translated { get; internal set; }

        public void Translate()
        {
            // The owner looks subs up by SubCode, so subs sharing a code, including -1, all
            // resolve to the first such sub in the list.
            fOwner.Translate(SubCode);
        }

        public void Translate(bool markTranslated)
        {
            fOwner.Translate(SubCode, markTranslated);
        }
    }
}
