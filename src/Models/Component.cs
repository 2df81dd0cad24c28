/*
 * Plain code and description pair, with no change notification.
 */
namespace ObvoTix.Models
{
    public class Component
    {
        public string Code { get; set; }
        public string Description { get; set; }
    }
}
