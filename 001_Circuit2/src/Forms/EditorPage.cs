using UIKit;

namespace Circuit2.Forms
{
    public static class EditorPage
    {
        /// <summary>
        /// Tells the user the device ran out of memory.
        /// </summary>
        public static void ShowOutOfMemoryAlert()
        {
            var alert = UIAlertController.Create("Out of Memory", "The device ran out of memory.", UIAlertControllerStyle.Alert);
            alert.AddAction(UIAlertAction.Create("OK", UIAlertActionStyle.Default, null));
            UIApplication.SharedApplication.KeyWindow?.RootViewController?.PresentViewController(alert, true, null);
        }
    }
}
