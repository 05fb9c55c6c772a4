/*
 * Keeps two static tables of the ASCII control characters 0 through 31 plus 127, with "NONE"
 * standing for the null character. One is a list of label and value pairs, where the value is the
 * decimal code as text; the other is a dictionary from the character itself to the same label. The
 * dictionary is filled once by the static constructor, while the list is built on the first call
 * to getSpecialCharacters. Both give the same label for each of the 33 codes, so an entry in one
 * can be matched to the other, e.g. "[LF]" with value "10" and key (char)10.
 */
using System.Collections.Generic;

namespace UI_Engine
{
    public class SpecialCharacter
    {
        /// <summary>
        /// Character to label; Add throws on a repeated key, so each code can appear only once.
        /// </summary>
        static readonly Dictionary<char, string> specialSymbols = new Dictionary<char, string>();
        /// <summary>
        /// Null until the first call to getSpecialCharacters, which builds it and then reuses it.
        /// </summary>
        private static List<SpecialCharacter> SpecialCharacters { get; set; }

        /// <summary>
        /// Leaves Value and Label null until they are set.
        /// </summary>
        public SpecialCharacter()
        {
        }

        public SpecialCharacter(string label, string value)
        {
            Value = value;
            Label = label;
        }

        /// <summary>
        /// Every call after the first returns the same list instance, so any change a caller makes
        /// to it is seen by all later callers.
        /// </summary>
        public static List<SpecialCharacter> getSpecialCharacters()
        {
            if(SpecialCharacters == null)
            {
                SpecialCharacters = new List<SpecialCharacter>
                {
                    new SpecialCharacter("NONE", "0"),
                    new SpecialCharacter("[SOH]", "1"),
                    new SpecialCharacter("[STX]", "2"),
                    new SpecialCharacter("[ETX]", "3"),
                    new SpecialCharacter("[EOT]", "4"),
                    new SpecialCharacter("[ENQ]", "5"),
                    new SpecialCharacter("[ACK]", "6"),
                    new SpecialCharacter("[BEL]", "7"),
                    new SpecialCharacter("[BS]", "8"),
                    new SpecialCharacter("[HT]", "9"),
                    new SpecialCharacter("[LF]", "10"),
                    new SpecialCharacter("[VT]", "11"),
                    new SpecialCharacter("[FF]", "12"),
                    new SpecialCharacter("[CR]", "13"),
                    new SpecialCharacter("[SO]", "14"),
                    new SpecialCharacter("[SI]", "15"),
                    new SpecialCharacter("[DLE]", "16"),
                    new SpecialCharacter("[DC1]", "17"),
                    new SpecialCharacter("[DC2]", "18"),
                    new SpecialCharacter("[DC3]", "19"),
                    new SpecialCharacter("[DC4]", "20"),
                    new SpecialCharacter("[NAK]", "21"),
                    new SpecialCharacter("[SYN]", "22"),
                    new SpecialCharacter("[ETB]", "23"),
                    new SpecialCharacter("[CAN]", "24"),
                    new SpecialCharacter("[EM]", "25"),
                    new SpecialCharacter("[SUB]", "26"),
                    new SpecialCharacter("[ESC]", "27"),
                    new SpecialCharacter("[FS]", "28"),
                    new SpecialCharacter("[GS]", "29"),
                    new SpecialCharacter("[RS]", "30"),
                    new SpecialCharacter("[US]", "31"),
                    new SpecialCharacter("[DEL]", "127")
                };
            }
            return SpecialCharacters;
        }


        /// <summary>
        /// Runs once before the type is first used, so getSpecialSymbols never returns an empty
        /// dictionary.
        /// </summary>
        static SpecialCharacter()
        {
            specialSymbols.Add('\0', "NONE");
            specialSymbols.Add((char)1, "[SOH]");
            specialSymbols.Add((char)2, "[STX]");
            specialSymbols.Add((char)3, "[ETX]");
            specialSymbols.Add((char)4, "[EOT]");
            specialSymbols.Add((char)5, "[ENQ]");
            specialSymbols.Add((char)6, "[ACK]");
            specialSymbols.Add((char)7, "[BEL]");
            specialSymbols.Add((char)8, "[BS]");
            specialSymbols.Add((char)9, "[HT]");
            specialSymbols.Add((char)10, "[LF]");
            specialSymbols.Add((char)11, "[VT]");
            specialSymbols.Add((char)12, "[FF]");
            specialSymbols.Add((char)13, "[CR]");
            specialSymbols.Add((char)14, "[SO]");
            specialSymbols.Add((char)15, "[SI]");
            specialSymbols.Add((char)16, "[DLE]");
            specialSymbols.Add((char)17, "[DC1]");
            specialSymbols.Add((char)18, "[DC2]");
            specialSymbols.Add((char)19, "[DC3]");
            specialSymbols.Add((char)20, "[DC4]");
            specialSymbols.Add((char)21, "[NAK]");
            specialSymbols.Add((char)22, "[SYN]");
            specialSymbols.Add((char)23, "[ETB]");
            specialSymbols.Add((char)24, "[CAN]");
            specialSymbols.Add((char)25, "[EM]");
            specialSymbols.Add((char)26, "[SUB]");
            specialSymbols.Add((char)27, "[ESC]");
            specialSymbols.Add((char)28, "[FS]");
            specialSymbols.Add((char)29, "[GS]");
            specialSymbols.Add((char)30, "[RS]");
            specialSymbols.Add((char)31, "[US]");
            specialSymbols.Add((char)127, "[DEL]");
        }

        /// <summary>
        /// Returns the shared dictionary itself, not a copy.
        /// </summary>
        public static Dictionary<char, string> getSpecialSymbols()
        {
            return specialSymbols;
        }
        /// <summary>
        /// Decimal character code as text, e.g. "127" for the [DEL] label.
        /// </summary>
        public string Value { get; set; }
        public string Label { get; set; }
    }
}
