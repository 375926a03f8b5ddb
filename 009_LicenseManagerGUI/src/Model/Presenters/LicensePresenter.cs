/*
 * Wraps one License for WPF data binding, turning its local and remote parts into display strings,
 * category labels and button-enable flags. Each getter branches on License.LicenseSource: Local
 * reads LocalLicense, while Remote and Both mostly read RemoteLicense, and Status sends Both
 * through the local branch. The flags depend on the IsLocked state, and setting it, or calling
 * Refresh, raises PropertyChanged for the bound properties so the view reads them again. Several
 * getters also read App.Instance for the current user, connected dongles and the machine's volume
 * serial.
 */
using LicenseManagerGUI.Helpers;
using LicenseManagerLib.Controller.NativeConnector;
using LicenseManagerLib.Model.Common;
using LicenseManagerLib.Model.License;
using License = LicenseManagerLib.Model.License.License;
using LicenseManagerLib.Model.User;
using LicenseManagerLocalizer.Properties;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Windows;
using ProtectionKind = LicenseManagerLib.Model.License.ProtectionType;

namespace LicenseManagerGUI.Model.Presenters
{
    public class LicensePresenter: INotifyPropertyChanged
    {
        /// <summary>
        /// Only stores the license and raises no change notification, so a view already bound to
        /// this presenter sees new values only after Refresh or an IsLocked change.
        /// </summary>
        public LicensePresenter(License value)
        {
            License = value;
        }

        public event PropertyChangedEventHandler? PropertyChanged;

        /// <summary>
        /// Nothing in the code assigns this readonly field, so it stays null and the VolumeSN
        /// getter falls through to Kernel32Connector on every read.
        /// </summary>
        private static readonly string? volumeSN = null;
        /// <summary>
        /// Category returns these strings, which group the list into product licenses and
        /// containers.
        /// </summary>
        public static readonly string CAM_CATEGORY = "CAM licenses";
        public static readonly string CONTAINER_CATEGORY = "Containers";

        public License License { get; private set; }
        /// <summary>
        /// Passes the current user, the connected dongles and this machine's volume serial to the
        /// license, which makes the decision. IsActivatable calls this inside a try block, so an
        /// exception thrown here reaches the view as false there.
        /// </summary>
        public bool CanActivate() => License.CanBeActivated(App.Instance.User, App.Instance.ConnectedDongles, VolumeSN);

        /// <summary>
        /// Set from outside while the license is busy. Every action flag below returns false while
        /// it is true.
        /// </summary>
        private bool isLocked = false;

        public bool IsLocked {
            get
            {
                return isLocked;
            }
            // Setting the value raises notifications even when it has not changed, because most
            // action flags and IsActiveAndNotLocked read IsLocked.
            set
            {
                isLocked = value; 
                RaiseRefreshed();
            }
        }

        public void OnPropertyChanged(PropertyChangedEventArgs e)
        {
            PropertyChanged?.Invoke(this, e);
        }

        /// <summary>
        /// Call this after the wrapped License changes in place, because the presenter keeps no
        /// copies and has nothing else that tells the view to re-read its getters.
        /// </summary>
        public void Refresh()
        {
            RaiseRefreshed();
        }

