/*
 * Orders licenses so that account-protected ones come before all others. Two account licenses
 * compare equal, while a pair with no account license returns 1 in either order.
 */
using LicenseManagerLib.Model.License;
using System.Collections.Generic;

namespace LicenseManagerGUI.Model.Comparators
{
	internal class LicAccountFirstComparer : IComparer<License>
	{
		public int Compare(License first, License second)
		{
			var f = ProtectionTypeConverter.FromString(first.ProtectionType);
			var s = ProtectionTypeConverter.FromString(second.ProtectionType);

			if (f == ProtectionType.Account && s == ProtectionType.Account)
				return 0;

			if (f != ProtectionType.Account && s == ProtectionType.Account)
				return 1;

			if (f == ProtectionType.Account && s != ProtectionType.Account)
				return -1;

			return 1;
		}
	}
}
