/*
 * Owner kinds numbered from 1; the default value 0 matches no member.
 */
namespace RENLEREN.Common
{
    public enum OwnerType
    {
        Developer = 1,
        Company = 2,
    }
}
