/*
 * Default wait for a transfer, in seconds, used by Program when no valid timeout is given.
 */
namespace ObvaNex
{
    public class PublicConstants
    {
        public PublicConstants() { }
        public static readonly int DEFAULT_TIMEOUT = 300;
    }
}
