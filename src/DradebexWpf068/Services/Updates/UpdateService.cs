/*
 * Reads a JSON update descriptor and returns it only when its LatestVersion is strictly greater
 * than the running assembly's version, with a missing assembly version treated as 0.0.0.
 */
using System;
using System.Net.Http;
using System.Net.Http.Json;
using System.Reflection;
using System.Text.Json;
using System.Threading.Tasks;
using System.Windows;
using DradebexWpf068;

namespace DradebexWpf068.Services.Updates
{
    public static class UpdateService 
    {
        private const string UpdateJsonUrl = 
            "https://updates.example/Projects/Schooleasy/updates/updates.json";

        public static async Task<UpdateInfo?> CheckForUpdateAsync()
        {
            try
            {
                using var client = new HttpClient();

                // Fetch online version info
                var data = await client.GetFromJsonAsync<UpdateInfo>(UpdateJsonUrl);
                if (data == null)
                    return null;

                // Get local version
                var local = Assembly.GetExecutingAssembly().GetName().Version ?? new Version("0.0.0");

                // Compare with online version
                if (Version.Parse(data.LatestVersion) > local)
                    return data;

                return null;
            }
            catch
            {
                // Network errors, bad JSON and an unparsable version all end here, so a null
                // result means either no newer version or a failed check.
                return null;
            }
        }
    }
}
