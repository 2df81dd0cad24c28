using System.Runtime.CompilerServices;

namespace ObvoTix.Helpers
{
    /// <summary>
    /// Import status of grid rows ("NEW", "EDITED", "UNCHANGED"), keyed by the row object itself.
    /// </summary>
    public static class ImportStatusStore
    {
        private static ConditionalWeakTable<object, string> _statuses = new();

        public static void Clear() => _statuses = new ConditionalWeakTable<object, string>();

        public static void SetStatus(object item, string status) => _statuses.AddOrUpdate(item, status);

        public static string? GetStatus(object item) => item != null && _statuses.TryGetValue(item, out var s) ? s : null;

        public static void ClearStatus(object item) => _statuses.Remove(item);
    }
}