        /// <summary>
        /// Raises PropertyChanged once for each listed name, whether or not its value changed.
        /// Category, RemainingMaintenance, ContainerType and CurUserIsContainerOwner are not in the
        /// list, so Refresh sends no notification for them. A new bindable property must be added
        /// here to stay in sync.
        /// </summary>
        private void RaiseRefreshed()
        {
            OnPropertyChanged(new PropertyChangedEventArgs("IsLocked"));
            OnPropertyChanged(new PropertyChangedEventArgs("Source"));
            OnPropertyChanged(new PropertyChangedEventArgs("LicenseFileName"));
            OnPropertyChanged(new PropertyChangedEventArgs("MainProduct"));
            OnPropertyChanged(new PropertyChangedEventArgs("AdditionalProducts"));
            OnPropertyChanged(new PropertyChangedEventArgs("Remaining"));
            OnPropertyChanged(new PropertyChangedEventArgs("Status"));
            OnPropertyChanged(new PropertyChangedEventArgs("ReadableId"));
            OnPropertyChanged(new PropertyChangedEventArgs("IsActive"));
            OnPropertyChanged(new PropertyChangedEventArgs("IsActiveAndNotLocked"));
            OnPropertyChanged(new PropertyChangedEventArgs("ProtectionType"));
            OnPropertyChanged(new PropertyChangedEventArgs("LicenseType"));
            OnPropertyChanged(new PropertyChangedEventArgs("CanActivate"));
            OnPropertyChanged(new PropertyChangedEventArgs("IsActivatable"));
            OnPropertyChanged(new PropertyChangedEventArgs("IsRefreshable"));
            OnPropertyChanged(new PropertyChangedEventArgs("IsDeletable"));
            OnPropertyChanged(new PropertyChangedEventArgs("ContainerComment"));
            OnPropertyChanged(new PropertyChangedEventArgs("IsUnbindable"));
            OnPropertyChanged(new PropertyChangedEventArgs("IsUnbindBtnVisible"));
        }
                
        /// <summary>
        /// True only for an unlocked license whose protection string parses to FLOATING and that
        /// has a local copy. For example, a floating license known only to the server gives false.
        /// </summary>
        public bool IsUnbindable
        {
            get
            {
                if (IsLocked)
                    return false;
                return IsLocked == false && ProtectionTypeConverter.FromString(License.ProtectionType) == ProtectionKind.FLOATING && License.LocalLicense != null;
            }
        }

        /// <summary>
        /// The license must not be locked or active, and CanActivate must agree. Any exception
        /// thrown while evaluating these is swallowed and becomes false.
        /// </summary>
        public bool IsActivatable
        {
            get
            {
                try
                {
                    if (IsLocked)
                        return false;
                    return (IsActive == false && IsLocked == false && CanActivate());
                }
                catch (Exception) { }
                return false;
            }
        }

        /// <summary>
        /// Reduces to the inverse of IsLocked.
        /// </summary>
        public bool IsRefreshable
        {
            get
            {
                if (IsLocked)
                    return false;
                try
                {
                    return IsLocked == false; ;
                }
                catch (Exception) { }
                return false;
            }
        }

        /// <summary>
        /// Needs a local license whose FileName still exists on disk. A remote-only license or a
        /// file already removed gives false.
        /// </summary>
        public bool IsDeletable
        {
            get
            {
                if (IsLocked)
                    return false;
                return IsLocked == false && this.License.LocalLicense != null && File.Exists(this.License.LocalLicense.FileName);
            }
        }

        /// <summary>
        /// A purely local license is grouped by its runtime type: CAMLicense goes to CAM_CATEGORY
        /// and any other local type to CONTAINER_CATEGORY. Every other source, Invalid included, is
        /// grouped by RemoteLicense.IsContainer.
        /// </summary>
        public string Category
        {
            get
            {
                if (License.LicenseSource == LicenseSource.Local)
                {
                    if (License.LocalLicense is CAMLicense)
                        return CAM_CATEGORY;
                    return CONTAINER_CATEGORY;
                }
                if (License.RemoteLicense.IsContainer == false)
                    return CAM_CATEGORY;
                return CONTAINER_CATEGORY;
            }
        }

        /// <summary>
        /// Maps the source to the label shown in the list. Invalid or any other value gives an
        /// empty string.
        /// </summary>
        public string Source
        {
            get
            {
                if (License.LicenseSource == LicenseSource.Local)
                    return "Local";
                else if (License.LicenseSource == LicenseSource.Remote)
                    return "Server";
                else if (License.LicenseSource == LicenseSource.Both)
                    return "Both";
                return "";
            }
        }

        /// <summary>
        /// Only a purely Local license has a file to show. Remote and Both show the Source label,
        /// such as "Server" or "Both", in this column.
        /// </summary>
        public string LicenseFileName
        {
            get
            {
                if (License.LicenseSource == LicenseSource.Local)
                    return this.License.LocalLicense.FileName;
                return Source;
            }
        }

