namespace LicenseManagerLocalizer.Properties {
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Resources.Tools.StronglyTypedResourceBuilder", "17.0.0.0")]
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
    public class Strings {
        
        private static global::System.Resources.ResourceManager resourceMan;
        
        private static global::System.Globalization.CultureInfo resourceCulture;
        
        [global::System.Diagnostics.CodeAnalysis.SuppressMessageAttribute("Microsoft.Performance", "CA1811:AvoidUncalledPrivateCode")]
        internal Strings() {
        }
        
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        public static global::System.Resources.ResourceManager ResourceManager {
            get {
                if (object.ReferenceEquals(resourceMan, null)) {
                    global::System.Resources.ResourceManager temp = new global::System.Resources.ResourceManager("LicenseManagerLocalizer.Properties.Strings", typeof(Strings).Assembly);
                    resourceMan = temp;
                }
                return resourceMan;
            }
        }
        
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        public static global::System.Globalization.CultureInfo Culture {
            get {
                return resourceCulture;
            }
            set {
                resourceCulture = value;
            }
        }
        
        public static string BtnActivate {
            get {
                return ResourceManager.GetString("BtnActivate", resourceCulture);
            }
        }
        
        public static string BtnAdd {
            get {
                return ResourceManager.GetString("BtnAdd", resourceCulture);
            }
        }
        
        public static string BtnBack {
            get {
                return ResourceManager.GetString("BtnBack", resourceCulture);
            }
        }
        
        public static string BtnBuyLic {
            get {
                return ResourceManager.GetString("BtnBuyLic", resourceCulture);
            }
        }
        
        public static string BtnCancel {
            get {
                return ResourceManager.GetString("BtnCancel", resourceCulture);
            }
        }
        
        public static string BtnClose {
            get {
                return ResourceManager.GetString("BtnClose", resourceCulture);
            }
        }
        
        public static string BtnConnect {
            get {
                return ResourceManager.GetString("BtnConnect", resourceCulture);
            }
        }
        
        public static string BtnCreateAccount {
            get {
                return ResourceManager.GetString("BtnCreateAccount", resourceCulture);
            }
        }
        
        public static string BtnFindServer {
            get {
                return ResourceManager.GetString("BtnFindServer", resourceCulture);
            }
        }
        
        public static string BtnHaveLic {
            get {
                return ResourceManager.GetString("BtnHaveLic", resourceCulture);
            }
        }
        
        public static string BtnHelp {
            get {
                return ResourceManager.GetString("BtnHelp", resourceCulture);
            }
        }
        
        public static string BtnHome {
            get {
                return ResourceManager.GetString("BtnHome", resourceCulture);
            }
        }
        
        public static string BtnLater {
            get {
                return ResourceManager.GetString("BtnLater", resourceCulture);
            }
        }
        
        public static string BtnManageLinkedAccounts {
            get {
                return ResourceManager.GetString("BtnManageLinkedAccounts", resourceCulture);
            }
        }

        public static string BtnNext {
            get {
                return ResourceManager.GetString("BtnNext", resourceCulture);
            }
        }

        public static string BtnNotWork {
            get {
                return ResourceManager.GetString("BtnNotWork", resourceCulture);
            }
        }

        public static string BtnOk {
            get {
                return ResourceManager.GetString("BtnOk", resourceCulture);
            }
        }
        
        public static string BtnPay {
            get {
                return ResourceManager.GetString("BtnPay", resourceCulture);
            }
        }
        
        public static string BtnRequestNewLic {
            get {
                return ResourceManager.GetString("BtnRequestNewLic", resourceCulture);
            }
        }
        
        public static string BtnRequestTrial {
            get {
                return ResourceManager.GetString("BtnRequestTrial", resourceCulture);
            }
        }
        
        public static string BtnResetPass {
            get {
                return ResourceManager.GetString("BtnResetPass", resourceCulture);
            }
        }
        
        public static string BtnRestartNow {
            get {
                return ResourceManager.GetString("BtnRestartNow", resourceCulture);
            }
        }
        
        public static string BtnRmvConnect {
            get {
                return ResourceManager.GetString("BtnRmvConnect", resourceCulture);
            }
        }
        
        public static string BtnRunCAM {
            get {
                return ResourceManager.GetString("BtnRunCAM", resourceCulture);
            }
        }
        
        public static string BtnSend {
            get {
                return ResourceManager.GetString("BtnSend", resourceCulture);
            }
        }
        
        public static string BtnSignIn {
            get {
                return ResourceManager.GetString("BtnSignIn", resourceCulture);
            }
        }
        
