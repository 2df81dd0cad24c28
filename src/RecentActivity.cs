/*
 * Display row for an activity feed; Time is free text, not a timestamp.
 */
namespace ObvoTix
{
    public class RecentActivity
    {
        public string Activity { get; set; } = string.Empty;
        public string Details { get; set; } = string.Empty;
        public string Time { get; set; } = string.Empty;
    }
}
