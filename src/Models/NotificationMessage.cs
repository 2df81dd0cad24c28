namespace ObvoTix.Models
{
    /// <summary>
    /// One toast raised through NotificationService; Background is a hex colour.
    /// </summary>
    public class NotificationMessage
    {
        public string Title { get; set; } = string.Empty;
        public string Message { get; set; } = string.Empty;
        public string Icon { get; set; } = string.Empty;
        public string Background { get; set; } = string.Empty;
    }
}