        public static string BtnTestConnection {
            get {
                return ResourceManager.GetString("BtnTestConnection", resourceCulture);
            }
        }
        
        public static string ByClickingCreateAccount {
            get {
                return ResourceManager.GetString("ByClickingCreateAccount", resourceCulture);
            }
        }
        
        public static string GBoxConnectedDongles {
            get {
                return ResourceManager.GetString("GBoxConnectedDongles", resourceCulture);
            }
        }
        
        public static string GBoxLicPreview {
            get {
                return ResourceManager.GetString("GBoxLicPreview", resourceCulture);
            }
        }
        
        public static string GBoxServerAddress {
            get {
                return ResourceManager.GetString("GBoxServerAddress", resourceCulture);
            }
        }
        
        public static string LabelActivationCode {
            get {
                return ResourceManager.GetString("LabelActivationCode", resourceCulture);
            }
        }
        
        public static string LabelAdditionalInfo {
            get {
                return ResourceManager.GetString("LabelAdditionalInfo", resourceCulture);
            }
        }
        
        public static string LabelChange {
            get {
                return ResourceManager.GetString("LabelChange", resourceCulture);
            }
        }
        
        public static string LabelCmCode {
            get {
                return ResourceManager.GetString("LabelCmCode", resourceCulture);
            }
        }
        
        public static string LabelCommercial {
            get {
                return ResourceManager.GetString("LabelCommercial", resourceCulture);
            }
        }
        
        public static string LabelContactEmail {
            get {
                return ResourceManager.GetString("LabelContactEmail", resourceCulture);
            }
        }
        
        public static string LabelCreateAccount {
            get {
                return ResourceManager.GetString("LabelCreateAccount", resourceCulture);
            }
        }
        
        public static string LabelDays {
            get {
                return ResourceManager.GetString("LabelDays", resourceCulture);
            }
        }
        
        public static string LabelEducational_Commercial {
            get {
                return ResourceManager.GetString("LabelEducational_Commercial", resourceCulture);
            }
        }
        
        public static string LabelEducational_Free {
            get {
                return ResourceManager.GetString("LabelEducational_Free", resourceCulture);
            }
        }
        
        public static string LabelEducations {
            get {
                return ResourceManager.GetString("LabelEducations", resourceCulture);
            }
        }
        
        public static string LabelFindInDocumentation {
            get {
                return ResourceManager.GetString("LabelFindInDocumentation", resourceCulture);
            }
        }
        
        public static string LabelHostOrIp {
            get {
                return ResourceManager.GetString("LabelHostOrIp", resourceCulture);
            }
        }
        
        public static string LabelLoginOrEmail {
            get {
                return ResourceManager.GetString("LabelLoginOrEmail", resourceCulture);
            }
        }
        
        public static string LabelMonths {
            get {
                return ResourceManager.GetString("LabelMonths", resourceCulture);
            }
        }
        
        public static string LabelNetLock {
            get {
                return ResourceManager.GetString("LabelNetLock", resourceCulture);
            }
        }
        
        public static string LabelNewToCAM {
            get {
                return ResourceManager.GetString("LabelNewToCAM", resourceCulture);
            }
        }
        
        public static string LabelOpenDealersMap {
            get {
                return ResourceManager.GetString("LabelOpenDealersMap", resourceCulture);
            }
        }
        
        public static string LabelPass {
            get {
                return ResourceManager.GetString("LabelPass", resourceCulture);
            }
        }
        
        public static string LabelPort {
            get {
                return ResourceManager.GetString("LabelPort", resourceCulture);
            }
        }
        
        public static string LabelScanAgain {
            get {
                return ResourceManager.GetString("LabelScanAgain", resourceCulture);
            }
        }
        
        public static string LabelSoftware_Portable {
            get {
                return ResourceManager.GetString("LabelSoftware_Portable", resourceCulture);
            }
        }
        
        public static string LabelStatusActive {
            get {
                return ResourceManager.GetString("LabelStatusActive", resourceCulture);
            }
        }
        
        public static string LabelStatusBusy {
            get {
                return ResourceManager.GetString("LabelStatusBusy", resourceCulture);
            }
        }
        
        public static string LabelStatusDeleted {
            get {
                return ResourceManager.GetString("LabelStatusDeleted", resourceCulture);
            }
        }
        
        public static string LabelStatusExpired {
            get {
                return ResourceManager.GetString("LabelStatusExpired", resourceCulture);
            }
        }
        