        /// <summary>
        /// The comment comes from the server's AdditionalData, so only containers with a Remote or
        /// Both source have one. Everything else gets an empty string.
        /// </summary>
        public string ContainerComment
        {
            get
            {
                if (License.IsContainer())
                {
                    if (License.LicenseSource == LicenseSource.Remote || License.LicenseSource == LicenseSource.Both)
                    {
                        return GetValueFromAdditionalData("comment=");
                    }
                }
                return "";
            }
        }

        /// <summary>
        /// Ownership is looked up only for a container when the user is an authorized admin and
        /// server data exists. In every other case the result is true. The cast needs
        /// App.Instance.User to be an AuthorizedUser.
        /// </summary>
        public bool CurUserIsContainerOwner
        {
            get
            {
                if (License.IsContainer() && ((AuthorizedUser)App.Instance.User).IsAuthorized && App.Instance.User.IsAdmin)
                {
                    if (License.LicenseSource == LicenseSource.Remote || License.LicenseSource == LicenseSource.Both)
                    {
                        // The key is matched exactly as written, including its spelling. The value
                        // counts as ownership only when it equals "true" ignoring case, so a
                        // missing key gives false.
                        string ownerStr = GetValueFromAdditionalData("isOnwer=");
                        return ownerStr.Length > 0 && ownerStr.ToLower().Equals("true");
                    }
                }
                return true;
            }
        }

        public string MainProduct
        {
            get
            {
                // A local license with UNKNOWN_LICENSE status shows the localized unknown label. A
                // CAM license shows its first product, localized, and a container shows its file
                // name without extension.
                if (License.LicenseSource == LicenseSource.Local)
                {
                    if (License.LocalLicense.LocalStatus == LocalStatus.UNKNOWN_LICENSE)
                    {
                        return Strings.LabelUnknownLic;
                    }
                    else if (License.LocalLicense is CAMLicense)
                    {
                        List<string> products = (License.LocalLicense as CAMLicense).Products;
                        if (products.Count > 0)
                            return ProductsHelper.GetLocalizedProductName(products[0]);
                    }
                    else if (License.LocalLicense is ContainerLicense)
                    {
                        return Path.GetFileNameWithoutExtension(License.LocalLicense.FileName);
                    }
                    return "";
                }
                else
                {
                    // Every source other than Local, including Both, takes the product name from
                    // the server copy.
                    List<string> products = License.RemoteLicense.Products;
                    if (License.RemoteLicense.IsContainer)
                    {
                        // A server container keeps its name in the first product entry after a
                        // prefix and a colon. Everything after the first colon is joined back
                        // together with ": " and one leading space is then dropped. For example,
                        // "Container: Alpha" splits into "Container" and " Alpha", which gives
                        // "Alpha".
                        char[] separ = { ':' };
                        string[] separParts = products[0].Split(separ);
                        string containerName = "";
                        for (int i = 1; i < separParts.Length; i++)
                        {
                            if (containerName.Length > 0)
                                containerName += ": ";
                            containerName += separParts[i];
                        }
                        if (containerName[0].Equals(' '))
                            containerName = containerName.Substring(1);
                        return containerName;
                    }
                    else if (products.Count > 0)
                        return ProductsHelper.GetLocalizedProductName(products[0]);
                    return "";
                }
            }
        }

        /// <summary>
        /// Returns the full product list sorted by ProductsHelper, so it can include the entry
        /// MainProduct shows. Containers and non-CAM local licenses give a fresh empty list.
        /// </summary>
        public List<string> AdditionalProducts
        {
            get
            {
                if (License.LicenseSource == LicenseSource.Local)
                {
                    if (License.LocalLicense is CAMLicense)
                    {
                        CAMLicense cam = License.LocalLicense as CAMLicense;
                        List<string> products = cam.Products;
                        if (products.Count > 0)
                            return ProductsHelper.SortLicenseProducts(products);
                        return new List<string>();
                    }
                    return new List<string>();
                }
                else
                {
                    List<string> products = License.RemoteLicense.Products;
                    // A server container's only product entry holds its name, which MainProduct
                    // already shows, so no extra products are listed.
                    if (License.RemoteLicense.IsContainer)
                    {
                        return new List<string>();
                    }
                    return ProductsHelper.SortLicenseProducts(products);
                }
            }
        }

