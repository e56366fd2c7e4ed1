/*
 * Marital status options with explicit int values from 0 to 4.
 */
namespace SponsorPay {
    public enum SPUserMaritalStatus : int {
        single = 0,
        relationship = 1,
        married = 2,
        divorced = 3,
        engaged = 4
    }
}