        public static string LabelStatusInactive {
            get {
                return ResourceManager.GetString("LabelStatusInactive", resourceCulture);
            }
        }
        
        public static string LabelStatusInvalid {
            get {
                return ResourceManager.GetString("LabelStatusInvalid", resourceCulture);
            }
        }
        
        public static string LabelStatusNeedAuth {
            get {
                return ResourceManager.GetString("LabelStatusNeedAuth", resourceCulture);
            }
        }
        
        public static string LabelStatusNoDongle {
            get {
                return ResourceManager.GetString("LabelStatusNoDongle", resourceCulture);
            }
        }
        
        public static string LabelStatusPending {
            get {
                return ResourceManager.GetString("LabelStatusPending", resourceCulture);
            }
        }
        
        public static string LabelStatusRejected {
            get {
                return ResourceManager.GetString("LabelStatusRejected", resourceCulture);
            }
        }
        
        public static string LabelStatusUnknown {
            get {
                return ResourceManager.GetString("LabelStatusUnknown", resourceCulture);
            }
        }
        
        public static string LabelSubManagement {
            get {
                return ResourceManager.GetString("LabelSubManagement", resourceCulture);
            }
        }
        
        public static string LabelTrial {
            get {
                return ResourceManager.GetString("LabelTrial", resourceCulture);
            }
        }
        
        public static string LabelUnknownLic {
            get {
                return ResourceManager.GetString("LabelUnknownLic", resourceCulture);
            }
        }
        
        public static string LabelUnlimited {
            get {
                return ResourceManager.GetString("LabelUnlimited", resourceCulture);
            }
        }
        
        public static string License_Manager {
            get {
                return ResourceManager.GetString("License Manager", resourceCulture);
            }
        }
        
        public static string LinkForceAuth {
            get {
                return ResourceManager.GetString("LinkForceAuth", resourceCulture);
            }
        }
        
        public static string MItemAccount {
            get {
                return ResourceManager.GetString("MItemAccount", resourceCulture);
            }
        }
        
        public static string MItemAddLic {
            get {
                return ResourceManager.GetString("MItemAddLic", resourceCulture);
            }
        }
        
        public static string MItemCommercials {
            get {
                return ResourceManager.GetString("MItemCommercials", resourceCulture);
            }
        }
        
        public static string MItemDongle {
            get {
                return ResourceManager.GetString("MItemDongle", resourceCulture);
            }
        }
        
        public static string MItemEducations {
            get {
                return ResourceManager.GetString("MItemEducations", resourceCulture);
            }
        }
        
        public static string MItemExpired {
            get {
                return ResourceManager.GetString("MItemExpired", resourceCulture);
            }
        }
        
        public static string MItemInvalid {
            get {
                return ResourceManager.GetString("MItemInvalid", resourceCulture);
            }
        }
        
        public static string MItemMachines {
            get {
                return ResourceManager.GetString("MItemMachines", resourceCulture);
            }
        }
        
        public static string MItemNetlock {
            get {
                return ResourceManager.GetString("MItemNetlock", resourceCulture);
            }
        }
        
        public static string MItemNotActivated {
            get {
                return ResourceManager.GetString("MItemNotActivated", resourceCulture);
            }
        }
        
        public static string MItemOnlyMy {
            get {
                return ResourceManager.GetString("MItemOnlyMy", resourceCulture);
            }
        }
        
        public static string MItemOther {
            get {
                return ResourceManager.GetString("MItemOther", resourceCulture);
            }
        }
        
        public static string MItemPostprocessors {
            get {
                return ResourceManager.GetString("MItemPostprocessors", resourceCulture);
            }
        }
        
        public static string MItemRefreshLics {
            get {
                return ResourceManager.GetString("MItemRefreshLics", resourceCulture);
            }
        }
        
        public static string MItemSaveDonglesInfo {
            get {
                return ResourceManager.GetString("MItemSaveDonglesInfo", resourceCulture);
            }
        }
        
        public static string MItemSignOut {
            get {
                return ResourceManager.GetString("MItemSignOut", resourceCulture);
            }
        }
        
        public static string MItemSoftware {
            get {
                return ResourceManager.GetString("MItemSoftware", resourceCulture);
            }
        }
        
        public static string MItemStartOnEeachRun {
            get {
                return ResourceManager.GetString("MItemStartOnEeachRun", resourceCulture);
            }
        }
        
        public static string MItemTrials {
            get {
                return ResourceManager.GetString("MItemTrials", resourceCulture);
            }
        }
        
