/*
 * Holds a single constant, the name string that App prints.
 */
namespace Core
{
    public static class Util
    {
        public const string Name = "Core";
    }
}
