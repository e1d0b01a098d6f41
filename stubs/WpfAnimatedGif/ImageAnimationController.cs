// Stand-in for WpfAnimatedGif's ImageAnimationController (not served): 049's about box names only the type,
// to list the assembly it comes from.
namespace WpfAnimatedGif
{
    public class ImageAnimationController
    {
    }
}
