namespace ObvoTix
{
    public class PercentageCard
    {
    }
}