        public static string MItemUnavailable {
            get {
                return ResourceManager.GetString("MItemUnavailable", resourceCulture);
            }
        }
        
        public static string MItemUserSettings {
            get {
                return ResourceManager.GetString("MItemUserSettings", resourceCulture);
            }
        }
        
        public static string MsgActivatingLic {
            get {
                return ResourceManager.GetString("MsgActivatingLic", resourceCulture);
            }
        }
        
        public static string MsgActivLicError {
            get {
                return ResourceManager.GetString("MsgActivLicError", resourceCulture);
            }
        }
        
        public static string MsgAuthWithSameData {
            get {
                return ResourceManager.GetString("MsgAuthWithSameData", resourceCulture);
            }
        }
        
        public static string MsgAwaitDealerApproval {
            get {
                return ResourceManager.GetString("MsgAwaitDealerApproval", resourceCulture);
            }
        }
        
        public static string MsgCheckAndEditServerInfo {
            get {
                return ResourceManager.GetString("MsgCheckAndEditServerInfo", resourceCulture);
            }
        }
        
        public static string MsgCheckForNewLics {
            get {
                return ResourceManager.GetString("MsgCheckForNewLics", resourceCulture);
            }
        }
        
        public static string MsgCompleteLoginInBrowser {
            get {
                return ResourceManager.GetString("MsgCompleteLoginInBrowser", resourceCulture);
            }
        }
        
        public static string MsgCompleteOrderInBrowser {
            get {
                return ResourceManager.GetString("MsgCompleteOrderInBrowser", resourceCulture);
            }
        }
        
        public static string MsgConfirmLicActivation {
            get {
                return ResourceManager.GetString("MsgConfirmLicActivation", resourceCulture);
            }
        }
        
        public static string MsgContactSupport {
            get {
                return ResourceManager.GetString("MsgContactSupport", resourceCulture);
            }
        }
        
        public static string MsgDownloadOrParseLicError {
            get {
                return ResourceManager.GetString("MsgDownloadOrParseLicError", resourceCulture);
            }
        }
        
        public static string MsgEnterActivationCode {
            get {
                return ResourceManager.GetString("MsgEnterActivationCode", resourceCulture);
            }
        }
        
        public static string MsgEnterLoginOrEmail {
            get {
                return ResourceManager.GetString("MsgEnterLoginOrEmail", resourceCulture);
            }
        }
        
        public static string MsgEnterPass {
            get {
                return ResourceManager.GetString("MsgEnterPass", resourceCulture);
            }
        }
        
        public static string MsgEnterServerIp {
            get {
                return ResourceManager.GetString("MsgEnterServerIp", resourceCulture);
            }
        }
        
        public static string MsgEnterServerPort {
            get {
                return ResourceManager.GetString("MsgEnterServerPort", resourceCulture);
            }
        }
        
        public static string MsgEnterSupportMessage {
            get {
                return ResourceManager.GetString("MsgEnterSupportMessage", resourceCulture);
            }
        }
        
        public static string MsgEnterVaidEmail {
            get {
                return ResourceManager.GetString("MsgEnterVaidEmail", resourceCulture);
            }
        }
        
        public static string MsgFindedServer {
            get {
                return ResourceManager.GetString("MsgFindedServer", resourceCulture);
            }
        }
        
        public static string MsgHelpSended {
            get {
                return ResourceManager.GetString("MsgHelpSended", resourceCulture);
            }
        }
        
        public static string MsgIncorrectActivationCode {
            get {
                return ResourceManager.GetString("MsgIncorrectActivationCode", resourceCulture);
            }
        }
        
        public static string MsgInvalidFile {
            get {
                return ResourceManager.GetString("MsgInvalidFile", resourceCulture);
            }
        }
        
        public static string MsgLicenseActivateErrorAfterRegister {
            get {
                return ResourceManager.GetString("MsgLicenseActivateErrorAfterRegister", resourceCulture);
            }
        }
        
        public static string MsgLicNotActivated {
            get {
                return ResourceManager.GetString("MsgLicNotActivated", resourceCulture);
            }
        }
        
        public static string MsgLicNotAwailableInThicPC {
            get {
                return ResourceManager.GetString("MsgLicNotAwailableInThicPC", resourceCulture);
            }
        }
        
        public static string MsgLoadAwailableLic {
            get {
                return ResourceManager.GetString("MsgLoadAwailableLic", resourceCulture);
            }
        }
        
        public static string MsgManageLinkedAccounts {
            get {
                return ResourceManager.GetString("MsgManageLinkedAccounts", resourceCulture);
            }
        }
        
