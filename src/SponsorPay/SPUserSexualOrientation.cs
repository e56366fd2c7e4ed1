/*
 * Orientation options with explicit int values, where unknown is 3, the last.
 */
namespace SponsorPay {
    public enum SPUserSexualOrientation : int {
        straight = 0,
        bisexual = 1,
        gay = 2,
        unknown = 3
    }
}
