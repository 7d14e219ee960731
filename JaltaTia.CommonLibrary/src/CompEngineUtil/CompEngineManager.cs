/*
 * Declares an empty public class with no members or behavior.
 */
namespace JaltaTia.CommonLibrary.CompEngineUtil
{
    public class CompEngineManager
    {
    }
}
