/*
 * Wraps the LastLaunchedVersion user setting; every assignment saves the settings store
 * immediately, so it persists across launches.
 */
namespace ObvoTix
{
    public static class AppSettings
    {
        public static string LastLaunchedVersion
        {
            get => Properties.Settings.Default.LastLaunchedVersion;
            set
            {
                Properties.Settings.Default.LastLaunchedVersion = value;
                Properties.Settings.Default.Save();
            }
        }
    }
}
