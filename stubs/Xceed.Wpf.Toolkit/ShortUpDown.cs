// Stand-in for Extended.Wpf.Toolkit (Xceed.Wpf.Toolkit), which is not served here:
// a text box in which the user enters a whole number, with the members Torbetor uses.
using System.Windows.Controls;
using System.Windows.Markup;

[assembly: XmlnsDefinition("http://schemas.xceed.com/wpf/xaml/toolkit", "Xceed.Wpf.Toolkit")]

namespace Xceed.Wpf.Toolkit
{
    public class ShortUpDown : TextBox
    {
        /// <summary>Starts at 0: the callers read Value.Value of a box the user has not filled.</summary>
        public ShortUpDown()
        {
            Text = "0";
        }

        public short Minimum { get; set; } = short.MinValue;

        public short Maximum { get; set; } = short.MaxValue;

        /// <summary>The number entered, kept within Minimum and Maximum; null while the box holds none.</summary>
        public short? Value
        {
            get
            {
                int value;
                if (!int.TryParse(Text, out value))
                {
                    return null;
                }
                return (short)System.Math.Max(Minimum, System.Math.Min(Maximum, value));
            }
            set
            {
                Text = value?.ToString() ?? string.Empty;
            }
        }
    }
}
