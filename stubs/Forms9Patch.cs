// Stand-in for Forms9Patch (not served here): its Label and Button are the Xamarin.Forms ones with auto-fit
// settings, which nothing here lays out.
namespace Forms9Patch
{
    public enum AutoFit
    {
        None,
        Width,
        Lines
    }

    public class Label : Xamarin.Forms.Label
    {
        public AutoFit AutoFit { get; set; }

        public int Lines { get; set; }

        public double MinFontSize { get; set; }
    }

    public class Button : Xamarin.Forms.Button
    {
        public AutoFit AutoFit { get; set; }

        public int Lines { get; set; }

        public double MinFontSize { get; set; }
    }
}
