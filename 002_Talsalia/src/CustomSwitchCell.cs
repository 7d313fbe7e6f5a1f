/*
 * SwitchCell subclass that adds two bindable properties for XAML binding: HasBorder, which
 * defaults to false, and HasColor, which defaults to Color.Red. The CLR properties only wrap
 * GetValue and SetValue on the static BindableProperty fields, so values set through bindings and
 * through the properties stay the same.
 */
using Xamarin.Forms;

namespace Talsalia
{
    public class CustomSwitchCell : SwitchCell
    {
        public static readonly BindableProperty HasBorderProperty =
                             BindableProperty.Create(propertyName: "HasBorder", returnType: typeof(bool), declaringType: typeof(CustomSwitchCell), defaultValue: default(bool));

        public bool HasBorder
        {
            get { return (bool)GetValue(HasBorderProperty); }
            set { SetValue(HasBorderProperty, value); }
        }

        public static readonly BindableProperty HasColorProperty =
                     BindableProperty.Create(propertyName: "HasColor", returnType: typeof(Color), declaringType: typeof(CustomSwitchCell), defaultValue: Color.Red);

        public Color HasColor
        {
            get { return (Color)GetValue(HasColorProperty); }
            set { SetValue(HasColorProperty, value); }
        }
    }
}
