/*
 * Lists the categories a list can be filtered by: activation state, product kind, license type,
 * protection method, ownership and validity.
 */
namespace LicenseManagerGUI.Model.Filter
{
    public enum FilterType
    {
        NotActivated,
        CAM,
        Postprocessors,
        Machines,
        Other,
        Trial,
        Commercial,
        Education,
        Software,
        Dongle,
        Account,
        Netlock,
        Unchecked,
        OnlyMy,
        Invalid,
        Expired
    }
}
