/*
 * Adapts a postprocessor's arc settings to the IInpPostprocessor interface that the CLData input
 * reads. Each property reads fPost.Settings when it is accessed, so later changes to the settings
 * are seen.
 */
using SyleVia.SDK;
using STInpCLDataInterface;

namespace SyleVia.App
{
    public class TPostprocessorInfo : IInpPostprocessor
    {
        TPostprocessor fPost;

        public TPostprocessorInfo(TPostprocessor Post)
        {
            fPost = Post;
        }

        public TPostprocessor Post => fPost;

        public bool DivideCirclesInHalf
            => fPost.Settings.Arcs.BreakMode == ArcBreakMode.Halfs;

        public bool DivideCirclesIntoQuarters
            => fPost.Settings.Arcs.BreakMode == ArcBreakMode.Quaters;

        public double LinearApproxPrec => fPost.Settings.Arcs.Tolerance;

        /// <summary>
        /// Always reports that a precision has been set, so LinearApproxPrec is always offered to
        /// the caller.
        /// </summary>
        public bool LinearApproxPrecSet => true;

        public double MaxCirclesRaius => fPost.Settings.Arcs.MaxRadius;

        /// <summary>
        /// Circles count as supported in every break mode except Cuts, including Halfs and Quaters,
        /// which also set their divide flags.
        /// </summary>
        public bool SupportCircles
            => fPost.Settings.Arcs.BreakMode != ArcBreakMode.Cuts;

        public bool SupportHelix
            => !fPost.Settings.Arcs.BreakHelix;

        /// <summary>
        /// Comment strings are handed back unchanged.
        /// </summary>
        public string TranslateCommentString(string CLDataS)
            => CLDataS;

        public bool SkipLoadTLIfNoToolChange 
            => fPost.Settings.SkipLoadTLIfNoToolChange;
    }
}
