// Stand-in for the HandyControl package: the resource keys the code asks for by name
// (the styles are in Themes/Theme.xaml).
namespace HandyControl.Tools
{
    public class ResourceToken
    {
        public const string LabelSuccess = "LabelSuccess";

        public const string LabelDanger = "LabelDanger";
    }
}
