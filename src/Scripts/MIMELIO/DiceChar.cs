namespace MIMELIO
{
    /// <summary>
    /// Static utility class for describing dice and values.  If you need to add
    /// or change any symbols related to dice results, this is the place to do it
    /// </summary>
    public class DiceChar
    {
        /// <summary>
        /// Only -1, 0 and 1 have a symbol; every other value shows as '?'.
        /// </summary>
        public static char LookupRoll(int val)
        {

            if (val == -1)
            {
                return '\u229F';  //MINUS SYMBOL IN A SQUARE
            }
            else if (val == 0)
            {
                return '\u25FB';  //WHITE MEDIUM SQUARE
            }
            else if (val == 1)
            {
                return '\u229E';  //PLUS SYMBOL IN A SQUARE
            }
            else
            {
                return '?';
            }

        }

        public static char LookupCount(int val)
        {
            // Consecutive characters starting at 9855 for val 0, so val 1 gives 9856. There is no
            // range check, and the int-to-char cast wraps outside 0 to 65535.
            return (char)(9855 + val);
        }

    }
}
