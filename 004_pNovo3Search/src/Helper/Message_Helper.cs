/*
 * Holds the messages for an expired copy, a missing or invalid time file, and an invalid or
 * expired licence as static strings, which are not readonly.
 */
namespace pNovo3_Search.Helper
{
    public class Message_Helper
    {
        public static string DATE_OVER = "This copy of pNovo3 has expired.";
        public static string DATE_FILE_NOT_EXIST = "The time file of pNovo3 is missing. Please install pNovo3 again.";
        public static string DATE_FILE_INVALID = "The time file of pNovo3 is invalid. Please install pNovo3 again.";
        public static string LICENSE_WRONG = "The licence of pNovo3 is invalid or has expired. Please apply for a licence with the machine code shown.";
    }
}
