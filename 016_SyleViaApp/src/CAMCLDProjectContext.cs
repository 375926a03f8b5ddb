/*
 * Keeps per-project state for a CAM CL data project: the source project object and its file name,
 * a CLDProject wrapper built on first use, the current position as a file/command pair, and a
 * concurrent set of breakpoints on such pairs. HasBreakpointAtCurrentPos combines that set with
 * CurrentFile and CurrentCmd, so callers must keep those two up to date.
 */
using System.Collections.Concurrent;
using STInpCLDataInterface;
using SyleVia.SDK;

namespace SyleVia.App
{
    class CAMCLDProjectContext
    {
        /// <summary>
        /// Breakpoints are keyed by the file/command pair; the bool value is always false and never
        /// read, so only key presence matters.
        /// </summary>
        private ConcurrentDictionary<CLDataBreakpoint, bool> fBreakpoints;
        private CLDProject fDotNetProjectWrapper;

        public CAMCLDProjectContext(IInpCLDProject Project, string FileName)
        {
            this.Project = Project;
            this.FileName = FileName;
            fBreakpoints = new ConcurrentDictionary<CLDataBreakpoint, bool>();
        }

        ~CAMCLDProjectContext()
        {
            fDotNetProjectWrapper = null;
        }

        public IInpCLDProject Project { get; }
        public CLDProject DotNetProjectWrapper {  
            get 
            {
                // The wrapper is created from whatever CLDTranslator holds at this moment; a
                // translator assigned later does not reach an existing wrapper, so set
                // CLDTranslator before the first read.
                if (fDotNetProjectWrapper is null)
                    fDotNetProjectWrapper = new CLDProject(Project, CLDTranslator);
                return fDotNetProjectWrapper;
            } 
        }
        public string FileName { get; }
        public ICLDTranslator CLDTranslator { get; set; }

        public void AddBreakpoint(int cldFile, int cldCommand)
        {
            CLDataBreakpoint Bp;
            Bp.cldFile = cldFile;
            Bp.cldCommand = cldCommand;
            // TryAdd leaves an existing entry untouched, so adding the same pair twice is
            // harmless.
            fBreakpoints.TryAdd(Bp, false);
        }

        public void DeleteBreakpoint(int cldFile, int cldCommand)
        {
            CLDataBreakpoint Bp;
            Bp.cldFile = cldFile;
            Bp.cldCommand = cldCommand;
            bool Value;
            // Removing a pair that was never added does nothing.
            fBreakpoints.TryRemove(Bp, out Value);
        }

        public void ClearBreakpoints()
        {
            fBreakpoints.Clear();
        }

        bool HasBreakpointAt(int cldFile, int cldCommand)
        {
            CLDataBreakpoint Bp;
            Bp.cldFile = cldFile;
            Bp.cldCommand = cldCommand;
            return fBreakpoints.TryGetValue(Bp, out _);
        }

        public bool HasBreakpointAtCurrentPos() => HasBreakpointAt(CurrentFile, CurrentCmd);

        public int CurrentFile { get; set; }
        public int CurrentCmd { get; set; }
    }
}
