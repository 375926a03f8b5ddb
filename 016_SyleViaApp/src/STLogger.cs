/*
 * Adapts the IST_Logger interface to InpLog. While the logger is enabled, Add forwards each item's
 * fields, with its event type cast numerically to InpLogEventType. Start and Stop toggle that
 * enabled flag, and while it is off LogEventIsEnabled reports false for every type. Filtering
 * treats LogLevel as a bit mask against the event type value.
 */
using STLoggingInterface;
using System.Runtime.InteropServices;

namespace SyleVia.App
{
    internal class STLogger : IST_Logger
    {
        private UInt16 fLogLevel;
        private bool fEnabled = true;

        public STLogger()
        {
            // Initial bit mask of enabled event types; the LogLevel setter can replace it.
            fLogLevel = 3711;
        }
        public void Add([ComAliasName("STLoggingInterface.TST_LogItem")] TST_LogItem Event)
        {
            if (!fEnabled)
            {
                return;
            }
            InpLog.AddEvent((InpLogEventType)Event.EventType, Event.Msg, Event.ThreadID, Event.SrcModule, Event.SubModule);
        }

        public bool IsIgnoreExceptionClass(string ExceptionClass)
        {
            // Matching is a substring search in the fixed list text, so any name contained
            // anywhere in that text counts as ignored.
            return GeneralUtils.STDefLib.STDef.Pos(ExceptionClass, IgnoreExceptionStr) >= 0;
        }

        public bool LogEventIsEnabled([ComAliasName("STLoggingInterface.TST_LogEventType")] TST_LogEventType EventType)
        {
            if (!fEnabled)
            {
                return false;
            }

            // An event type is enabled when its value shares at least one bit with the level mask.
            return (fLogLevel & (UInt16)EventType) != 0;
        }

        public void Start()
        {
            fEnabled = true;
        }

        public void Stop()
        {
            fEnabled = false;
        }

        [ComAliasName("STLoggingInterface.TST_LogLevel")]
        [DispId(1610678275)]
        public ushort LogLevel
        {
            get
            {
                return fLogLevel;
            }
            set
            {
                fLogLevel = value;
            }
        }

        public void RegListener(IST_LogsListener Listener)
        {
        }

        public void UnRegListener(IST_LogsListener Listener)
        {
        }

        [DispId(1610678277)]
        public string LogLevelStr { get; set; }

        [DispId(1610678279)]
        public string IgnoreExceptionStr
        {
            get
            {
                return "TMathLibError, EMathLibError, ESGMError, EsgmSubtractError, EInnerCurve, ESolverError, _TExitDllException, EFaceCacheTriangulatorError, EECTriangulatorError, ETurn180, ETooManyLoops, ECannotFindPointToClose, EBadLoop, ESTArea, ESplitLineConstructingError, EIntCurve, ESyntaxError, EOddIntersPoint, ERangeError, EMetods, EECTriagulatorError";
            }
            set
            {
            }
        }
    }
}
