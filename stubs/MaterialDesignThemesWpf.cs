// Stand-in for the MaterialDesignThemes package (not served by the package registry here): a
// Card, a PackIcon without icon art (a blank placeholder of its size), the PackIconKind names this
// program uses, and in MaterialDesignStyles.xaml the styles it looks up.
using System.Windows;
using System.Windows.Controls;
using System.Windows.Markup;

[assembly: XmlnsDefinition("http://materialdesigninxaml.net/winfx/xaml/themes", "MaterialDesignThemes.Wpf")]

namespace MaterialDesignThemes.Wpf
{
    /// <summary>A content control drawn as a rounded border by the style in MaterialDesignStyles.xaml.</summary>
    public class Card : ContentControl
    {
    }

    public enum PackIconKind
    {
        Close,
        Coffee,
        Delete,
        DeleteForever,
        Gift,
        Heart,
        Home,
        Pencil,
        Plus,
        ShoppingCart,
        Star,
        Tag
    }

    public class PackIcon : Control
    {
        public static readonly DependencyProperty KindProperty = DependencyProperty.Register(
            nameof(Kind), typeof(PackIconKind), typeof(PackIcon), new PropertyMetadata(PackIconKind.ShoppingCart));

        public PackIconKind Kind
        {
            get => (PackIconKind)GetValue(KindProperty);
            set => SetValue(KindProperty, value);
        }
    }
}