        public static string MsgMustBeAuthorized {
            get {
                return ResourceManager.GetString("MsgMustBeAuthorized", resourceCulture);
            }
        }
        
        public static string MsgMustBeMoreSymb {
            get {
                return ResourceManager.GetString("MsgMustBeMoreSymb", resourceCulture);
            }
        }
        
        public static string MsgMustBeSame {
            get {
                return ResourceManager.GetString("MsgMustBeSame", resourceCulture);
            }
        }
        
        public static string MsgMustEnteLastName {
            get {
                return ResourceManager.GetString("MsgMustEnteLastName", resourceCulture);
            }
        }
        
        public static string MsgMustEnterEmail {
            get {
                return ResourceManager.GetString("MsgMustEnterEmail", resourceCulture);
            }
        }
        
        public static string MsgMustEnterFirstName {
            get {
                return ResourceManager.GetString("MsgMustEnterFirstName", resourceCulture);
            }
        }
        
        public static string MsgMustEnterPhone {
            get {
                return ResourceManager.GetString("MsgMustEnterPhone", resourceCulture);
            }
        }
        
        public static string MsgMustRestartCAM {
            get {
                return ResourceManager.GetString("MsgMustRestartCAM", resourceCulture);
            }
        }
        
        public static string MsgNeedConnectToActivate {
            get {
                return ResourceManager.GetString("MsgNeedConnectToActivate", resourceCulture);
            }
        }
        
        public static string MsgNeedInternetForUsePractik {
            get {
                return ResourceManager.GetString("MsgNeedInternetForUsePractik", resourceCulture);
            }
        }
        
        public static string MsgNeedSignToActivateLic {
            get {
                return ResourceManager.GetString("MsgNeedSignToActivateLic", resourceCulture);
            }
        }
        
        public static string MsgNotSupported {
            get {
                return ResourceManager.GetString("MsgNotSupported", resourceCulture);
            }
        }
        
        public static string MsgOpenCHM {
            get {
                return ResourceManager.GetString("MsgOpenCHM", resourceCulture);
            }
        }
        
        public static string MsgPay {
            get {
                return ResourceManager.GetString("MsgPay", resourceCulture);
            }
        }
        
        public static string MsgPleaseAwait {
            get {
                return ResourceManager.GetString("MsgPleaseAwait", resourceCulture);
            }
        }
        
        public static string MsgRestartingCAM {
            get {
                return ResourceManager.GetString("MsgRestartingCAM", resourceCulture);
            }
        }
        
        public static string MsgSearchLic {
            get {
                return ResourceManager.GetString("MsgSearchLic", resourceCulture);
            }
        }
        
        public static string MsgSelectLicFile {
            get {
                return ResourceManager.GetString("MsgSelectLicFile", resourceCulture);
            }
        }
        
        public static string MsgServerIsWorking {
            get {
                return ResourceManager.GetString("MsgServerIsWorking", resourceCulture);
            }
        }
        
        public static string MsgServerNotFinded {
            get {
                return ResourceManager.GetString("MsgServerNotFinded", resourceCulture);
            }
        }
        
        public static string MsgServerUnavailable {
            get {
                return ResourceManager.GetString("MsgServerUnavailable", resourceCulture);
            }
        }
        
        public static string MsgSignIn {
            get {
                return ResourceManager.GetString("MsgSignIn", resourceCulture);
            }
        }
        
        public static string MsgSignInWith {
            get {
                return ResourceManager.GetString("MsgSignInWith", resourceCulture);
            }
        }
        
        public static string MsgSignInWithGoogleOrFacebook {
            get {
                return ResourceManager.GetString("MsgSignInWithGoogleOrFacebook", resourceCulture);
            }
        }
        
        public static string MsgSubRenew {
            get {
                return ResourceManager.GetString("MsgSubRenew", resourceCulture);
            }
        }
        
        public static string MsgTitleLicChanged {
            get {
                return ResourceManager.GetString("MsgTitleLicChanged", resourceCulture);
            }
        }
        
        public static string MsgTitleSubExpired {
            get {
                return ResourceManager.GetString("MsgTitleSubExpired", resourceCulture);
            }
        }
        
        public static string MsgTitleSuccess {
            get {
                return ResourceManager.GetString("MsgTitleSuccess", resourceCulture);
            }
        }
        
        public static string MsgTitleTrialNotAccepted {
            get {
                return ResourceManager.GetString("MsgTitleTrialNotAccepted", resourceCulture);
            }
        }
        
