/*
 * A public class in the app's namespace with no members or behaviour of its own.
 */
using Foundation;
using Metal;
using UIKit;

namespace Circuit2
{
    public class DocumentThumbnail
    {
    }
}
