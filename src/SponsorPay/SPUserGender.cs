/*
 * Gender options with explicit values: male 0, female 1 and other 2.
 */
namespace SponsorPay {
    public enum SPUserGender : int {
        male = 0,
        female = 1,
        other = 2
    }
}
