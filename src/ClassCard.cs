/*
 * An empty card type; the dashboard card provider returns none of them.
 */
namespace ObvoTix
{
    public class ClassCard
    {
    }
}
