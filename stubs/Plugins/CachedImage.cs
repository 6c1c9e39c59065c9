// Stand-in for the FFImageLoading.Forms package (not served here): a cached image view, which
// with no renderer is a plain Xamarin.Forms Image holding its Source.
namespace FFImageLoading.Forms
{
    public class CachedImage : Xamarin.Forms.Image
    {
    }
}
