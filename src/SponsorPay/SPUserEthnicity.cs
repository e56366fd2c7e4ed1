/*
 * Ethnicity options with explicit int values from 0 to 8, with other as the last.
 */
namespace SponsorPay {
    public enum SPUserEthnicity : int {
        asian = 0,
        black = 1,
        hispanic = 2,
        indian = 3,
        middle_eastern = 4,
        native_american = 5,
        pacific_islander = 6,
        white = 7,
        other = 8
    }
}
