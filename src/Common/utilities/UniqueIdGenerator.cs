/*
 * Hands out increasing integers from a static counter shared by all callers, starting at 1.
 */
namespace Common.utilities
{
    public class UniqueIdGenerator
    {
        private static int lastIndex;
        public static int GetId()
        {
            lastIndex++;
            return lastIndex;
        }
    }
}