        public static string MsgTitleUserExists {
            get {
                return ResourceManager.GetString("MsgTitleUserExists", resourceCulture);
            }
        }
        
        public static string MsgTitleWaitForExitCAM {
            get {
                return ResourceManager.GetString("MsgTitleWaitForExitCAM", resourceCulture);
            }
        }
        
        public static string MsgTrialAccepted {
            get {
                return ResourceManager.GetString("MsgTrialAccepted", resourceCulture);
            }
        }
        
        public static string MsgTrialNotAcceptedAwait {
            get {
                return ResourceManager.GetString("MsgTrialNotAcceptedAwait", resourceCulture);
            }
        }
        
        public static string MsgUnableSelectLic {
            get {
                return ResourceManager.GetString("MsgUnableSelectLic", resourceCulture);
            }
        }
        
        public static string PrivacyStatement {
            get {
                return ResourceManager.GetString("PrivacyStatement", resourceCulture);
            }
        }
        
        public static string ServerMsgAddLicError {
            get {
                return ResourceManager.GetString("ServerMsgAddLicError", resourceCulture);
            }
        }
        
        public static string ServerMsgAlreadyLinked {
            get {
                return ResourceManager.GetString("ServerMsgAlreadyLinked", resourceCulture);
            }
        }
        
        public static string ServerMsgAuthFail {
            get {
                return ResourceManager.GetString("ServerMsgAuthFail", resourceCulture);
            }
        }
        
        public static string ServerMsgCmpExists {
            get {
                return ResourceManager.GetString("ServerMsgCmpExists", resourceCulture);
            }
        }
        
        public static string ServerMsgCreateLicError {
            get {
                return ResourceManager.GetString("ServerMsgCreateLicError", resourceCulture);
            }
        }
        
        public static string ServerMsgFailGeneratePassHash {
            get {
                return ResourceManager.GetString("ServerMsgFailGeneratePassHash", resourceCulture);
            }
        }
        
        public static string ServerMsgHaveUncheckedLics {
            get {
                return ResourceManager.GetString("ServerMsgHaveUncheckedLics", resourceCulture);
            }
        }
        
        public static string ServerMsgInvalidData {
            get {
                return ResourceManager.GetString("ServerMsgInvalidData", resourceCulture);
            }
        }
        
        public static string ServerMsgInvalidLic {
            get {
                return ResourceManager.GetString("ServerMsgInvalidLic", resourceCulture);
            }
        }
        
        public static string ServerMsgInvalidLogin {
            get {
                return ResourceManager.GetString("ServerMsgInvalidLogin", resourceCulture);
            }
        }
        
        public static string ServerMsgInvalidPass {
            get {
                return ResourceManager.GetString("ServerMsgInvalidPass", resourceCulture);
            }
        }
        
        public static string ServerMsgLicClientNotFound {
            get {
                return ResourceManager.GetString("ServerMsgLicClientNotFound", resourceCulture);
            }
        }
        
        public static string ServerMsgLicPersonNotFound {
            get {
                return ResourceManager.GetString("ServerMsgLicPersonNotFound", resourceCulture);
            }
        }
        
        public static string ServerMsgLinkToProviderError {
            get {
                return ResourceManager.GetString("ServerMsgLinkToProviderError", resourceCulture);
            }
        }
        
        public static string ServerMsgLoginExists {
            get {
                return ResourceManager.GetString("ServerMsgLoginExists", resourceCulture);
            }
        }
        
        public static string ServerMsgMailExists {
            get {
                return ResourceManager.GetString("ServerMsgMailExists", resourceCulture);
            }
        }
        
        public static string ServerMsgNoProductsLic {
            get {
                return ResourceManager.GetString("ServerMsgNoProductsLic", resourceCulture);
            }
        }
        
        public static string ServerMsgNotYourCmpLic {
            get {
                return ResourceManager.GetString("ServerMsgNotYourCmpLic", resourceCulture);
            }
        }
        
        public static string ServerMsgPersonNotFound {
            get {
                return ResourceManager.GetString("ServerMsgPersonNotFound", resourceCulture);
            }
        }
        
        public static string ServerMsgPersonNotLinkedToProvider {
            get {
                return ResourceManager.GetString("ServerMsgPersonNotLinkedToProvider", resourceCulture);
            }
        }
        
        public static string ServerMsgRequestBeenSent {
            get {
                return ResourceManager.GetString("ServerMsgRequestBeenSent", resourceCulture);
            }
        }
        
