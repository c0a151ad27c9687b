/*
 * Holds a span as an int Location and an int Length.
 */
namespace brireBex.Field_Controllers
{
    public struct NORSANEXRange
    {
        public int Location;
        public int Length;
    }
}
