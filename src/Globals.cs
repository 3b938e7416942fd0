/*
 * An empty static class that declares no members.
 */
namespace EvvoDex
{
    public static class Globals
    {
    }
}
