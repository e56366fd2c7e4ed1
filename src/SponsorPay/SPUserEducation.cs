/*
 * Education levels with explicit int values, from other at 0 up to doctorate at 8.
 */
namespace SponsorPay {
    public enum SPUserEducation : int {
        other = 0,
        none = 1,
        high_school = 2,
        in_college = 3,
        some_college = 4,
        associates = 5,
        bachelors = 6,
        masters = 7,
        doctorate = 8
    }
}
