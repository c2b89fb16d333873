/*
 * Declares an empty class with no fields or methods.
 */
namespace LuaFramework
{
    public class TestObjectClass
    {
    }
}
