// Stand-in for the MahApps.Metro.IconPacks Material icons: each icon kind that the programs use is
// drawn as a text symbol in the icon's Foreground.
using System.Windows;
using System.Windows.Controls;

namespace MahApps.Metro.IconPacks
{
    public enum PackIconMaterialKind
    {
        Account,
        AccountOutline,
        BookOpenPageVariantOutline,
        Check,
        ContentCopy,
        Delete,
        Lock,
        Pencil,
        Pin,
        PinOff,
        Star,
        Upload
    }

    public class PackIconMaterial : TextBlock
    {
        public static readonly DependencyProperty KindProperty = DependencyProperty.Register("Kind", typeof(PackIconMaterialKind),
            typeof(PackIconMaterial), new PropertyMetadata((d, e) => ((PackIconMaterial)d).Text = Symbol((PackIconMaterialKind)e.NewValue)));

        public PackIconMaterialKind Kind
        {
            get => (PackIconMaterialKind)GetValue(KindProperty);
            set => SetValue(KindProperty, value);
        }

        private static string Symbol(PackIconMaterialKind kind) => kind switch
        {
            PackIconMaterialKind.Account => "\U0001F464",
            PackIconMaterialKind.AccountOutline => "\U0001F465",
            PackIconMaterialKind.BookOpenPageVariantOutline => "\U0001F4D6",
            PackIconMaterialKind.Check => "\u2713",
            PackIconMaterialKind.ContentCopy => "\u29C9",
            PackIconMaterialKind.Delete => "\U0001F5D1",
            PackIconMaterialKind.Lock => "\U0001F512",
            PackIconMaterialKind.Pencil => "\u270E",
            PackIconMaterialKind.Pin => "\U0001F4CC",
            PackIconMaterialKind.PinOff => "\U0001F4CD",
            PackIconMaterialKind.Star => "\u2605",
            _ => "\u21E7"
        };
    }
}
