// Stand-in for the HandyControl package: the XAML namespace the suite's XAML declares
// (xmlns:hc="https://handyorg.github.io/handycontrol") and where the controls' default styles are.
using System.Windows;
using System.Windows.Markup;

[assembly: XmlnsDefinition("https://handyorg.github.io/handycontrol", "HandyControl.Controls")]
[assembly: XmlnsPrefix("https://handyorg.github.io/handycontrol", "hc")]
[assembly: ThemeInfo(ResourceDictionaryLocation.None, ResourceDictionaryLocation.SourceAssembly)]
