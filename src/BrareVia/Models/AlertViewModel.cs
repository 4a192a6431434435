/*
 * Plain data holder pairing an alert's text with a color string.
 */
namespace BrareVia
{
    public class AlertViewModel
    {
        public string Text { get; set; }
        public string Color { get; set; }
    }
}
