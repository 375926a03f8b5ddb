using System;
using System.Collections.Concurrent;
using System.Net.Http;
using ProjectsLib.Controller.Client;

namespace ProjectsLib.Common
{
    /// <summary>
    /// Company names by id, asked of the person provider once for each id. The owner filter turns
    /// a chosen name back into its id.
    /// </summary>
    public static class CompanyIdCache
    {
        private static readonly ConcurrentDictionary<int, string> Companies = new ConcurrentDictionary<int, string>();

        /// <summary>
        /// A company that can't be asked for is "Unknown" this time and asked for again next time.
        /// </summary>
        public static string GetCompany(int id, HttpClient httpClient)
        {
            if (Companies.TryGetValue(id, out string? name))
            {
                return name;
            }
            try
            {
                name = PersonProviderClientFactory.CreateClient(PublicConstants.SERVER_URL, httpClient).GetCompanyAsync(id).Result.Name;
                Companies[id] = name;
                return name;
            }
            catch (Exception e)
            {
                Logger.Error(e);
                return "Unknown";
            }
        }

        public static int? GetCachedCompanyId(string name)
        {
            foreach (var company in Companies)
            {
                if (company.Value == name)
                {
                    return company.Key;
                }
            }
            return null;
        }
    }
}
