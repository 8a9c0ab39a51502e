/*
 * Empty internal class in the entity namespace; it declares no members.
 */
namespace SharedCode.Entity
{
    internal class Common
    {
    }
}
