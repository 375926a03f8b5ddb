/*
 * Holds the license list's filter menu and decides whether a license passes it. The constructor
 * builds the items in display order, with null entries between groups, and all items share one
 * callback. NeedShowLic walks every item: most items act only on licenses in their own category,
 * and an unchecked item hides such licenses, so a license is shown only when no matching item is
 * unchecked. Refresh and SelectAllFilters skip the null separators.
 */
using LicenseManagerGUI.Helpers.ViewConverters;
using LicenseManagerGUI.Model.Presenters;
using LicenseManagerLib.Model.Common;
using LicenseManagerLib.Model.Settings;
using LicenseManagerLocalizer.Properties;
using System.Collections.ObjectModel;

namespace LicenseManagerGUI.Model.Filter
{
	public class CustomFilter
	{
		public ObservableCollection<FilterMenuItem> Filters { get; set; }

		public CustomFilter(FilterMenuItem.FilterCallBack fCallBack)
		{
			// The null entries are group separators, so every loop below must skip nulls. The
			// third argument seeds each item's checked state through the saved-settings lookup.
			// Invalid and Expired are seeded unchecked.
			Filters = new ObservableCollection<FilterMenuItem>
			{
				new FilterMenuItem(FilterType.CAM, DistNameConverter.ConvertReservedName("%s"), true, fCallBack),
				new FilterMenuItem(FilterType.Postprocessors, Strings.MItemPostprocessors, true, fCallBack),
				new FilterMenuItem(FilterType.Machines, Strings.MItemMachines, true, fCallBack),
				new FilterMenuItem(FilterType.Other, Strings.MItemOther, true, fCallBack),
				null,
				new FilterMenuItem(FilterType.Trial, Strings.MItemTrials, true, fCallBack),
				new FilterMenuItem(FilterType.Commercial, Strings.MItemCommercials, true, fCallBack),
				new FilterMenuItem(FilterType.Education, Strings.MItemEducations, true, fCallBack),
				null,
				new FilterMenuItem(FilterType.Software, Strings.MItemSoftware, true, fCallBack),
				new FilterMenuItem(FilterType.Dongle, Strings.MItemDongle, true, fCallBack),
				new FilterMenuItem(FilterType.Account, Strings.MItemAccount, true, fCallBack),
				new FilterMenuItem(FilterType.Netlock, Strings.MItemNetlock, true, fCallBack),
				null,
				new FilterMenuItem(FilterType.OnlyMy, Strings.MItemOnlyMy, true, fCallBack),
                new FilterMenuItem(FilterType.NotActivated, Strings.MItemNotActivated, true, fCallBack),
                new FilterMenuItem(FilterType.Unchecked, Strings.MItemUnavailable, CanShowUncheckedLics, fCallBack),
				new FilterMenuItem(FilterType.Invalid, Strings.MItemInvalid, false, fCallBack),
				new FilterMenuItem(FilterType.Expired, Strings.MItemExpired, false, fCallBack)
			};
		}

		/// <summary>
		/// The Unchecked filter is seeded checked except in the distribution flagged by
		/// IsNCTunerDist.
		/// </summary>
		private static bool CanShowUncheckedLics => !PublicConstants.IsNCTunerDist;

		/// <summary>
		/// Raises notifications so that bound menu items reread their Description, IsChecked and
		/// Visible values.
		/// </summary>
		public void Refresh()
        {
			foreach (var filter in Filters)
			{
				if (filter != null)
                {
					filter.RaiseRefreshed();
				}
			}
		}

		/// <summary>
		/// Each IsChecked setter saves the value but raises no notification, so call Refresh
		/// afterwards for the menu to show the new states.
		/// </summary>
		public void SelectAllFilters()
		{
			foreach (var filter in Filters)
			{
				if (filter != null)
				{
					filter.IsChecked = true;
				}
			}
		}