        public static string ServerMsgServerError {
            get {
                return ResourceManager.GetString("ServerMsgServerError", resourceCulture);
            }
        }
        
        public static string ServerMsgSomethingWentWrong {
            get {
                return ResourceManager.GetString("ServerMsgSomethingWentWrong", resourceCulture);
            }
        }
        
        public static string ServerMsgUnavailableServer {
            get {
                return ResourceManager.GetString("ServerMsgUnavailableServer", resourceCulture);
            }
        }
        
        public static string ServerMsgUnknownClient {
            get {
                return ResourceManager.GetString("ServerMsgUnknownClient", resourceCulture);
            }
        }
        
        public static string ServerMsgUnknownCompany {
            get {
                return ResourceManager.GetString("ServerMsgUnknownCompany", resourceCulture);
            }
        }
        
        public static string ServerMsgUnknownDealer {
            get {
                return ResourceManager.GetString("ServerMsgUnknownDealer", resourceCulture);
            }
        }
        
        public static string ServerMsgUnknownDealerLic {
            get {
                return ResourceManager.GetString("ServerMsgUnknownDealerLic", resourceCulture);
            }
        }
        
        public static string ServerMsgUnknownLic {
            get {
                return ResourceManager.GetString("ServerMsgUnknownLic", resourceCulture);
            }
        }
        
        public static string ServerMsgUnlinkFromProviderError {
            get {
                return ResourceManager.GetString("ServerMsgUnlinkFromProviderError", resourceCulture);
            }
        }
        
        public static string DornezoBrowserLoaderAuthText {
            get {
                return ResourceManager.GetString("DornezoBrowserLoaderAuthText", resourceCulture);
            }
        }
        
        public static string DornezoBrowserLoaderForceGetUserName {
            get {
                return ResourceManager.GetString("DornezoBrowserLoaderForceGetUserName", resourceCulture);
            }
        }
        
        public static string DornezoBrowserLoginAs {
            get {
                return ResourceManager.GetString("DornezoBrowserLoginAs", resourceCulture);
            }
        }
        
        public static string DornezoBrowserLoginSuccessMsg {
            get {
                return ResourceManager.GetString("DornezoBrowserLoginSuccessMsg", resourceCulture);
            }
        }
        
        public static string DornezoBrowserLoginWithAnotherAccount {
            get {
                return ResourceManager.GetString("DornezoBrowserLoginWithAnotherAccount", resourceCulture);
            }
        }
        
        public static string DornezoBrowserLogoutForceMsg {
            get {
                return ResourceManager.GetString("DornezoBrowserLogoutForceMsg", resourceCulture);
            }
        }
        
        public static string DornezoBrowserLogoutSuccessMsg {
            get {
                return ResourceManager.GetString("DornezoBrowserLogoutSuccessMsg", resourceCulture);
            }
        }
        
        public static string DornezoBrowserNotMsg {
            get {
                return ResourceManager.GetString("DornezoBrowserNotMsg", resourceCulture);
            }
        }
        
        public static string DornezoBrowserOpenInDesktopApp {
            get {
                return ResourceManager.GetString("DornezoBrowserOpenInDesktopApp", resourceCulture);
            }
        }
        
        public static string TbAlreadyHaveAccount {
            get {
                return ResourceManager.GetString("TbAlreadyHaveAccount", resourceCulture);
            }
        }
        
        public static string TbCall {
            get {
                return ResourceManager.GetString("TbCall", resourceCulture);
            }
        }
        
        public static string TbConfirmPass {
            get {
                return ResourceManager.GetString("TbConfirmPass", resourceCulture);
            }
        }
        
        public static string TbConnectToSocial {
            get {
                return ResourceManager.GetString("TbConnectToSocial", resourceCulture);
            }
        }
        
        public static string TbCopyToClipboard {
            get {
                return ResourceManager.GetString("TbCopyToClipboard", resourceCulture);
            }
        }
        
        public static string TbEmail {
            get {
                return ResourceManager.GetString("TbEmail", resourceCulture);
            }
        }
        
        public static string TbFirstName {
            get {
                return ResourceManager.GetString("TbFirstName", resourceCulture);
            }
        }
        
        public static string TbForgot {
            get {
                return ResourceManager.GetString("TbForgot", resourceCulture);
            }
        }
        
        public static string TbLastName {
            get {
                return ResourceManager.GetString("TbLastName", resourceCulture);
            }
        }
        
        public static string TbLicenseFile {
            get {
                return ResourceManager.GetString("TbLicenseFile", resourceCulture);
            }
        }
        
