// Stand-in for FontAwesome.WPF (not served): an image control with the icon names TrustNewUpdater sets;
// it draws nothing of the icon font. WPF itself does not run on this machine.
using System.Windows.Controls;
using System.Windows.Markup;
using System.Windows.Media;

[assembly: XmlnsDefinition("http://schemas.fontawesome.io/icons/", "FontAwesome.WPF")]

namespace FontAwesome.WPF
{
    public enum FontAwesomeIcon
    {
        None,
        CheckCircle,
        Times,
        Remove
    }

    public class ImageAwesome : Image
    {
        public FontAwesomeIcon Icon { get; set; }
        public Brush Foreground { get; set; }
    }
}
