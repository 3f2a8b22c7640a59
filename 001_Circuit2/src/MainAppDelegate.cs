using Foundation;

namespace Circuit2
{
    /// <summary>
    /// The app's one delegate for what it offers beyond the simulator library's catalogue: each
    /// property it declares is a chip or board source. It declares none.
    /// </summary>
    public class MainAppDelegate : NSObject
    {
        public static readonly MainAppDelegate SoleAppDelegate = new MainAppDelegate();
    }
}
