/*
 * User connection types, with wifi as 0 and three_g as 1.
 */
namespace SponsorPay {
    public enum SPUserConnection : int {
        wifi = 0,
        three_g = 1
    }
}
