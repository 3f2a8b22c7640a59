using UIKit;

namespace Circuit2
{
    public class Application
    {
        // This is the main entry point of the application.
        static void Main (string[] args)
        {
            // The stand-in UIKit plays iOS: it creates the AppDelegate and runs the main loop.
            UIApplication.Main (args, null, "AppDelegate");
        }
    }
}
