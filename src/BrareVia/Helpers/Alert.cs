/*
 * Carries an alert as a text string and a color string, without validation.
 */
namespace BrareVia
{
    class Alert
    {
        public string text { get; set; }
        public string color { get; set; }
    }
}
