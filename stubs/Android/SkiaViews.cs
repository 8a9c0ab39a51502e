// Stand-in for SkiaSharp.Views.Android: the code only names the namespace.
namespace SkiaSharp.Views.Android
{
    internal class Placeholder
    {
    }
}
