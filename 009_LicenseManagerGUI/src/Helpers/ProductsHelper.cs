/*
 * Turns raw product strings into display names and orders product lists. Both methods are static
 * and keep no state.
 */
using LicenseManagerLib.Model.Common;
using System;
using System.Collections.Generic;

namespace LicenseManagerGUI.Helpers
{
	public class ProductsHelper
	{
		/// <summary>
		/// One- or two-word names come back unchanged. For longer names, the words from the third
		/// onward form a postfix. The first two words become the distribution title, or the product
		/// name plus the folder version unless the postfix already starts with that version. The
		/// postfix is then appended unless it contains "robot" or is contained in CAM_NAME.
		/// </summary>
		public static string GetLocalizedProductName(string product)
		{
			var result = product;
			App.ExceptError(() =>
			{
				if (result != null && result.Length > 0)
				{
					var prodParts = result.Split(' ');

					if (prodParts.Length > 2)
					{
						string postfix = "";
						for (int i = 2; i < prodParts.Length; i++)
						{
							if (postfix.Length > 0)
								postfix += " ";
							postfix += prodParts[i];
						}

						if (PublicConstants.IsRuDist)
							result = PublicConstants.CAM_NAME_TITLE;
						else
						{
							result = PublicConstants.CAM_NAME;
							
							if (!postfix.StartsWith(PublicConstants.CAM_VERSION_FROM_VERSIONS_FOLDER))
								result = result + " " + PublicConstants.CAM_VERSION_FROM_VERSIONS_FOLDER;
						}

						if (!postfix.ToLower().Contains("robot") && !PublicConstants.CAM_NAME.Contains(postfix))
							result = result + " " + postfix;

					}
				}
			});
			return result;
		}

		/// <summary>
		/// Sorts the caller's list in place: the first element moves to the front and the rest
		/// follow in string order. It then returns a copy with one occurrence of that element
		/// removed. For example, [B, C, A, B] becomes [B, B, A, C], and the result is [B, A, C].
		/// </summary>
		public static List<string> SortLicenseProducts(List<string> products)
		{
			if (products == null || products.Count == 0)
				return new List<string>();

			if (products.Count > 0)
			{
				List<string> tmp = new List<string>();

				string mainProduct = products[0];

				products.Sort((x, y) =>
				{
					if (x.Equals(mainProduct) && !y.Equals(mainProduct))
						return -1;
					else if (!x.Equals(mainProduct) && y.Equals(mainProduct))
						return 1;
					else
						return x.CompareTo(y);
				});

				tmp.AddRange(products);

				tmp.Remove(mainProduct);

				return tmp;
			}

			return products;
		}
	}
}
