// Stands in for Xceed's WPF Toolkit (Xceed.Wpf.Toolkit, not served): a whole-number up/down box.
using System.Globalization;
using System.Windows.Markup;
using Xceed.Wpf.Toolkit.Primitives;

[assembly: XmlnsDefinition("http://schemas.xceed.com/wpf/xaml/toolkit", "Xceed.Wpf.Toolkit")]

namespace Xceed.Wpf.Toolkit
{
    public class IntegerUpDown : UpDownBase<int>
    {
        protected override bool TryParse(string text, out int value) =>
            int.TryParse(text, NumberStyles.Integer, CultureInfo.CurrentCulture, out value);

        protected override int Step(int value, int direction) => value + direction;
    }
}