        /// <summary>
        /// The result is display text, not a number. For Remote and Both, a dealer license with a
        /// local warning time other than "-1" wins first. After that, a bound license shows
        /// "unlimited" or the computed remainder, and an unbound one shows its duration, or for
        /// named users "0 days" once expired.
        /// </summary>
        public string Remaining
        {
            get
            {
                if (License.LicenseSource == LicenseSource.Remote || License.LicenseSource == LicenseSource.Both)
                {
                    // The null check on WarningTime must come before Equals, and "-1" means no
                    // warning time is set. For example, WarningTime "12" gives "12 days".
                    if (License.IsDealerLicense() && License.LocalLicense != null && License.LocalLicense.WarningTime != null && License.LocalLicense.WarningTime.Equals("-1") == false)
                    {
                        return License.LocalLicense.WarningTime + " days";
                    }
                    if (License.RemoteLicense.Bind)
                    {
                        if (License.RemoteLicense.IsUnlimited)
                            return "unlimited";
                        else
                            return License.RemoteLicense.CalcRemaining;
                    }
                    else
                    {
                        if (License.RemoteLicense.ProtectionType == ProtectionKind.NAMED_USER)
                        {
                            if (License.RemoteLicense.IsExpired())
                                return "0 days";
                            else
                            {
                                if (License.RemoteLicense.IsUnlimited)
                                    return License.RemoteLicense.Duration;
                                else
                                    return License.RemoteLicense.CalcRemaining;
                            }
                        }
                        else
                            return (License.RemoteLicense.Duration);
                    }
                }
                else if (License.LicenseSource == LicenseSource.Local)
                {
                    // A local license shows only its warning time, so null or "-1" gives an empty
                    // cell instead of a day count.
                    if (License.LocalLicense.WarningTime == null || License.LocalLicense.WarningTime.Equals("-1"))
                        return "";
                    return License.LocalLicense.WarningTime + " days";
                }
                // Reached only by the Invalid source, or by any other source value.
                return "unknown";
            }
        }

        /// <summary>
        /// Only server data knows maintenance. The server's "0 d", compared ignoring case, is
        /// rewritten as "0 days", any other text is passed through unchanged, and a purely local
        /// license gives "unknown".
        /// </summary>
        public string RemainingMaintenance
        {
            get
            {
                if (License.LicenseSource == LicenseSource.Remote || License.LicenseSource == LicenseSource.Both)
                {
                    if (License.RemoteLicense.MaintenanceDuration.ToLower().Equals("0 d") == false)
                        return License.RemoteLicense.MaintenanceDuration;
                    return "0 days";
                }
                else
                {
                    return "unknown";
                }
            }
        }

