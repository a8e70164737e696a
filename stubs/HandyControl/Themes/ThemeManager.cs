// Stand-in for the HandyControl package: switches the application between the light skin
// (Themes/SkinDefault.xaml) and the dark one (Themes/SkinDark.xaml). The skin merged into
// Application.Current.Resources is replaced, so DynamicResource references and later
// FindResource calls get the other brushes; an application that merged none gets one.
using System;
using System.Windows;

namespace HandyControl.Themes
{
    public enum ApplicationTheme
    {
        Light,
        Dark
    }

    public class ThemeManager
    {
        private const string SkinLight = "/Themes/SkinDefault.xaml";
        private const string SkinDark = "/Themes/SkinDark.xaml";

        private ApplicationTheme applicationTheme;

        public static ThemeManager Current { get; } = new ThemeManager();

        public ApplicationTheme ApplicationTheme
        {
            get
            {
                return applicationTheme;
            }

            set
            {
                applicationTheme = value;
                if (Application.Current != null)
                    ApplicaSkin(Application.Current.Resources, value == ApplicationTheme.Dark ? SkinDark : SkinLight);
            }
        }

        private static void ApplicaSkin(ResourceDictionary risorse, string skin)
        {
            if (!Sostituisci(risorse, skin))
                risorse.MergedDictionaries.Insert(0, NuovaSkin(skin));
        }

        private static ResourceDictionary NuovaSkin(string skin)
        {
            return new ResourceDictionary
            {
                Source = new Uri("pack://application:,,,/HandyControl;component" + skin, UriKind.Absolute)
            };
        }

        // Replaces the first merged skin found (depth first) with the new one. The same skin
        // again stays, so its brushes, which callers compare by reference, stay the same objects.
        private static bool Sostituisci(ResourceDictionary dizionario, string skin)
        {
            for (int i = 0; i < dizionario.MergedDictionaries.Count; i++)
            {
                ResourceDictionary figlio = dizionario.MergedDictionaries[i];
                if (IsSkin(figlio.Source))
                {
                    if (!figlio.Source.OriginalString.EndsWith(skin, StringComparison.OrdinalIgnoreCase))
                        dizionario.MergedDictionaries[i] = NuovaSkin(skin);
                    return true;
                }
                if (Sostituisci(figlio, skin))
                    return true;
            }
            return false;
        }

        private static bool IsSkin(Uri source)
        {
            if (source == null)
                return false;
            string s = source.OriginalString;
            return s.EndsWith(SkinLight, StringComparison.OrdinalIgnoreCase) || s.EndsWith(SkinDark, StringComparison.OrdinalIgnoreCase);
        }
    }
}
