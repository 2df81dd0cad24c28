using System.Collections.Generic;

namespace ObvoTix
{
    /// <summary>
    /// Cards for the academics dashboard; there are none to show yet.
    /// </summary>
    public static class CardDataProvider
    {
        public static IEnumerable<PercentageCard> GetPercentageCards() => new List<PercentageCard>();

        public static IEnumerable<ClassCard> GetClassCards() => new List<ClassCard>();
    }
}
