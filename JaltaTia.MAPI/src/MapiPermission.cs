/*
 * Access choices; ReadOnly is zero, so it is this enum's default value.
 */
namespace JaltaTia.MAPI
{
    public enum MapiPermission : uint
    {
        Modify = 1,
        BestAccess = 16,
        ReadOnly = 0
    }
}
