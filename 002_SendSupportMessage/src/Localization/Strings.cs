/*
 * Gives each text of the support-message program as a static property of Strings. Each property
 * reads the entry named like itself from the embedded Strings resources, in Culture.
 * Localization.SetLocalizationCulture sets that culture. No value is kept: every read asks the
 * ResourceManager again. So a culture set later applies to all later reads, but not to texts
 * already read.
 */
using System.Globalization;
using System.Resources;

namespace SendSupportMessageLocalization.Properties
{
    /// <summary>
    /// The texts of Strings.resx beside this file, in Culture (the current UI culture when null).
    /// </summary>
    public class Strings
    {
        /// <summary>
        /// The base name must match the name under which Strings.resx is embedded in this class's
        /// assembly. Otherwise the first GetString throws MissingManifestResourceException. Texts
        /// for other cultures come from satellite assemblies found beside that assembly.
        /// </summary>
        public static ResourceManager ResourceManager { get; } = new ResourceManager("SendSupportMessageLocalization.Properties.Strings", typeof(Strings).Assembly);

        /// <summary>
        /// Null until SetLocalizationCulture runs, and ResourceManager then uses the calling
        /// thread's current UI culture at each read. Being static, a value set here holds for every
        /// caller in the process.
        /// </summary>
        public static CultureInfo Culture { get; set; }

