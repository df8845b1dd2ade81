/*
 * ZeroBeGone turns 0 into null and returns every other value unchanged, including null.
 */
namespace Fennotor.WorkPlan.WebSync.Extensions
{
    public static class NullableExtensions
    {
        public static int? ZeroBeGone(this int? value)
        {
            return value == 0 ? null : value;
        }
    }
}
