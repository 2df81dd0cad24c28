/*
 * Display record for a recently joined student, with a read-only Initials property derived from
 * Name.
 */
namespace ObvoTix
{
    using System;

    public class NewStudent
    {
        public string Name { get; set; } = string.Empty;
        public string Class { get; set; } = string.Empty;
        public string DateJoined { get; set; } = string.Empty;
        public string AvatarUrl { get; set; } = string.Empty;

        /// <summary>
        /// A blank name gives "". A single word gives its first two letters, or its only one, e.g.
        /// "ab c" splits on spaces into two parts. "alpha" gives "AL"; "alpha beta gamma" gives
        /// "AG", using the first and last words. Repeated spaces are dropped by RemoveEmptyEntries.
        /// </summary>
        public string Initials
        {
            get
            {
                if (string.IsNullOrWhiteSpace(Name))
                    return "";

                var parts = Name.Split(' ', StringSplitOptions.RemoveEmptyEntries);

                if (parts.Length == 0)
                    return "";

                if (parts.Length == 1)
                {
                    var first = parts[0];
                    return first.Length >= 2 ? first.Substring(0, 2).ToUpperInvariant() : first.Substring(0, 1).ToUpperInvariant();
                }

                return (parts[0].Substring(0, 1) + parts[parts.Length - 1].Substring(0, 1)).ToUpperInvariant();
            }
        }
    }
}