        /// <summary>
        /// The checks run in order, so expiry beats every other state. For an expired license, a
        /// dealer user who owns a dealer license sees "Inactive" instead of "Expired". The cast
        /// needs App.Instance.User to be a LicensedUser. Both and Local sources share the final
        /// branch, which reads LocalStatus.
        /// </summary>
        public string Status
        {
            get
            {
                if (License.IsExpired)
                {
                    if (((LicensedUser)App.Instance.User).IsDealer && License.IsDealerLicense())
                        return "Inactive";
                    return "Expired";
                }
                else if (License.LicenseSource == LicenseSource.Invalid)
                {
                    return "Invalid";
                }
                else if (License.LicenseSource == LicenseSource.Remote)
                {
                    // A bound server license is held by some machine. Protection type decides
                    // whether this machine can take it over: an available seat license needs its
                    // dongle connected, and an online license always shows "Inactive".
                    if (License.RemoteLicense.Bind)
                    {
                        if (License.RemoteLicense.ProtectionType == ProtectionKind.SEAT && License.RemoteLicense.RemoteStatus == RemoteStatus.AVAILABLE)
                        {
                            if (App.Instance.ConnectedDonglesConstainsLicenseKeyId(License.RemoteLicense.KeyId))
                                return "Inactive";
                            else
                                return "No dongle";
                        }
                        else if (License.RemoteLicense.ProtectionType == ProtectionKind.ONLINE)
                        {
                            return "Inactive";
                        }
                        else if (License.RemoteLicense.KeyId.Trim().ToLower().Equals(VolumeSN.ToLower().Trim()))
                        {
                            return "Inactive";
                        }
                        else
                            return "Busy";
                    }
                    else
                    {
                        // For an unbound server license, expiry and seat protection are checked
                        // before the server status, so a seat license shows "Unavailable" whatever
                        // its RemoteStatus is.
                        if (License.RemoteLicense.IsExpired())
                        {
                            return "Expired";
                        }
                        else if (License.RemoteLicense.ProtectionType == ProtectionKind.SEAT)
                        {
                            return "Unavailable";
                        }
                        RemoteStatus status = License.RemoteLicense.RemoteStatus;
                        if (status == RemoteStatus.DELETED)
                        {
                            return "Deleted";
                        }
                        else if (status == RemoteStatus.REJECTED)
                        {
                            return "Rejected";
                        }
                        else if (status == RemoteStatus.PENDING)
                        {
                            return "Pending";
                        }
                        else if (status == RemoteStatus.AVAILABLE)
                        {
                            return "Inactive";
                        }
                        else
                        {
                            return "unknown";
                        }
                    }
                }
                else
                {
                    LocalStatus status = License.LocalLicense.LocalStatus;
                    // Several local statuses share the generic "unknown" label. The only distinct
                    // text in this case is the prompt to authorize when a named-user license sits
                    // with a user who is not authorized.
                    if (status == LocalStatus.LICENSE_ACTIVE)
                    {
                        if (!((AuthorizedUser)App.Instance.User).IsAuthorized && License.LocalLicense.ProtectionType == ProtectionKind.NAMED_USER)
                        {
                            return "Need authorize";
                        }
                        return "unknown"; ;
                    }
                    else if (status == LocalStatus.LICENSE_AVAILABLE)
                    {
                        if (IsActive)
                            return "Active";
                        else
                            return "Inactive";
                    }
                    else if (status == LocalStatus.DONGLE_MISSING)
                    {
                        return "No dongle";
                    }
                    else if (status == LocalStatus.LICENSE_EXPIRED)
                    {
                        return "Expired";
                    }
                    else if (status == LocalStatus.ONLINE_LICENSE)
                    {
                        // This branch also serves the Both source. An online license that exists
                        // only as a local file shows "Invalid", but one the server also knows
                        // shows "Inactive".
                        if (License.LicenseSource == LicenseSource.Local)
                            return "Invalid";
                        return "Inactive";
                    }
                    else if (status == LocalStatus.INVALID_LICENSE)
                    {
                        return "Invalid";
                    }
                    else if (status == LocalStatus.UNKNOWN_CONNECTION_ERROR)
                    {
                        return "unknown";
                    }
                    else if (status == LocalStatus.LOCKED)
                    {
                        return "Busy";
                    }
                    else if (status == LocalStatus.UNKNOWN_AUTHORIZATION)
                    {
                        return "unknown";
                    }
                    else if (status == LocalStatus.MAINTENANCE_ACTIVE)
                    {
                        return "unknown";
                    }
                    else if (status == LocalStatus.EMAIL_LICENSE)
                    {
                        return "unknown";
                    }
                    else if (status == LocalStatus.PENDING_LICENSE)
                    {
                        return "Busy";
                    }
                    else if (status == LocalStatus.UNKNOWN_LICENSE)
                    {
                        return "Invalid";
                    }
                    return "unknown"; ;
                }
            }
        }

