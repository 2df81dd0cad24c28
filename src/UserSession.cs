namespace ObvoTix
{
    /// <summary>
    /// The signed-in user, set by the login window and cleared on logout.
    /// </summary>
    public static class UserSession
    {
        public static string? Username { get; set; }
        public static string? Role { get; set; }
        public static string? Token { get; set; }
        public static string? SubjectCode { get; set; }
        public static string? Department { get; set; }
    }
}
