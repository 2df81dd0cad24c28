/*
 * Loads appsettings.json from the executable's directory once, on first access to Config; the file
 * is required.
 */
using System;
using Microsoft.Extensions.Configuration;

namespace ObvoTix
{
    public static class AppConfig
    {
        public static IConfigurationRoot Config { get; }

        static AppConfig()
        {
            Config = new ConfigurationBuilder()
                .SetBasePath(AppContext.BaseDirectory)
                .AddJsonFile("appsettings.json")
                .Build();
        }
    }
}