        /// <summary>
        /// nameof makes the property name the resource key. Renaming a property without renaming
        /// its entry in Strings.resx makes it return null, because GetString gives null for a key
        /// found in no resource set.
        /// </summary>
        public static string BtnNo => ResourceManager.GetString(nameof(BtnNo), Culture);
        public static string BtnNoChange => ResourceManager.GetString(nameof(BtnNoChange), Culture);
        public static string BtnYes => ResourceManager.GetString(nameof(BtnYes), Culture);
        public static string BtnYesSend => ResourceManager.GetString(nameof(BtnYesSend), Culture);
        /// <summary>
        /// The key is spelled exactly as the property, so this reads the entry "DialogAffermative".
        /// The resx entry must carry the same spelling.
        /// </summary>
        public static string DialogAffermative => ResourceManager.GetString(nameof(DialogAffermative), Culture);
        public static string DialogErrorHeader => ResourceManager.GetString(nameof(DialogErrorHeader), Culture);
        public static string DialogSendContent => ResourceManager.GetString(nameof(DialogSendContent), Culture);
        public static string DialogSendHeader => ResourceManager.GetString(nameof(DialogSendHeader), Culture);
        public static string Feedback => ResourceManager.GetString(nameof(Feedback), Culture);
        /// <summary>
        /// A culture without an entry falls back through its parent cultures to the neutral
        /// resources. For example, with Culture de-AT, a key in neither de-AT nor de is taken from
        /// the neutral Strings.resx.
        /// </summary>
        public static string MachineTypeLathe => ResourceManager.GetString(nameof(MachineTypeLathe), Culture);
        public static string MachineTypeMilling => ResourceManager.GetString(nameof(MachineTypeMilling), Culture);
        public static string MachineTypeOther => ResourceManager.GetString(nameof(MachineTypeOther), Culture);
        public static string MachineTypeRobot => ResourceManager.GetString(nameof(MachineTypeRobot), Culture);
        public static string MachineTypeTurnMilling => ResourceManager.GetString(nameof(MachineTypeTurnMilling), Culture);
        /// <summary>
        /// Each call passes Culture as it is at that moment. Two reads of the same property can
        /// give different languages if the culture changes between them.
        /// </summary>
        public static string MsgAffirmativeToDeleteAttachedLogs => ResourceManager.GetString(nameof(MsgAffirmativeToDeleteAttachedLogs), Culture);
        public static string MsgCheckAttachedMachineList => ResourceManager.GetString(nameof(MsgCheckAttachedMachineList), Culture);
        public static string MsgCheckInformation => ResourceManager.GetString(nameof(MsgCheckInformation), Culture);
        public static string MsgConnectionError => ResourceManager.GetString(nameof(MsgConnectionError), Culture);
        public static string MsgIncorrectCNCName => ResourceManager.GetString(nameof(MsgIncorrectCNCName), Culture);
        public static string MsgIncorrectEmail => ResourceManager.GetString(nameof(MsgIncorrectEmail), Culture);
        public static string MsgIncorrectMachineName => ResourceManager.GetString(nameof(MsgIncorrectMachineName), Culture);
        public static string MsgIsCorrect => ResourceManager.GetString(nameof(MsgIsCorrect), Culture);
        public static string MsgRequiredChars => ResourceManager.GetString(nameof(MsgRequiredChars), Culture);
        public static string MsgServerError => ResourceManager.GetString(nameof(MsgServerError), Culture);
        public static string MsgValueIsNotSelected => ResourceManager.GetString(nameof(MsgValueIsNotSelected), Culture);
        public static string MsgcCheckReplyToEmail => ResourceManager.GetString(nameof(MsgcCheckReplyToEmail), Culture);
        /// <summary>
        /// Each of these keys is looked up and falls back on its own. One culture may translate
        /// some of them and leave others to the neutral text.
        /// </summary>
        public static string RTKTaskCladding => ResourceManager.GetString(nameof(RTKTaskCladding), Culture);
        public static string RTKTaskCutting => ResourceManager.GetString(nameof(RTKTaskCutting), Culture);
        public static string RTKTaskHeatTreatment => ResourceManager.GetString(nameof(RTKTaskHeatTreatment), Culture);
        public static string RTKTaskJetCutting => ResourceManager.GetString(nameof(RTKTaskJetCutting), Culture);
        public static string RTKTaskKnifeCutting => ResourceManager.GetString(nameof(RTKTaskKnifeCutting), Culture);
        public static string RTKTaskMilling => ResourceManager.GetString(nameof(RTKTaskMilling), Culture);
        public static string RTKTaskPainting => ResourceManager.GetString(nameof(RTKTaskPainting), Culture);
        public static string RTKTaskPolishing => ResourceManager.GetString(nameof(RTKTaskPolishing), Culture);
        public static string RTKTaskSawCutting => ResourceManager.GetString(nameof(RTKTaskSawCutting), Culture);
        public static string RTKTaskWelding => ResourceManager.GetString(nameof(RTKTaskWelding), Culture);
        /// <summary>
        /// A Header key and its Content key are separate entries. Neither depends on the other, so
        /// a culture may give one in its own language and the other from the neutral file.
        /// </summary>
        public static string RequestTypeBugContent => ResourceManager.GetString(nameof(RequestTypeBugContent), Culture);
        public static string RequestTypeBugHeader => ResourceManager.GetString(nameof(RequestTypeBugHeader), Culture);
        public static string RequestTypeLicIssuesContent => ResourceManager.GetString(nameof(RequestTypeLicIssuesContent), Culture);
        public static string RequestTypeLicIssuesHeader => ResourceManager.GetString(nameof(RequestTypeLicIssuesHeader), Culture);
        public static string RequestTypeNewFuncContent => ResourceManager.GetString(nameof(RequestTypeNewFuncContent), Culture);
        public static string RequestTypeNewFuncHeader => ResourceManager.GetString(nameof(RequestTypeNewFuncHeader), Culture);
        public static string RequestTypePostProcessorContent => ResourceManager.GetString(nameof(RequestTypePostProcessorContent), Culture);
        public static string RequestTypePostProcessorHeader => ResourceManager.GetString(nameof(RequestTypePostProcessorHeader), Culture);
        public static string RequestTypeProjectAssistanceContent => ResourceManager.GetString(nameof(RequestTypeProjectAssistanceContent), Culture);
        public static string RequestTypeProjectAssistanceHeader => ResourceManager.GetString(nameof(RequestTypeProjectAssistanceHeader), Culture);
        public static string RequestTypeSupportContent => ResourceManager.GetString(nameof(RequestTypeSupportContent), Culture);
        public static string RequestTypeSupportHeader => ResourceManager.GetString(nameof(RequestTypeSupportHeader), Culture);
        /// <summary>
        /// Like every property here, this costs a ResourceManager lookup per read. ResourceManager
        /// keeps the resource set of each culture it has loaded, so repeated reads do not reload
        /// the file.
        /// </summary>
        public static string RobotAdditionalAxisCommentAboutRTK => ResourceManager.GetString(nameof(RobotAdditionalAxisCommentAboutRTK), Culture);
        public static string RobotAdditionalAxisEmpty => ResourceManager.GetString(nameof(RobotAdditionalAxisEmpty), Culture);
        public static string RobotAdditionalAxisPositioner1Axis => ResourceManager.GetString(nameof(RobotAdditionalAxisPositioner1Axis), Culture);
        public static string RobotAdditionalAxisPositioner2Axes => ResourceManager.GetString(nameof(RobotAdditionalAxisPositioner2Axes), Culture);
        public static string RobotAdditionalAxisStaticTable => ResourceManager.GetString(nameof(RobotAdditionalAxisStaticTable), Culture);
        /// <summary>
        /// Two distinct keys, each read the same way. The resx must hold both for the current
        /// culture or its fallbacks.
        /// </summary>
        public static string TbMessageNotLimitsWatermark => ResourceManager.GetString(nameof(TbMessageNotLimitsWatermark), Culture);
        public static string TbMessageWatermark => ResourceManager.GetString(nameof(TbMessageWatermark), Culture);
        public static string UnitInstalled => ResourceManager.GetString(nameof(UnitInstalled), Culture);
        public static string UnitIsNotInstalled => ResourceManager.GetString(nameof(UnitIsNotInstalled), Culture);
        /// <summary>
        /// The key here is "WindowTittleCrashReport" as written. Any culture's resx must use this
        /// spelling for the property to find it.
        /// </summary>
        public static string WindowTittleCrashReport => ResourceManager.GetString(nameof(WindowTittleCrashReport), Culture);
    }
}
