// Stands in for the atlas SDK's orientation helper: the stand-in's screen never turns, so a lock changes nothing.
namespace atlas
{
    public class OnlineLibsOrientationHelper
    {
        public enum Orientation
        {
            None,
            Portrait,
            Landscape,
        }

        public void LockOrientation(Orientation orientation)
        {
        }
    }
}
