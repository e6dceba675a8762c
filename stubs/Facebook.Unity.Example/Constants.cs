// Stand-in for the Facebook SDK for Unity's example scripts: platform constants (off the device, not mobile).
namespace Facebook.Unity.Example
{
    public static class Constants
    {
        // Host hook: false off the device; a test may set it to reach the mobile-only buttons.
        public static bool IsMobile { get; set; }
    }
}
