/*
 * Declares ArrayHelper, a class that has no members.
 */
namespace RENLEREN.Common
{
    public class ArrayHelper
    {
    }
}