        public static string TbLicenseType {
            get {
                return ResourceManager.GetString("TbLicenseType", resourceCulture);
            }
        }
        
        public static string TbMaintenance {
            get {
                return ResourceManager.GetString("TbMaintenance", resourceCulture);
            }
        }

        public static string TbPass {
            get {
                return ResourceManager.GetString("TbPass", resourceCulture);
            }
        }
        
        public static string TbPhone {
            get {
                return ResourceManager.GetString("TbPhone", resourceCulture);
            }
        }
        
        public static string TbProtectionType {
            get {
                return ResourceManager.GetString("TbProtectionType", resourceCulture);
            }
        }
        
        public static string TbRemaining {
            get {
                return ResourceManager.GetString("TbRemaining", resourceCulture);
            }
        }
        
        public static string TbSendCMcodeToDealer {
            get {
                return ResourceManager.GetString("TbSendCMcodeToDealer", resourceCulture);
            }
        }
        
        public static string TbSendSupport {
            get {
                return ResourceManager.GetString("TbSendSupport", resourceCulture);
            }
        }
        
        public static string TbStatus {
            get {
                return ResourceManager.GetString("TbStatus", resourceCulture);
            }
        }
        
        public static string TbTrialRequestWillBeSent {
            get {
                return ResourceManager.GetString("TbTrialRequestWillBeSent", resourceCulture);
            }
        }
        
        public static string TbTypeActivationCode {
            get {
                return ResourceManager.GetString("TbTypeActivationCode", resourceCulture);
            }
        }
        
        public static string TbTypePassOrEmail {
            get {
                return ResourceManager.GetString("TbTypePassOrEmail", resourceCulture);
            }
        }
        
        public static string TitleHelp {
            get {
                return ResourceManager.GetString("TitleHelp", resourceCulture);
            }
        }
        
        public static string TitleRegister {
            get {
                return ResourceManager.GetString("TitleRegister", resourceCulture);
            }
        }
        
        public static string TitleRequestFree {
            get {
                return ResourceManager.GetString("TitleRequestFree", resourceCulture);
            }
        }
        
        public static string TitleResetPass {
            get {
                return ResourceManager.GetString("TitleResetPass", resourceCulture);
            }
        }
        
        public static string TitleSignIn {
            get {
                return ResourceManager.GetString("TitleSignIn", resourceCulture);
            }
        }
        
        public static string TitleUserInfo {
            get {
                return ResourceManager.GetString("TitleUserInfo", resourceCulture);
            }
        }
        
        public static string ToolTipActivate {
            get {
                return ResourceManager.GetString("ToolTipActivate", resourceCulture);
            }
        }
        
        public static string ToolTipDeactivate {
            get {
                return ResourceManager.GetString("ToolTipDeactivate", resourceCulture);
            }
        }
        
        public static string ToolTipLoginViaBrowser {
            get {
                return ResourceManager.GetString("ToolTipLoginViaBrowser", resourceCulture);
            }
        }
        
        public static string ToolTipLoginWithFacebook {
            get {
                return ResourceManager.GetString("ToolTipLoginWithFacebook", resourceCulture);
            }
        }
        
        public static string ToolTipLoginWithGoogle {
            get {
                return ResourceManager.GetString("ToolTipLoginWithGoogle", resourceCulture);
            }
        }
        
        public static string ToolTipRefresh {
            get {
                return ResourceManager.GetString("ToolTipRefresh", resourceCulture);
            }
        }
        
        public static string ToolTipUnbind {
            get {
                return ResourceManager.GetString("ToolTipUnbind", resourceCulture);
            }
        }
        
        public static string TreeViewItemContainers {
            get {
                return ResourceManager.GetString("TreeViewItemContainers", resourceCulture);
            }
        }
        
        public static string TreeViewItemLicenses {
            get {
                return ResourceManager.GetString("TreeViewItemLicenses", resourceCulture);
            }
        }
        
        public static string TreeViewItemMachines {
            get {
                return ResourceManager.GetString("TreeViewItemMachines", resourceCulture);
            }
        }
        
        public static string TreeViewItemOperations {
            get {
                return ResourceManager.GetString("TreeViewItemOperations", resourceCulture);
            }
        }
        
        public static string TreeViewItemOthers {
            get {
                return ResourceManager.GetString("TreeViewItemOthers", resourceCulture);
            }
        }
        
        public static string TreeViewItemPosts {
            get {
                return ResourceManager.GetString("TreeViewItemPosts", resourceCulture);
            }
        }
    }
}