		/// <summary>
		/// Each flag starts true and takes the item's checked state only when the license matches
		/// that item, so the result is an AND over the matching items. For example, a trial license
		/// with Trial unchecked gets trialLic false and is hidden, whatever the other items say.
		/// </summary>
		public bool NeedShowLic(LicensePresenter license)
		{
			bool notActivated = true;
			bool camFilter = true;
			bool postProcFilter = true;
			bool machFilter = true;
			bool otherFilter = true;
			bool trialLic = true;
			bool commercLic = true;
			bool educatLic = true;
			bool softLic = true;
			bool dongleLic = true;
			bool accLic = true;
			bool netLic = true;
            bool unlockedLic = true;
			bool invalidLic = true;
			bool expiredLic = true;
			bool onlyMy = true;

			foreach (FilterMenuItem filter in Filters)
			{
				if (filter != null)
				{
					switch (filter.Type)
					{
						case FilterType.NotActivated:
							// Active licenses leave notActivated true regardless of the item.
							if (!license.IsActive)
								notActivated = filter.IsChecked;
							break;
						case FilterType.CAM:
							// Category must equal CAM_CATEGORY exactly; this comparison is not
							// lowercased.
							if (license.Category.Equals(LicensePresenter.CAM_CATEGORY))
								camFilter = filter.IsChecked;
							break;
						case FilterType.Postprocessors:
							// Container types are compared lowercased. Postprocessor and schema
							// each have their own item, while installer, operation, cam and an
							// empty type all fall under Other.
							if (license.License.IsContainer() && license.ContainerType.ToLower().Equals("postprocessor"))
								postProcFilter = filter.IsChecked;
							break;
						case FilterType.Machines:
							if (license.License.IsContainer() && license.ContainerType.ToLower().Equals("schema"))
								machFilter = filter.IsChecked;
							break;
						case FilterType.Other:
							if (license.License.IsContainer() && (
								license.ContainerType.ToLower().Equals("installer") ||
								license.ContainerType.ToLower().Equals("operation") ||
								license.ContainerType.ToLower().Equals("cam") ||
								license.ContainerType.Length == 0
								))
								otherFilter = filter.IsChecked;
							break;
						case FilterType.Trial:
							// filter.Name is the lowercased enum name, so this checks whether the
							// license type contains "trial". The Commercial, Education, Software,
							// Account and Netlock cases use the same substring rule.
							if (license.License.LicenseType.ToLower().Contains(filter.Name))
								trialLic = filter.IsChecked;
							break;
						case FilterType.Commercial:
							if (license.License.LicenseType.ToString().ToLower().Contains(filter.Name))
								commercLic = filter.IsChecked;
							break;
						case FilterType.Education:
							if (license.License.LicenseType.ToString().ToLower().Contains(filter.Name))
								educatLic = filter.IsChecked;
							break;
						case FilterType.Software:
							if (license.License.ProtectionType.ToLower().Contains(filter.Name))
								softLic = filter.IsChecked;
							break;
						case FilterType.Dongle:
							// Only Dongle uses StartsWith, so it matches only protection types
							// that begin with "dongle".
							if (license.License.ProtectionType.ToLower().StartsWith(filter.Name))
								dongleLic = filter.IsChecked;
							break;
						case FilterType.Account:
							if (license.License.ProtectionType.ToLower().Contains(filter.Name))
								accLic = filter.IsChecked;
							break;
						case FilterType.Netlock:
							if (license.License.ProtectionType.ToLower().Contains(filter.Name))
								netLic = filter.IsChecked;
							break;
                        case FilterType.Unchecked:
                            // The status cases match the lowercased status against "unchecked",
                            // "invalid" or "expired", and hide those licenses while their item is
                            // unchecked.
                            if (license.Status.ToLower().Contains(filter.Name))
                                unlockedLic = filter.IsChecked;
                            break;
                        case FilterType.Invalid:
							if (license.Status.ToLower().Contains(filter.Name))
								invalidLic = filter.IsChecked;
							break;
						case FilterType.Expired:
							if (license.Status.ToLower().Contains(filter.Name))
								expiredLic = filter.IsChecked;
							break;
						case FilterType.OnlyMy:
							// OnlyMy works the other way round. It acts only when checked, and
							// then hides licenses whose container the current user does not own;
							// when unchecked it hides nothing.
							if (filter.IsChecked)
							{
								onlyMy = license.CurUserIsContainerOwner;
							}
							break;
					}
				}
			}

			return notActivated && trialLic && commercLic && educatLic && softLic && dongleLic && accLic && netLic && camFilter
					&& postProcFilter && machFilter && otherFilter && unlockedLic && invalidLic && expiredLic && onlyMy;
		}
	}
}