        /// <summary>
        /// Shows the id without its sign, so an Id of -42 displays as 42.
        /// </summary>
        public long ReadableId { 
            get
            {
                return Math.Abs(this.License.Id);
            } 
        }

        /// <summary>
        /// A container is active when its own flag is set and the license protection does not parse
        /// to ALIAS. Any other local license also needs LICENSE_AVAILABLE status. Without a local
        /// copy the license is never active.
        /// </summary>
        public bool IsActive
        {
            get
            {
                if (License.LocalLicense != null)
                {
                    if (License.LocalLicense is ContainerLicense)
                    {
                        return ((ContainerLicense)License.LocalLicense).IsActive && ProtectionTypeConverter.FromString(License.ProtectionType) != ProtectionKind.ALIAS;
                    }
                    return License.LocalLicense.LocalStatus == LocalStatus.LICENSE_AVAILABLE && License.LocalLicense.IsActive;
                }
                return false;
            }
        }

        public bool IsActiveAndNotLocked
        {
            get
            {
                return IsActive && IsLocked == false;
            }
        }


        public string ProtectionType
        {
            get
            {
                return this.License.ProtectionType;
            }
        }

        /// <summary>
        /// A local license with UNKNOWN_LICENSE status hides its type instead of showing whatever
        /// the license reports.
        /// </summary>
        public string LicenseType
        {
            get
            {
                if (License.LocalLicense != null && License.LocalLicense.LocalStatus == LocalStatus.UNKNOWN_LICENSE)
                {
                    return "";
                }
                return this.License.LicenseType;
            }
        }

        public string ContainerType
        {
            get
            {
                return this.License.ContainerType;
            }
        }

        /// <summary>
        /// Supplies the serial that CanActivate and Status compare against the key id of bound
        /// licenses.
        /// </summary>
        private static string VolumeSN
        {
            get
            {
                if (LicensePresenter.volumeSN == null)
                {
                    return Kernel32Connector.GetVolumeSN();
                }
                return LicensePresenter.volumeSN;
            }
        }

        /// <summary>
        /// Splits the server's AdditionalData on the shared separator and returns the first item
        /// that starts with name, with name removed. For example, with "comment=abc" as one item,
        /// name "comment=" gives "abc". If the data is empty or the key is missing, the result
        /// stays an empty string.
        /// </summary>
        public string GetValueFromAdditionalData(string name)
        {
            string value = "";
            // The lookup runs as a delegate passed to App.ExceptError. The delegate writes its
            // result into the captured local value, which is returned afterwards.
            App.ExceptError(
            delegate
            {
                if (this.License.RemoteLicense.AdditionalData != null && this.License.RemoteLicense.AdditionalData.Length > 0)
                {
                    string[] contArray = this.License.RemoteLicense.AdditionalData.Split(new string[] { PublicConstants.GETCLIENTLICS_ADDITIONALDATA_SEPARATOR }, StringSplitOptions.None);
                    foreach (string item in contArray)
                    {
                        if (item.StartsWith(name))
                        {
                            // Replace removes every occurrence of name in the item, not only the
                            // leading one.
                            value = item.Replace(name, string.Empty);
                            break;
                        }
                    }
                }
            }
            );
            return value;
        }

        /// <summary>
        /// Hidden, not Collapsed, so the button keeps its layout space and rows stay aligned. It
        /// shows only for FLOATING protection and never for a local license with UNKNOWN_LICENSE
        /// status. IsUnbindable separately decides whether the button is enabled.
        /// </summary>
        public Visibility IsUnbindBtnVisible
        {
            get
            {
                if (License.LocalLicense != null && License.LocalLicense.LocalStatus == LocalStatus.UNKNOWN_LICENSE)
                {
                    return Visibility.Hidden;
                }
                if (ProtectionTypeConverter.FromString(License.ProtectionType) != ProtectionKind.FLOATING)
                {
                    return Visibility.Hidden;
                }
                return Visibility.Visible;
            }
        }
    }
}
