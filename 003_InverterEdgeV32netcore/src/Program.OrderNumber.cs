/*
 * Turns a pair of numeric code strings into two display strings by table lookup: the first input
 * element selects a family label and the second selects a full order-number string. The one static
 * method keeps no state and reads nothing but its argument, so calls can come in any order, and
 * each call returns a newly allocated two-slot array that belongs to the caller. Both lookups are
 * exact, case-sensitive string matches written as switch statements. A code that is not listed
 * yields "-" in its slot instead of raising an error. The two slots are resolved independently, so
 * a known family code paired with an unknown order code still returns a usable label.
 */
using Dec;
namespace InverterEdgeV32netcore
{
    public partial class InverterEdgeV32
    {


        public partial class Program
        {
            /// <summary>
            /// Expects an array of at least two strings, with index 0 as the family code and index
            /// 1 as the order code; any further elements are never read. A null array throws
            /// NullReferenceException at the first switch. A one-element array throws
            /// IndexOutOfRangeException at the second switch, after slot 0 has been filled, so no
            /// partial result reaches the caller. Worked example: {"133", "5404"} returns the
            /// case-133 label in slot 0 and "6SL3210-1PB13-0ALX" in slot 1.
            /// </summary>
            public static string[] OrderNumber(string[] ordernumbervalue)
            {
                // Both slots start as null and are always overwritten, because each switch ends in
                // a default branch, so a call that returns normally never hands back a null slot.
                // A new array is allocated on every call, which means a caller can change the
                // result without affecting later lookups.
                string[] XKfinal = new string[2];
                // Matching compares the text exactly and does not parse it as a number. "100" hits
                // its case, but "0100", " 100" or "100.0" fall through to default. Callers that
                // hold these codes as integers must format them with no padding or separators
                // before calling.
                switch (ordernumbervalue[0])
                {
                    // Keys here run from 100 to 151 with gaps. A code inside a gap, such as 117 or
                    // 141, is not an error; it simply produces "-".
                    case "100":
                        XKfinal[0] = "SINAMICS S"; break;
                    case "112":
                        XKfinal[0] = "PM220 (SINAMICS G120)"; break;
                    case "113":
                        XKfinal[0] = "PM230 (SINAMICS G120)"; break;
                    case "114":
                        // Some labels carry slashes and a parenthesised part, and the slot
                        // receives this text verbatim. Any caller that splits, parses or compares
                        // labels must allow for those characters.
                        XKfinal[0] = "PM240 (SINAMICS G120/S120)"; break;
                    case "115":
                        XKfinal[0] = "PM250 (SINAMICS G120/S120)"; break;
                    case "116":
                        XKfinal[0] = "PM260 (SINAMICS G120)"; break;
                    case "118":
                        XKfinal[0] = "SINAMICS G120 Px"; break;
                    case "120":
                        XKfinal[0] = "PM340 (SINAMICS G120/S120)"; break;
                    case "130":
                        XKfinal[0] = "PM250D (SINAMICS G120D)"; break;
                    case "133":
                        XKfinal[0] = "SINAMICS G120C"; break;
                    case "140":
                        XKfinal[0] = "SINAMICS G120X/G120XA"; break;
                    case "142":
                        XKfinal[0] = "SINAMICS G115D"; break;
                    // Neighbouring keys do not share one label shape. Case 150 returns a short
                    // label with no parentheses, while case 151 returns one with a parenthesised
                    // suffix, so callers cannot infer the format of a label from its key.
                    case "150":
                        XKfinal[0] = "SINAMICS G"; break;
                    case "151":
                        XKfinal[0] = "PM330 (SINAMICS G120)"; break;
                    // Unknown family codes, the empty string and a null element all end up here. A
                    // switch on a null string matches no case label, so it goes to default rather
                    // than throwing.
                    default:
                        XKfinal[0] = "-"; break;
                }
                // This lookup does not depend on the first one. A family code and an order code
                // from unrelated groups are not checked against each other, and each slot is
                // filled only from its own table. This is also the line where a one-element input
                // array throws.
                switch (ordernumbervalue[1])
                {
                    // The order-code table is not in numeric order; entries are grouped by the
                    // shape of the string they return. C# rejects duplicate case labels at compile
                    // time, so each key maps to exactly one string. A new entry whose key clashes
                    // with an existing one therefore causes a build error, not a silent override.
                    case "10015":
                        XKfinal[1] = ("6SL3130-7TE21-6AXX"); break;
                    case "10016":
                        XKfinal[1] = ("6SL3130-7TE23-6AXX"); break;
                    case "10017":
                        XKfinal[1] = ("6SL3130-7TE25-5AXX"); break;
                    case "10018":
                        XKfinal[1] = ("6SL3130-7TE28-0AXX"); break;
                    case "10019":
                        XKfinal[1] = ("6SL3130-7TE31-2AXX"); break;
                    // Keys 16001 to 16011 run without gaps and return strings that share one
                    // prefix, differing only in the digits after the hyphen. Keys 16012 to 16019
                    // are not listed and return "-".
                    case "16001":
                        XKfinal[1] = ("6SL3330-7TE32-1AAX"); break;
                    case "16002":
                        XKfinal[1] = ("6SL3330-7TE32-6AAX"); break;
                    case "16003":
                        XKfinal[1] = ("6SL3330-7TE33-1AAX"); break;
                    case "16004":
                        XKfinal[1] = ("6SL3330-7TE33-8AAX"); break;
                    case "16005":
                        XKfinal[1] = ("6SL3330-7TE35-0AAX"); break;
                    case "16006":
                        XKfinal[1] = ("6SL3330-7TE36-1AAX"); break;
                    case "16007":
                        XKfinal[1] = ("6SL3330-7TE37-5AAX"); break;
                    case "16008":
                        XKfinal[1] = ("6SL3330-7TE38-4AAX"); break;
                    case "16009":
                        XKfinal[1] = ("6SL3330-7TE41-0AAX"); break;
                    case "16010":
                        XKfinal[1] = ("6SL3330-7TE41-2AAX"); break;
                    case "16011":
                        XKfinal[1] = ("6SL3330-7TE41-4AAX"); break;
                    // Keys 16213 to 16225 skip several values: 16214 to 16216, 16218, 16219, 16222
                    // and 16223 are absent. A table rebuilt by range arithmetic would not
                    // reproduce this switch; only the listed keys match.
                    case "16213":
                        XKfinal[1] = ("6SL3330-7TG31-4AAX"); break;
                    case "16217":
                        XKfinal[1] = ("6SL3330-7TG33-1AAX"); break;
                    case "16220":
                        XKfinal[1] = ("6SL3330-7TG35-8AAX"); break;
                    case "16221":
                        XKfinal[1] = ("6SL3330-7TG37-4AAX"); break;
                    case "16224":
                        XKfinal[1] = ("6SL3330-7TG41-0AAX"); break;
                    case "16225":
                        XKfinal[1] = ("6SL3330-7TG41-3AAX"); break;
                    // These four keys lie numerically between the 16011 and 16213 entries but
                    // appear after them in the source. A case's position in a switch has no effect
                    // on which one matches, so entries can be reordered for readability without
                    // changing results.
                    case "16020":
                        XKfinal[1] = ("6SL3330-7TH35-8AAX"); break;
                    case "16021":
                        XKfinal[1] = ("6SL3330-7TH37-4AAX"); break;
                    case "16024":
                        XKfinal[1] = ("6SL3330-7TH41-0AAX"); break;
                    case "16025":
                        XKfinal[1] = ("6SL3330-7TH41-3AAX"); break;
                    // Keys 17301 to 17309 form one unbroken block. Any other 173xx value falls
                    // through to "-".
                    case "17301":
                        XKfinal[1] = ("6SL3331-7TE35-6AAX"); break;
                    case "17302":
                        XKfinal[1] = ("6SL3331-7TE36-4AAX"); break;
                    case "17303":
                        XKfinal[1] = ("6SL3331-7TE37-5AAX"); break;
                    case "17304":
                        XKfinal[1] = ("6SL3331-7TE38-4AAX"); break;
                    case "17305":
                        XKfinal[1] = ("6SL3331-7TE38-8AAX"); break;
                    case "17306":
                        XKfinal[1] = ("6SL3331-7TE41-0AAX"); break;
                    case "17307":
                        XKfinal[1] = ("6SL3331-7TE41-2AAX"); break;
                    case "17308":
                        XKfinal[1] = ("6SL3331-7TE41-3AAX"); break;
                    case "17309":
                        XKfinal[1] = ("6SL3331-7TE41-4AAX"); break;
                    // The 100xx keys are spread over several places in this switch: 10001 to
                    // 10019, 10025 to 10027, 10030 to 10032, 10035, 10036, 10038, and 10041 to
                    // 10045. Finding out whether a 100xx key exists means searching the whole
                    // statement, not just this block.
                    case "10001":
                        XKfinal[1] = ("6SL3120-1TE13-0AXX"); break;
                    case "10002":
                        XKfinal[1] = ("6SL3120-1TE15-0AXX"); break;
                    case "10003":
                        XKfinal[1] = ("6SL3120-1TE21-0AXX"); break;
                    case "10004":
                        XKfinal[1] = ("6SL3120-1TE21-8AXX"); break;
                    // Keys 10041, 10044 and 10045 sit among the 100xx run according to their
                    // returned string, not their key value. Keys 10042 and 10043 appear further
                    // down, beside strings they nearly match.
                    case "10041":
                        XKfinal[1] = ("6SL3120-1TE21-8ACX"); break;
                    case "10044":
                        XKfinal[1] = ("6SL3120-1TE22-4ACX"); break;
                    case "10045":
                        XKfinal[1] = ("6SL3120-1TE22-4ADX"); break;
                    case "10005":
                        XKfinal[1] = ("6SL3120-1TE23-0AXX"); break;
                    case "10042":
                        XKfinal[1] = ("6SL3120-1TE23-0ADX"); break;
                    case "10006":
                        XKfinal[1] = ("6SL3120-1TE24-5AXX"); break;
                    case "10007":
                        XKfinal[1] = ("6SL3120-1TE26-0AXX"); break;
                    case "10008":
                        XKfinal[1] = ("6SL3120-1TE28-5AXX"); break;
                    case "10009":
                        XKfinal[1] = ("6SL3120-1TE31-3AXX"); break;
                    case "10010":
                        XKfinal[1] = ("6SL3120-1TE32-0AXX"); break;
                    // Keys 10011 to 10014 follow straight on from 10010. Key 10043 comes directly
                    // after 10014, and its string differs from the 10014 one only in ADX versus
                    // AXX.
                    case "10011":
                        XKfinal[1] = ("6SL3120-2TE13-0AXX"); break;
                    case "10012":
                        XKfinal[1] = ("6SL3120-2TE15-0AXX"); break;
                    case "10013":
                        XKfinal[1] = ("6SL3120-2TE21-0AXX"); break;
                    case "10014":
                        XKfinal[1] = ("6SL3120-2TE21-8AXX"); break;
                    case "10043":
                        XKfinal[1] = ("6SL3120-2TE21-8ADX"); break;
                    // From here the keys drop to four digits. Matching still uses the exact text,
                    // so "5404" matches but "05404" does not, even though both parse to the same
                    // integer.
                    case "5404":
                        XKfinal[1] = ("6SL3210-1PB13-0ALX"); break;
                    // The 54xx keys come in pairs ten apart. For example, 5404 gives a string
                    // ending in 0ALX and 5414 the same string ending in 0ULX. No key is computed
                    // from another, so every new variant needs its own explicit case.
                    case "5414":
                        XKfinal[1] = ("6SL3210-1PB13-0ULX"); break;
                    case "5405":
                        XKfinal[1] = ("6SL3210-1PB13-8ALX"); break;
                    case "5415":
                        XKfinal[1] = ("6SL3210-1PB13-8ULX"); break;
                    case "5406":
                        XKfinal[1] = ("6SL3210-1PB15-5ALX"); break;
                    case "5416":
                        XKfinal[1] = ("6SL3210-1PB15-5ULX"); break;
                    case "5407":
                        XKfinal[1] = ("6SL3210-1PB17-4ALX"); break;
                    case "5417":
                        XKfinal[1] = ("6SL3210-1PB17-4ULX"); break;
                    case "5408":
                        XKfinal[1] = ("6SL3210-1PB21-0ALX"); break;
                    case "5418":
                        XKfinal[1] = ("6SL3210-1PB21-0ULX"); break;
                    case "5409":
                        XKfinal[1] = ("6SL3210-1PB21-4ALX"); break;
                    case "5419":
                        XKfinal[1] = ("6SL3210-1PB21-4ULX"); break;
                    case "5410":
                        XKfinal[1] = ("6SL3210-1PB21-8ALX"); break;
                    case "5420":
                        XKfinal[1] = ("6SL3210-1PB21-8ULX"); break;
                    case "5411":
                        XKfinal[1] = ("6SL3210-1PC22-2ALX"); break;
                    case "5421":
                        XKfinal[1] = ("6SL3210-1PC22-2ULX"); break;
                    case "5412":
                        XKfinal[1] = ("6SL3210-1PC22-8ALX"); break;
                    case "5422":
                        XKfinal[1] = ("6SL3210-1PC22-8ULX"); break;
                    // Keys 6001 to 6008 map only to strings with the U letter and have no A-letter
                    // partners. The pairing seen in the 54xx block cannot be assumed to carry over
                    // to other blocks.
                    case "6001":
                        XKfinal[1] = ("6SL3210-1PC24-2ULX"); break;
                    case "6002":
                        XKfinal[1] = ("6SL3210-1PC25-4ULX"); break;
                    case "6003":
                        XKfinal[1] = ("6SL3210-1PC26-8ULX"); break;
                    case "6004":
                        XKfinal[1] = ("6SL3210-1PC28-0ULX"); break;
                    case "6005":
                        XKfinal[1] = ("6SL3210-1PC31-1ULX"); break;
                    case "6006":
                        XKfinal[1] = ("6SL3210-1PC31-3ULX"); break;
                    case "6007":
                        XKfinal[1] = ("6SL3210-1PC31-6ULX"); break;
                    case "6008":
                        XKfinal[1] = ("6SL3210-1PC31-8ULX"); break;
                    // In the 53xx block the gap between partner keys varies. 5331 pairs with 5346
                    // (15 apart), but 5337 pairs with 5365 (28 apart) and 5338 with 5381 (43
                    // apart). Partner keys therefore cannot be derived by adding a constant.
                    case "5331":
                        XKfinal[1] = ("6SL3210-1PE11-8ALX"); break;
                    case "5346":
                        XKfinal[1] = ("6SL3210-1PE11-8ULX"); break;
                    case "5332":
                        XKfinal[1] = ("6SL3210-1PE12-3ALX"); break;
                    case "5347":
                        XKfinal[1] = ("6SL3210-1PE12-3ULX"); break;
                    case "5333":
                        XKfinal[1] = ("6SL3210-1PE13-2ALX"); break;
                    case "5348":
                        XKfinal[1] = ("6SL3210-1PE13-2ULX"); break;
                    case "5334":
                        XKfinal[1] = ("6SL3210-1PE14-3ALX"); break;
                    case "5349":
                        XKfinal[1] = ("6SL3210-1PE14-3ULX"); break;
                    case "5335":
                        XKfinal[1] = ("6SL3210-1PE16-1ALX"); break;
                    case "5350":
                        XKfinal[1] = ("6SL3210-1PE16-1ULX"); break;
                    case "5336":
                        XKfinal[1] = ("6SL3210-1PE18-0ALX"); break;
                    case "5351":
                        XKfinal[1] = ("6SL3210-1PE18-0ULX"); break;
                    case "5337":
                        XKfinal[1] = ("6SL3210-1PE21-1ALX"); break;
                    case "5365":
                        XKfinal[1] = ("6SL3210-1PE21-1ULX"); break;
                    case "5338":
                        XKfinal[1] = ("6SL3210-1PE21-4ALX"); break;
                    case "5381":
                        XKfinal[1] = ("6SL3210-1PE21-4ULX"); break;
                    case "5339":
                        XKfinal[1] = ("6SL3210-1PE21-8ALX"); break;
                    case "5354":
                        XKfinal[1] = ("6SL3210-1PE21-8ULX"); break;
                    case "5340":
                        XKfinal[1] = ("6SL3210-1PE22-7ALX"); break;
                    case "5355":
                        XKfinal[1] = ("6SL3210-1PE22-7ULX"); break;
                    case "5341":
                        XKfinal[1] = ("6SL3210-1PE23-3ALX"); break;
                    case "5356":
                        XKfinal[1] = ("6SL3210-1PE23-3ULX"); break;
                    // Here the lower key gets the U letter: 6050 returns the A-letter string and
                    // 6030 the U-letter one, 20 apart. In the 54xx block it was the other way
                    // round, with the lower key returning the A letter.
                    case "6050":
                        XKfinal[1] = ("6SL3210-1PE23-8ALX"); break;
                    case "6030":
                        XKfinal[1] = ("6SL3210-1PE23-8ULX"); break;
                    case "6051":
                        XKfinal[1] = ("6SL3210-1PE24-5ALX"); break;
                    case "6031":
                        XKfinal[1] = ("6SL3210-1PE24-5ULX"); break;
                    case "6052":
                        XKfinal[1] = ("6SL3210-1PE26-0ALX"); break;
                    case "6032":
                        XKfinal[1] = ("6SL3210-1PE26-0ULX"); break;
                    case "6053":
                        XKfinal[1] = ("6SL3210-1PE27-5ALX"); break;
                    case "6033":
                        XKfinal[1] = ("6SL3210-1PE27-5ULX"); break;
                    case "6054":
                        XKfinal[1] = ("6SL3210-1PE28-8ALX"); break;
                    case "6034":
                        XKfinal[1] = ("6SL3210-1PE28-8ULX"); break;
                    case "6055":
                        XKfinal[1] = ("6SL3210-1PE31-1ALX"); break;
                    case "6035":
                        XKfinal[1] = ("6SL3210-1PE31-1ULX"); break;
                    case "6056":
                        XKfinal[1] = ("6SL3210-1PE31-5ALX"); break;
                    case "6036":
                        XKfinal[1] = ("6SL3210-1PE31-5ULX"); break;
                    case "6057":
                        XKfinal[1] = ("6SL3210-1PE31-8ALX"); break;
                    case "6037":
                        XKfinal[1] = ("6SL3210-1PE31-8ULX"); break;
                    case "6058":
                        XKfinal[1] = ("6SL3210-1PE32-1ALX"); break;
                    case "6038":
                        XKfinal[1] = ("6SL3210-1PE32-1ULX"); break;
                    case "6059":
                        XKfinal[1] = ("6SL3210-1PE32-5ALX"); break;
                    case "6039":
                        XKfinal[1] = ("6SL3210-1PE32-5ULX"); break;
                    case "6060":
                        XKfinal[1] = ("6SL3210-1PE33-0ALX"); break;
                    // Keys 6040 to 6042 return strings ending in CLX rather than ULX. Code that
                    // classifies results by the letter in that position meets three letters in
                    // this block, not two.
                    case "6040":
                        XKfinal[1] = ("6SL3210-1PE33-0CLX"); break;
                    case "6061":
                        XKfinal[1] = ("6SL3210-1PE33-7ALX"); break;
                    case "6041":
                        XKfinal[1] = ("6SL3210-1PE33-7CLX"); break;
                    case "6062":
                        XKfinal[1] = ("6SL3210-1PE34-8ALX"); break;
                    case "6042":
                        XKfinal[1] = ("6SL3210-1PE34-8CLX"); break;
                    // The pairings shift again below. 6117 to 6120 pair with 6113 to 6116 (4
                    // apart), while 6101 to 6112 pair with 6081 to 6092 (20 apart).
                    case "6117":
                        XKfinal[1] = ("6SL3210-1PH15-0ALX"); break;
                    case "6113":
                        XKfinal[1] = ("6SL3210-1PH15-0ULX"); break;
                    case "6118":
                        XKfinal[1] = ("6SL3210-1PH16-3ALX"); break;
                    case "6114":
                        XKfinal[1] = ("6SL3210-1PH16-3ULX"); break;
                    case "6119":
                        XKfinal[1] = ("6SL3210-1PH18-3ALX"); break;
                    case "6115":
                        XKfinal[1] = ("6SL3210-1PH18-3ULX"); break;
                    case "6120":
                        XKfinal[1] = ("6SL3210-1PH21-1ALX"); break;
                    case "6116":
                        XKfinal[1] = ("6SL3210-1PH21-1ULX"); break;
                    case "6101":
                        XKfinal[1] = ("6SL3210-1PH21-4ALX"); break;
                    case "6081":
                        XKfinal[1] = ("6SL3210-1PH21-4ULX"); break;
                    case "6102":
                        XKfinal[1] = ("6SL3210-1PH22-0ALX"); break;
                    case "6082":
                        XKfinal[1] = ("6SL3210-1PH22-0ULX"); break;
                    case "6103":
                        XKfinal[1] = ("6SL3210-1PH22-3ALX"); break;
                    case "6083":
                        XKfinal[1] = ("6SL3210-1PH22-3ULX"); break;
                    case "6104":
                        XKfinal[1] = ("6SL3210-1PH22-7ALX"); break;
                    case "6084":
                        XKfinal[1] = ("6SL3210-1PH22-7ULX"); break;
                    case "6105":
                        XKfinal[1] = ("6SL3210-1PH23-5ALX"); break;
                    case "6085":
                        XKfinal[1] = ("6SL3210-1PH23-5ULX"); break;
                    case "6106":
                        XKfinal[1] = ("6SL3210-1PH24-2ALX"); break;
                    case "6086":
                        XKfinal[1] = ("6SL3210-1PH24-2ULX"); break;
                    case "6107":
                        XKfinal[1] = ("6SL3210-1PH25-2ALX"); break;
                    case "6087":
                        XKfinal[1] = ("6SL3210-1PH25-2ULX"); break;
                    case "6108":
                        XKfinal[1] = ("6SL3210-1PH26-2ALX"); break;
                    case "6088":
                        XKfinal[1] = ("6SL3210-1PH26-2ULX"); break;
                    case "6109":
                        XKfinal[1] = ("6SL3210-1PH28-0ALX"); break;
                    case "6089":
                        XKfinal[1] = ("6SL3210-1PH28-0ULX"); break;
                    case "6110":
                        XKfinal[1] = ("6SL3210-1PH31-0ALX"); break;
                    case "6090":
                        XKfinal[1] = ("6SL3210-1PH31-0ULX"); break;
                    case "6111":
                        XKfinal[1] = ("6SL3210-1PH31-2ALX"); break;
                    case "6091":
                        XKfinal[1] = ("6SL3210-1PH31-2ULX"); break;
                    case "6112":
                        XKfinal[1] = ("6SL3210-1PH31-4ALX"); break;
                    case "6092":
                        XKfinal[1] = ("6SL3210-1PH31-4ULX"); break;
                    // Keys 6093 to 6095 continue the 60xx run, but they have no A-letter partner
                    // and end in CLX. Keys 6096 to 6100 are not listed and return "-".
                    case "6093":
                        XKfinal[1] = ("6SL3210-1PH31-7CLX"); break;
                    case "6094":
                        XKfinal[1] = ("6SL3210-1PH32-1CLX"); break;
                    case "6095":
                        XKfinal[1] = ("6SL3210-1PH32-5CLX"); break;
                    // Keys 5241 to 5243 and 5238 to 5240 come before 5200 to 5237 in the source.
                    // In these pairs the higher key returns the A-letter string: 5241 versus 5238,
                    // 3 apart.
                    case "5241":
                        XKfinal[1] = ("6SL3210-1SB11-0AXX"); break;
                    case "5238":
                        XKfinal[1] = ("6SL3210-1SB11-0UXX"); break;
                    case "5242":
                        XKfinal[1] = ("6SL3210-1SB12-3AXX"); break;
                    case "5239":
                        XKfinal[1] = ("6SL3210-1SB12-3UXX"); break;
                    case "5243":
                        XKfinal[1] = ("6SL3210-1SB14-0AXX"); break;
                    case "5240":
                        XKfinal[1] = ("6SL3210-1SB14-0UXX"); break;
                    // Between 5200 and 5237 the gap between A and U partners changes every few
                    // rows. 5205 and 5200 are 5 apart, 5213 and 5210 are 3 apart, and 5230 and
                    // 5228 are 2 apart, so each key has to be matched literally.
                    case "5205":
                        XKfinal[1] = ("6SL3210-1SE11-3AXX"); break;
                    case "5200":
                        XKfinal[1] = ("6SL3210-1SE11-3UXX"); break;
                    case "5206":
                        XKfinal[1] = ("6SL3210-1SE11-7AXX"); break;
                    case "5201":
                        XKfinal[1] = ("6SL3210-1SE11-7UXX"); break;
                    case "5207":
                        XKfinal[1] = ("6SL3210-1SE12-2AXX"); break;
                    case "5202":
                        XKfinal[1] = ("6SL3210-1SE12-2UXX"); break;
                    case "5208":
                        XKfinal[1] = ("6SL3210-1SE13-1AXX"); break;
                    case "5203":
                        XKfinal[1] = ("6SL3210-1SE13-1UXX"); break;
                    case "5209":
                        XKfinal[1] = ("6SL3210-1SE14-1AXX"); break;
                    case "5204":
                        XKfinal[1] = ("6SL3210-1SE14-1UXX"); break;
                    case "5213":
                        XKfinal[1] = ("6SL3210-1SE16-0AXX"); break;
                    case "5210":
                        XKfinal[1] = ("6SL3210-1SE16-0UXX"); break;
                    case "5214":
                        XKfinal[1] = ("6SL3210-1SE17-7AXX"); break;
                    case "5211":
                        XKfinal[1] = ("6SL3210-1SE17-7UXX"); break;
                    case "5215":
                        XKfinal[1] = ("6SL3210-1SE21-0AXX"); break;
                    case "5212":
                        XKfinal[1] = ("6SL3210-1SE21-0UXX"); break;
                    case "5219":
                        XKfinal[1] = ("6SL3210-1SE21-8AXX"); break;
                    case "5216":
                        XKfinal[1] = ("6SL3210-1SE21-8UXX"); break;
                    case "5220":
                        XKfinal[1] = ("6SL3210-1SE22-5AXX"); break;
                    case "5217":
                        XKfinal[1] = ("6SL3210-1SE22-5UXX"); break;
                    case "5221":
                        XKfinal[1] = ("6SL3210-1SE23-2AXX"); break;
                    case "5218":
                        XKfinal[1] = ("6SL3210-1SE23-2UXX"); break;
                    case "5225":
                        XKfinal[1] = ("6SL3210-1SE23-8AXX"); break;
                    case "5222":
                        XKfinal[1] = ("6SL3210-1SE23-8UXX"); break;
                    case "5226":
                        XKfinal[1] = ("6SL3210-1SE24-5AXX"); break;
                    case "5223":
                        XKfinal[1] = ("6SL3210-1SE24-5UXX"); break;
                    case "5227":
                        XKfinal[1] = ("6SL3210-1SE26-0AXX"); break;
                    case "5224":
                        XKfinal[1] = ("6SL3210-1SE26-0UXX"); break;
                    case "5230":
                        XKfinal[1] = ("6SL3210-1SE27-5AXX"); break;
                    case "5228":
                        XKfinal[1] = ("6SL3210-1SE27-5UXX"); break;
                    case "5231":
                        XKfinal[1] = ("6SL3210-1SE31-0AXX"); break;
                    case "5229":
                        XKfinal[1] = ("6SL3210-1SE31-0UXX"); break;
                    case "5235":
                        XKfinal[1] = ("6SL3210-1SE31-1AXX"); break;
                    case "5232":
                        XKfinal[1] = ("6SL3210-1SE31-1UXX"); break;
                    case "5236":
                        XKfinal[1] = ("6SL3210-1SE31-5AXX"); break;
                    case "5233":
                        XKfinal[1] = ("6SL3210-1SE31-5UXX"); break;
                    case "5237":
                        XKfinal[1] = ("6SL3210-1SE31-8AXX"); break;
                    case "5234":
                        XKfinal[1] = ("6SL3210-1SE31-8UXX"); break;
                    // Each 14xxx key maps to one distinct string, with no A/U pairs. Keys 14007 to
                    // 14015, 14017 and 14019 are not listed.
                    case "14001":
                        XKfinal[1] = ("6SL3310-1TE32-1AAX"); break;
                    case "14002":
                        XKfinal[1] = ("6SL3310-1TE32-6AAX"); break;
                    case "14003":
                        XKfinal[1] = ("6SL3310-1TE33-1AAX"); break;
                    case "14004":
                        XKfinal[1] = ("6SL3310-1TE33-8AAX"); break;
                    case "14005":
                        XKfinal[1] = ("6SL3310-1TE35-0AAX"); break;
                    case "14006":
                        XKfinal[1] = ("6SL3310-1TE37-5AAX"); break;
                    case "14016":
                        XKfinal[1] = ("6SL3310-1TG32-6AAX"); break;
                    case "14018":
                        XKfinal[1] = ("6SL3310-1TG34-1AAX"); break;
                    case "14020":
                        XKfinal[1] = ("6SL3310-1TG35-8AAX"); break;
                    case "14501":
                        XKfinal[1] = ("6SL3320-1TE32-1AXX"); break;
                    case "14502":
                        XKfinal[1] = ("6SL3320-1TE32-6AXX"); break;
                    case "14503":
                        XKfinal[1] = ("6SL3320-1TE33-1AXX"); break;
                    case "14504":
                        XKfinal[1] = ("6SL3320-1TE33-8AXX"); break;
                    case "14505":
                        XKfinal[1] = ("6SL3320-1TE35-0AXX"); break;
                    case "14506":
                        XKfinal[1] = ("6SL3320-1TE36-1AXX"); break;
                    case "14507":
                        XKfinal[1] = ("6SL3320-1TE37-5AXX"); break;
                    case "14508":
                        XKfinal[1] = ("6SL3320-1TE38-4AXX"); break;
                    case "14509":
                        XKfinal[1] = ("6SL3320-1TE41-0AXX"); break;
                    case "14510":
                        XKfinal[1] = ("6SL3320-1TE41-2AXX"); break;
                    case "14511":
                        XKfinal[1] = ("6SL3320-1TE41-4AXX"); break;
                    // Key 14530 is numerically far from 14501 to 14511 but sits beside 14511. Its
                    // string differs from that entry only in ASX versus AXX.
                    case "14530":
                        XKfinal[1] = ("6SL3320-1TE41-4ASX"); break;
                    // Keys 14712 to 14728 form one unbroken run of 17 entries.
                    case "14712":
                        XKfinal[1] = ("6SL3320-1TG28-5AXX"); break;
                    case "14713":
                        XKfinal[1] = ("6SL3320-1TG31-0AXX"); break;
                    case "14714":
                        XKfinal[1] = ("6SL3320-1TG31-2AXX"); break;
                    case "14715":
                        XKfinal[1] = ("6SL3320-1TG31-5AXX"); break;
                    case "14716":
                        XKfinal[1] = ("6SL3320-1TG31-8AXX"); break;
                    case "14717":
                        XKfinal[1] = ("6SL3320-1TG32-2AXX"); break;
                    case "14718":
                        XKfinal[1] = ("6SL3320-1TG32-6AXX"); break;
                    case "14719":
                        XKfinal[1] = ("6SL3320-1TG33-3AXX"); break;
                    case "14720":
                        XKfinal[1] = ("6SL3320-1TG34-1AXX"); break;
                    case "14721":
                        XKfinal[1] = ("6SL3320-1TG34-7AXX"); break;
                    case "14722":
                        XKfinal[1] = ("6SL3320-1TG35-8AXX"); break;
                    case "14723":
                        XKfinal[1] = ("6SL3320-1TG37-4AXX"); break;
                    case "14724":
                        XKfinal[1] = ("6SL3320-1TG38-1AXX"); break;
                    case "14725":
                        XKfinal[1] = ("6SL3320-1TG38-8AXX"); break;
                    case "14726":
                        XKfinal[1] = ("6SL3320-1TG41-0AXX"); break;
                    case "14727":
                        XKfinal[1] = ("6SL3320-1TG41-3AXX"); break;
                    case "14728":
                        XKfinal[1] = ("6SL3320-1TG41-5AXX"); break;
                    // Keys 14512 to 14527 continue the 145xx run after the 147xx block. Keys 14528
                    // and 14529 are not listed, so among 145xx keys above 14527 only 14530
                    // matches.
                    case "14512":
                        XKfinal[1] = ("6SL3320-1TH28-5AXX"); break;
                    case "14513":
                        XKfinal[1] = ("6SL3320-1TH31-0AXX"); break;
                    case "14514":
                        XKfinal[1] = ("6SL3320-1TH31-2AXX"); break;
                    case "14515":
                        XKfinal[1] = ("6SL3320-1TH31-5AXX"); break;
                    case "14516":
                        XKfinal[1] = ("6SL3320-1TH31-8AXX"); break;
                    case "14517":
                        XKfinal[1] = ("6SL3320-1TH32-2AXX"); break;
                    case "14518":
                        XKfinal[1] = ("6SL3320-1TH32-6AXX"); break;
                    case "14519":
                        XKfinal[1] = ("6SL3320-1TH33-3AXX"); break;
                    case "14520":
                        XKfinal[1] = ("6SL3320-1TH34-1AXX"); break;
                    case "14521":
                        XKfinal[1] = ("6SL3320-1TH34-7AXX"); break;
                    case "14522":
                        XKfinal[1] = ("6SL3320-1TH35-8AXX"); break;
                    case "14523":
                        XKfinal[1] = ("6SL3320-1TH37-4AXX"); break;
                    case "14524":
                        XKfinal[1] = ("6SL3320-1TH38-1AXX"); break;
                    case "14525":
                        XKfinal[1] = ("6SL3320-1TH38-8AXX"); break;
                    case "14526":
                        XKfinal[1] = ("6SL3320-1TH41-0AXX"); break;
                    case "14527":
                        XKfinal[1] = ("6SL3320-1TH41-3AXX"); break;
                    // Keys 17201 to 17209 run without gaps. Any higher 172xx value returns "-".
                    case "17201":
                        XKfinal[1] = ("6SL3321-1TE36-6AXX"); break;
                    case "17202":
                        XKfinal[1] = ("6SL3321-1TE37-4AXX"); break;
                    case "17203":
                        XKfinal[1] = ("6SL3321-1TE38-1AXX"); break;
                    case "17204":
                        XKfinal[1] = ("6SL3321-1TE38-8AXX"); break;
                    case "17205":
                        XKfinal[1] = ("6SL3321-1TE41-0AXX"); break;
                    case "17206":
                        XKfinal[1] = ("6SL3321-1TE41-1AXX"); break;
                    case "17207":
                        XKfinal[1] = ("6SL3321-1TE41-2AXX"); break;
                    case "17208":
                        XKfinal[1] = ("6SL3321-1TE41-3AXX"); break;
                    case "17209":
                        XKfinal[1] = ("6SL3321-1TE41-5AXX"); break;
                    // The 103xx keys are split: 10301 to 10304, then 10310 to 10312, with 10305 to
                    // 10309 missing. Key 10325 appears on its own further down.
                    case "10301":
                        XKfinal[1] = ("6SL3420-1TE13-0AXX"); break;
                    case "10302":
                        XKfinal[1] = ("6SL3420-1TE15-0AXX"); break;
                    case "10303":
                        XKfinal[1] = ("6SL3420-1TE21-0AXX"); break;
                    case "10304":
                        XKfinal[1] = ("6SL3420-1TE21-8AXX"); break;
                    case "10310":
                        XKfinal[1] = ("6SL3420-2TE11-7AXX"); break;
                    case "10311":
                        XKfinal[1] = ("6SL3420-2TE13-0AXX"); break;
                    case "10312":
                        XKfinal[1] = ("6SL3420-2TE15-0AXX"); break;
                    // Keys 10035, 10036 and 10038 return strings with the 6SL3130-1TE prefix. Key
                    // 10037 is not listed, so it returns "-" even though both its neighbours
                    // match.
                    case "10035":
                        XKfinal[1] = ("6SL3130-1TE22-0AXX"); break;
                    case "10036":
                        XKfinal[1] = ("6SL3130-1TE24-0AXX"); break;
                    case "10038":
                        XKfinal[1] = ("6SL3130-1TE31-0AXX"); break;
                    // Keys 18001 to 18005 and 18011 to 18015 each run without gaps, and 18501 and
                    // 18511 appear right after each run. Keys 18006 to 18010 are absent.
                    case "18001":
                        XKfinal[1] = ("6SL3330-1TE34-2AXX"); break;
                    case "18002":
                        XKfinal[1] = ("6SL3330-1TE35-3AXX"); break;
                    case "18003":
                        XKfinal[1] = ("6SL3330-1TE38-2AXX"); break;
                    case "18004":
                        XKfinal[1] = ("6SL3330-1TE41-2AXX"); break;
                    case "18005":
                        XKfinal[1] = ("6SL3330-1TE41-5AXX"); break;
                    case "18501":
                        XKfinal[1] = ("6SL3330-1TE41-8AAX"); break;
                    case "18011":
                        XKfinal[1] = ("6SL3330-1TG33-0AAX"); break;
                    case "18012":
                        XKfinal[1] = ("6SL3330-1TG34-3AAX"); break;
                    case "18013":
                        XKfinal[1] = ("6SL3330-1TG36-8AAX"); break;
                    case "18014":
                        XKfinal[1] = ("6SL3330-1TG41-1AAX"); break;
                    case "18015":
                        XKfinal[1] = ("6SL3330-1TG41-4AAX"); break;
                    case "18511":
                        XKfinal[1] = ("6SL3330-1TG41-8AAX"); break;
                    // Keys 10025 to 10027 are another separate piece of the 100xx range. Keys
                    // 10028 and 10029 fall through to default.
                    case "10025":
                        XKfinal[1] = ("6SL3130-6TE21-6AAX"); break;
                    case "10026":
                        XKfinal[1] = ("6SL3130-6TE23-6AAX"); break;
                    case "10027":
                        XKfinal[1] = ("6SL3130-6TE25-5AAX"); break;
                    // The listed 170xx keys are 17003 to 17007, 17012, and 17014 to 17017. Keys
                    // 17001, 17002, 17008 to 17011 and 17013 return "-".
                    case "17003":
                        XKfinal[1] = ("6SL3330-6TE35-5AAX"); break;
                    case "17004":
                        XKfinal[1] = ("6SL3330-6TE37-3AAX"); break;
                    case "17005":
                        XKfinal[1] = ("6SL3330-6TE41-1AAX"); break;
                    case "17006":
                        XKfinal[1] = ("6SL3330-6TE41-3AAX"); break;
                    case "17007":
                        XKfinal[1] = ("6SL3330-6TE41-7AAX"); break;
                    case "17012":
                        XKfinal[1] = ("6SL3330-6TG32-4AAX"); break;
                    case "17014":
                        XKfinal[1] = ("6SL3330-6TG35-5AAX"); break;
                    case "17015":
                        XKfinal[1] = ("6SL3330-6TG38-8AAX"); break;
                    case "17016":
                        XKfinal[1] = ("6SL3330-6TG41-2AAX"); break;
                    case "17017":
                        XKfinal[1] = ("6SL3330-6TG41-7AAX"); break;

                    // Key 10325 is the only 1032x entry. It is also the only case whose string
                    // uses the 6SL3430 prefix.
                    case "10325":
                        XKfinal[1] = ("6SL3430-6TE21-6AXX"); break;

                    // Key 10031 comes before 10030 in the source, which has no effect on matching.
                    // These three keys are the only ones that return strings with the 6SL5130
                    // prefix.
                    case "10031":
                        XKfinal[1] = ("6SL5130-6UE21-6ADX"); break;


                    case "10030":
                        XKfinal[1] = ("6SL5130-6UE22-4ACX"); break;

                    case "10032":
                        XKfinal[1] = ("6SL5130-6UE22-4ADX"); break;

                    // The 56xx and 57xx keys return strings that end in a digit rather than X; for
                    // example, 5631 yields "6SL3210-1KE11-8AF1". Callers must not assume the last
                    // character of a result is X.
                    case "5631":
                        XKfinal[1] = ("6SL3210-1KE11-8AF1"); break;
                    // Keys 5631 and 5671, 40 apart, return strings that differ only in the final
                    // digit, 1 versus 2. Keys 5646 and 5681, 35 apart, do the same for the
                    // U-letter forms. So each size up to the 5635/5675/5650/5685 group is covered
                    // by four keys.
                    case "5671":
                        XKfinal[1] = ("6SL3210-1KE11-8AF2"); break;
                    case "5646":
                        XKfinal[1] = ("6SL3210-1KE11-8UF1"); break;
                    case "5681":
                        XKfinal[1] = ("6SL3210-1KE11-8UF2"); break;
                    case "5632":
                        XKfinal[1] = ("6SL3210-1KE12-3AF1"); break;
                    case "5672":
                        XKfinal[1] = ("6SL3210-1KE12-3AF2"); break;
                    case "5647":
                        XKfinal[1] = ("6SL3210-1KE12-3UF1"); break;
                    case "5682":
                        XKfinal[1] = ("6SL3210-1KE12-3UF2"); break;
                    case "5633":
                        XKfinal[1] = ("6SL3210-1KE13-2AF1"); break;
                    case "5673":
                        XKfinal[1] = ("6SL3210-1KE13-2AF2"); break;
                    case "5648":
                        XKfinal[1] = ("6SL3210-1KE13-2UF1"); break;
                    case "5683":
                        XKfinal[1] = ("6SL3210-1KE13-2UF2"); break;
                    case "5634":
                        XKfinal[1] = ("6SL3210-1KE14-3AF1"); break;
                    case "5674":
                        XKfinal[1] = ("6SL3210-1KE14-3AF2"); break;
                    case "5649":
                        XKfinal[1] = ("6SL3210-1KE14-3UF1"); break;
                    case "5684":
                        XKfinal[1] = ("6SL3210-1KE14-3UF2"); break;
                    case "5635":
                        XKfinal[1] = ("6SL3210-1KE15-8AF1"); break;
                    case "5675":
                        XKfinal[1] = ("6SL3210-1KE15-8AF2"); break;
                    case "5650":
                        XKfinal[1] = ("6SL3210-1KE15-8UF1"); break;
                    case "5685":
                        XKfinal[1] = ("6SL3210-1KE15-8UF2"); break;
                    // From 5636 onward only the forms ending in F1 are listed, in pairs 15 apart,
                    // such as 5636 and 5651, or 5642 and 5657.
                    case "5636":
                        XKfinal[1] = ("6SL3210-1KE17-5AF1"); break;
                    case "5651":
                        XKfinal[1] = ("6SL3210-1KE17-5UF1"); break;
                    case "5637":
                        XKfinal[1] = ("6SL3210-1KE18-8AF1"); break;
                    case "5652":
                        XKfinal[1] = ("6SL3210-1KE18-8UF1"); break;
                    case "5638":
                        XKfinal[1] = ("6SL3210-1KE21-3AF1"); break;
                    case "5653":
                        XKfinal[1] = ("6SL3210-1KE21-3UF1"); break;
                    case "5639":
                        XKfinal[1] = ("6SL3210-1KE21-7AF1"); break;
                    case "5654":
                        XKfinal[1] = ("6SL3210-1KE21-7UF1"); break;
                    case "5640":
                        XKfinal[1] = ("6SL3210-1KE22-6AF1"); break;
                    case "5655":
                        XKfinal[1] = ("6SL3210-1KE22-6UF1"); break;
                    case "5641":
                        XKfinal[1] = ("6SL3210-1KE23-2AF1"); break;
                    case "5656":
                        XKfinal[1] = ("6SL3210-1KE23-2UF1"); break;
                    case "5642":
                        XKfinal[1] = ("6SL3210-1KE23-8AF1"); break;
                    case "5657":
                        XKfinal[1] = ("6SL3210-1KE23-8UF1"); break;
                    // The 57xx keys reverse the order: 5714 returns the A-letter string and 5700
                    // the U-letter one, 14 apart. The pattern continues up to 5722 and 5708.
                    case "5714":
                        XKfinal[1] = ("6SL3210-1KE24-4AF1"); break;
                    case "5700":
                        XKfinal[1] = ("6SL3210-1KE24-4UF1"); break;
                    case "5715":
                        XKfinal[1] = ("6SL3210-1KE26-0AF1"); break;
                    case "5701":
                        XKfinal[1] = ("6SL3210-1KE26-0UF1"); break;
                    case "5716":
                        XKfinal[1] = ("6SL3210-1KE27-0AF1"); break;
                    case "5702":
                        XKfinal[1] = ("6SL3210-1KE27-0UF1"); break;
                    case "5717":
                        XKfinal[1] = ("6SL3210-1KE28-4AF1"); break;
                    case "5703":
                        XKfinal[1] = ("6SL3210-1KE28-4UF1"); break;
                    case "5718":
                        XKfinal[1] = ("6SL3210-1KE31-1AF1"); break;
                    case "5704":
                        XKfinal[1] = ("6SL3210-1KE31-1UF1"); break;
                    case "5719":
                        XKfinal[1] = ("6SL3210-1KE31-4AF1"); break;
                    case "5705":
                        XKfinal[1] = ("6SL3210-1KE31-4UF1"); break;
                    case "5720":
                        XKfinal[1] = ("6SL3210-1KE31-7AF1"); break;
                    case "5706":
                        XKfinal[1] = ("6SL3210-1KE31-7UF1"); break;
                    case "5721":
                        XKfinal[1] = ("6SL3210-1KE32-1AF1"); break;
                    case "5707":
                        XKfinal[1] = ("6SL3210-1KE32-1UF1"); break;
                    case "5722":
                        XKfinal[1] = ("6SL3210-1KE32-4AF1"); break;
                    case "5708":
                        XKfinal[1] = ("6SL3210-1KE32-4UF1"); break;
                    // Any unlisted order code ends here. That includes an empty string, a null
                    // element and a code with surrounding spaces. The result therefore cannot tell
                    // a caller whether the code was unknown or absent.
                    default:
                        XKfinal[1] = "-"; break;
                }
                // Unknown codes are signalled only by the "-" value. A caller that must reject
                // unknown inputs has to compare each slot with "-" itself, because nothing is
                // thrown for them.
                return XKfinal;

            }
        }
    }
}
