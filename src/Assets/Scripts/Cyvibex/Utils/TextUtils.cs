/*
 * Gathers character tables and string transforms for lesson texts. The read-only char arrays back
 * the classifier predicates for spaces, punctuation, apostrophes and dashes, and those predicates
 * drive the filters that drop or dedupe letters. Nothing is mutated after the type loads. Only the
 * keyboard lookup reads the app language from Settings, and only Shuffle draws from
 * UnityEngine.Random, so seeding that generator repeats its output; Alphabetize also depends on
 * the current culture.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using System.Text.RegularExpressions;
using Cyvibex.Common;
using SimpleJSON;
using Random = UnityEngine.Random;

namespace Cyvibex.Utils {
    // Text helpers: the special characters the lessons' texts use, their classes, and string transformations.
    public static class TextUtils {
        public const char spaceChar = ' ';
        public const char spaceNewLine = '\n';
        public const char newLineNS = '\u2028';            // line separator: a line break kept inside one text item
        /// <summary>
        /// Holds the same char as noBreakSpace, and the hair-space and soft-hyphen pairs below are
        /// alike, so either name of a pair matches the same text.
        /// </summary>
        public const char spaceNoBreake = '\u00A0';
        public const char noBreakSpace = '\u00A0';
        public const char spaceHair = '\u200A';
        public const char hairSpaceChar = '\u200A';
        public const char hyphen = '\u2010';
        public const char hyphenMinus = '-';
        public const char hyphenSoft = '\u00AD';
        public const char charSoftHyphen = '\u00AD';
        public const char hyphenNonBreaking = '\u2011';
        public const char dashEn = '\u2013';
        public const char dashEm = '\u2014';
        public const char ellipsisHorizontal = '\u2026';
        public const char dotMiddle = '\u00B7';
        public const char quotationRightSinglePaw = '\u2019';
        public const char apostropheModLetter = '\u02BC';
        public const char quotationLeftAngle = '\u00AB';
        public const char quotationRightAngle = '\u00BB';
        public const char superscriptMinus = '\u207B';
        public const char superscriptColon = '\uA789';

        /// <summary>
        /// GetLongestWordFromString splits words on exactly these chars, and IsSpaceMark adds them
        /// to whatever char.IsWhiteSpace already accepts.
        /// </summary>
        public static readonly char[] spaceChars = { spaceChar, spaceNewLine, newLineNS, spaceNoBreake, spaceHair, '\t', '\r', '\u2009', '\u202F', '\u3000' };
        /// <summary>
        /// Apostrophes count as part of a word: IsPunctuationMark excludes them from its
        /// char.IsPunctuation test, so "don't" is not split or stripped at the apostrophe.
        /// </summary>
        public static readonly char[] apostrophesChars = { '\'', quotationRightSinglePaw, apostropheModLetter, '\u2018', '`', '\u00B4', '\u02B9' };
        /// <summary>
        /// IsDashMark tests this set; IsHyphenDashMark is narrower and leaves out the em dash,
        /// U+2012 and U+2015.
        /// </summary>
        public static readonly char[] dashesChars = { hyphenMinus, hyphen, hyphenNonBreaking, dashEn, dashEm, '\u2012', '\u2015', '\u2212' };
        /// <summary>
        /// The dashes are listed here too, so IsPunctuationMark is true for a hyphen-minus and
        /// RemovePunctuationMark drops it.
        /// </summary>
        public static readonly char[] punctuationMarks = {
            '.', ',', ';', ':', '!', '?', '"', '(', ')', '[', ']', '{', '}', '/', '\\', '*',
            ellipsisHorizontal, quotationLeftAngle, quotationRightAngle, '\u201C', '\u201D', '\u201E',
            '\u00BF', '\u00A1', '\u0964', '\u0965', '\u061F', '\u060C', '\u3002', '\uFF0C', '\uFF01', '\uFF1F', '\uFF1A', '\uFF1B', '\u3001',
            hyphenMinus, hyphen, hyphenNonBreaking, dashEn, dashEm
        };

        /// <summary>
        /// Index equals digit value, which ToSuperscriptDigit relies on, so the order must stay 0
        /// to 9.
        /// </summary>
        static readonly char[] superscriptDigits = { '\u2070', '\u00B9', '\u00B2', '\u00B3', '\u2074', '\u2075', '\u2076', '\u2077', '\u2078', '\u2079' };

        // keyboard rows (upper case, '\b' = backspace key) of the languages that have their own layout
        static readonly Dictionary<string, string> keyboardLetters = new Dictionary<string, string> {
            { "en", "QWERTYUIOP\nASDFGHJKL\b\nZXCVBNM" },
            { "ru", "ЙЦУКЕНГШЩЗХЪ\nФЫВАПРОЛДЖЭ\b\nЯЧСМИТЬБЮЁ" },
            { "uk", "ЙЦУКЕНГШЩЗХЇ\nФІВАПРОЛДЖЄ\b\nЯЧСМИТЬБЮҐ" },
            { "de", "QWERTZUIOPÜ\nASDFGHJKLÖÄ\b\nYXCVBNMß" },
            { "fr", "AZERTYUIOP\nQSDFGHJKLM\b\nWXCVBNÉÈÀÇ" },
            { "es", "QWERTYUIOP\nASDFGHJKLÑ\b\nZXCVBNMÁÉÍÓÚ" },
        };

        // a group of chars that shows as one letter (a letter with its combining marks), at [firstIdx..lastIdx] of the word
        public class LangLetterSymbol {
            public string value;
            public int firstIdx;
            /// <summary>
            /// Inclusive: a one-char letter has lastIdx equal to firstIdx.
            /// </summary>
            public int lastIdx;
        }

        // text from the lessons' JSON or the app texts, ready to show: escaped line breaks and entities resolved,
        // "--" as a dash, no space left before the punctuation that is glued to a word (a no-break space in French)
        public static string PreprocessText(this string text, string language = "") {
            // Null and empty input both give an empty string, so callers always get a non-null
            // result.
            if (string.IsNullOrEmpty(text)) {
                return string.Empty;
            }
            var sb = new StringBuilder(text);
            // "\r\n" is replaced first so a Windows break becomes a single '\n'; the two-char
            // sequences backslash-n and backslash-t, as they come from escaped JSON, become a real
            // break and a plain space.
            sb.Replace("\r\n", "\n").Replace("\\n", "\n").Replace("\\t", " ");
            sb.Replace("&nbsp;", noBreakSpace.ToString()).Replace("&shy;", hyphenSoft.ToString()).Replace("&hairsp;", hairSpaceChar.ToString());
            sb.Replace("&laquo;", quotationLeftAngle.ToString()).Replace("&raquo;", quotationRightAngle.ToString());
            sb.Replace("&mdash;", dashEm.ToString()).Replace("&ndash;", dashEn.ToString()).Replace("&hellip;", ellipsisHorizontal.ToString());
            // " -- " cannot contain " - ", so the two replacements do not interfere. A spaced
            // hyphen is glued to the word before it, e.g. "a - b" becomes "a", no-break space, en
            // dash, " b", so the dash never starts a line.
            sb.Replace(" -- ", " " + dashEm + " ").Replace(" - ", noBreakSpace + dashEn.ToString() + " ");
            string result = sb.ToString();
            // Only the exact code "fr" triggers this, and only an ordinary space is swapped: "Oui
            // !" becomes "Oui", no-break space, "!", and the same holds after an opening
            // guillemet.
            if (language == "fr") {
                result = Regex.Replace(result, @" ([:;!?\u00BB])", noBreakSpace + "$1");
                result = Regex.Replace(result, @"(\u00AB) ", "$1" + noBreakSpace);
            }
            return result;
        }

        public static string Truncate(this string text, int maxLength) {
            // Null, negative maxLength and short text all return the input unchanged instead of
            // throwing.
            if (string.IsNullOrEmpty(text) || maxLength < 0 || text.Length <= maxLength) {
                return text;
            }
            return text.Substring(0, maxLength);
        }

        // a string short enough for a log line or an event parameter
        public static string Truncate4Log(this string text, int maxLength = 300) {
            // Null becomes the literal "NULL" so the log line shows it.
            if (text == null) {
                return "NULL";
            }
            if (text.Length <= maxLength) {
                return text;
            }
            // A 500-char text with the default limit gives its first 300 chars plus an ellipsis
            // and "(500)", so the result is longer than maxLength by that suffix.
            return text.Substring(0, maxLength) + ellipsisHorizontal + "(" + text.Length + ")";
        }

        // an error message with its variable parts (numbers, paths, quoted values) taken out, to group alike errors
        public static string MinifyText(string text) {
            if (string.IsNullOrEmpty(text)) {
                return string.Empty;
            }
            string s = text;
            int nl = s.IndexOf('\n');
            // Only the first line is kept; when the text starts with a newline (nl is 0) the whole
            // text stays and the whitespace step below joins its lines.
            if (nl > 0) {
                s = s.Substring(0, nl);
            }
            // Quotes, then paths, then digits: quoted values and paths vanish whole before their
            // digits could become '#'. Trace: Error 404 at /api/v2/users "bob" becomes Error 404
            // at /api/v2/users _, then Error 404 at /_ _, then Error # at /_ _.
            s = Regex.Replace(s, "[\"“«'`][^\"”»'`]*[\"”»'`]", "_");
            s = Regex.Replace(s, @"(/[^\s/]+)+/?", "/_");
            s = Regex.Replace(s, @"\d+", "#");
            s = Regex.Replace(s, @"\s+", " ").Trim();
            return s.Truncate(100);
        }

        // surrogate pairs (emoji...) some platforms cannot print replaced by U+FFFD
        public static string ReplaceSurrogate(string text) {
            if (string.IsNullOrEmpty(text)) {
                return text;
            }
            var sb = new StringBuilder(text.Length);
            for (int i = 0; i < text.Length; i++) {
                // A valid pair becomes one U+FFFD and i++ skips its low half, so a pair between
                // two letters yields three chars.
                if (char.IsHighSurrogate(text[i]) && i + 1 < text.Length && char.IsLowSurrogate(text[i + 1])) {
                    sb.Append('\uFFFD');
                    i++;
                } else if (char.IsSurrogate(text[i])) {
                    sb.Append('\uFFFD');
                } else {
                    sb.Append(text[i]);
                }
            }
            return sb.ToString();
        }

        // "choose_answers" / "choose-answers" / "choose answers" -> "ChooseAnswers"
        public static string ToCamelCase(this string text) {
            if (string.IsNullOrEmpty(text)) {
                return string.Empty;
            }
            var sb = new StringBuilder(text.Length);
            // RemoveEmptyEntries keeps part[0] safe for runs like "a__b" and makes a text of
            // separators alone return empty. Only each part's first char is raised; the rest keeps
            // its case, so "CHOOSE_x" gives "CHOOSEX".
            foreach (string part in text.Split(new[] { '_', '-', ' ' }, StringSplitOptions.RemoveEmptyEntries)) {
                sb.Append(char.ToUpperInvariant(part[0]));
                sb.Append(part, 1, part.Length - 1);
            }
            return sb.ToString();
        }

        public static string CreateHashMD5(string text) {
            using (var md5 = MD5.Create()) {
                // Null is hashed as the empty string; the text is hashed as UTF-8 bytes.
                byte[] hash = md5.ComputeHash(Encoding.UTF8.GetBytes(text ?? string.Empty));
                var sb = new StringBuilder(hash.Length * 2);
                foreach (byte b in hash) {
                    // Two lowercase hex digits per byte, so MD5's 16 bytes give 32 chars.
                    sb.Append(b.ToString("x2"));
                }
                return sb.ToString();
            }
        }

        public static bool IsJsonStringValid(string text) {
            if (string.IsNullOrEmpty(text)) {
                return false;
            }
            string t = text.Trim();
            // The bracket check rejects bare JSON values such as 5 or a quoted string before
            // parsing, so only objects and arrays pass.
            if (!(t.StartsWith("{") && t.EndsWith("}")) && !(t.StartsWith("[") && t.EndsWith("]"))) {
                return false;
            }
            try {
                // Any parse exception means the text is not valid.
                return JSON.Parse(t) != null;
            } catch (Exception) {
                return false;
            }
        }

        // the number written in hex in the string; -1 if it is not one
        public static int IntFromHex(string hex) {
            int value;
            // NumberStyles.HexNumber accepts no "0x" prefix, so "1F" gives 31 but "0x1F" gives -1.
            if (string.IsNullOrEmpty(hex) || !int.TryParse(hex.Trim(), NumberStyles.HexNumber, CultureInfo.InvariantCulture, out value)) {
                return -1;
            }
            return value;
        }

        // 1234 -> "1.2K", 2500000 -> "2.5M"
        public static string AbbreviateNumber(float number) {
            float abs = Math.Abs(number);
            if (abs >= 1000000000f) {
                return (number / 1000000000f).ToString("0.#", CultureInfo.InvariantCulture) + "B";
            }
            if (abs >= 1000000f) {
                return (number / 1000000f).ToString("0.#", CultureInfo.InvariantCulture) + "M";
            }
            // Below 10000 the number is printed whole, truncated toward zero: 1234 gives "1234",
            // 999.9 gives "999", while 15360 gives "15.4K" and 2500000 gives "2.5M".
            if (abs >= 10000f) {
                return (number / 1000f).ToString("0.#", CultureInfo.InvariantCulture) + "K";
            }
            return ((int)number).ToString();
        }

        public static string GetKeboardLetters() {
            string letters;
            // A null language is looked up as empty; any language without a layout gets an empty
            // string.
            return keyboardLetters.TryGetValue(Settings.Language ?? string.Empty, out letters) ? letters : string.Empty;
        }

        public static string GetLongestWordFromString(string text) {
            if (string.IsNullOrEmpty(text)) {
                return string.Empty;
            }
            string longest = string.Empty;
            // Only space chars split words, so punctuation stays attached; the strict > keeps the
            // first of equally long words.
            foreach (string word in text.Split(spaceChars, StringSplitOptions.RemoveEmptyEntries)) {
                if (word.Length > longest.Length) {
                    longest = word;
                }
            }
            return longest;
        }

        // the letters of the text, each once, in the order they first come (no spaces, no punctuation)
        public static string GetNotDuplicateLetters(string text) {
            if (string.IsNullOrEmpty(text)) {
                return string.Empty;
            }
            var sb = new StringBuilder();
            foreach (char c in text) {
                // Comparison is case-sensitive, so "Aa" keeps both letters; "Ma-ma!" gives "Ma"
                // because the dash and '!' are punctuation.
                if (IsSpaceMark(c) || IsPunctuationMark(c) || IsApostropheMark(c) || c == hyphenSoft) {
                    continue;
                }
                if (sb.ToString().IndexOf(c) < 0) {
                    sb.Append(c);
                }
            }
            return sb.ToString();
        }

        public static string GetSortedNotDuplicateLetter(string text) {
            return Alphabetize(GetNotDuplicateLetters(text));
        }

        public static string Alphabetize(string text) {
            if (string.IsNullOrEmpty(text)) {
                return string.Empty;
            }
            char[] chars = text.ToCharArray();
            // Chars are compared as one-char strings in the current culture, so the order follows
            // that culture's collation rather than char codes.
            Array.Sort(chars, (a, b) => string.Compare(a.ToString(), b.ToString(), StringComparison.CurrentCulture));
            return new string(chars);
        }

        public static string InverseString(string text) {
            if (string.IsNullOrEmpty(text)) {
                return text;
            }
            char[] chars = text.ToCharArray();
            Array.Reverse(chars);
            return new string(chars);
        }

        public static string Shuffle(this string text) {
            if (string.IsNullOrEmpty(text) || text.Length < 2) {
                return text;
            }
            char[] chars = text.ToCharArray();
            // Fisher-Yates: the int overload of Random.Range excludes its maximum, so j lies in
            // [0, i] and every permutation is equally likely.
            for (int i = chars.Length - 1; i > 0; i--) {
                int j = Random.Range(0, i + 1);
                char t = chars[i];
                chars[i] = chars[j];
                chars[j] = t;
            }
            return new string(chars);
        }

        public static bool IsSpaceMark(char c) {
            return char.IsWhiteSpace(c) || Array.IndexOf(spaceChars, c) >= 0;
        }

        public static bool IsPunctuationMark(char c) {
            // A char is punctuation if it is in the table, if .NET classes it as punctuation and
            // it is no apostrophe, or if it falls in the CJK ranges; U+3000 counts as both space
            // and punctuation.
            return Array.IndexOf(punctuationMarks, c) >= 0 || (char.IsPunctuation(c) && !IsApostropheMark(c)) || IsChinesePunctuation(c);
        }

        public static bool IsApostropheMark(char c) {
            return Array.IndexOf(apostrophesChars, c) >= 0;
        }

        public static bool IsDashMark(char c) {
            return Array.IndexOf(dashesChars, c) >= 0;
        }

        public static bool IsHyphenDashMark(char c) {
            return c == hyphenMinus || c == hyphen || c == hyphenNonBreaking || c == dashEn || c == '\u2212';
        }

        public static bool IsAccent(char c) {
            UnicodeCategory cat = char.GetUnicodeCategory(c);
            // The explicit U+00B4 is a spacing modifier symbol, not a mark category, so only this
            // test makes it an accent.
            return cat == UnicodeCategory.NonSpacingMark || cat == UnicodeCategory.SpacingCombiningMark || cat == UnicodeCategory.EnclosingMark
                || c == '\u0301' || c == '\u00B4';
        }

        public static bool IsChinesePunctuation(char c) {
            // The gaps in these ranges leave out the fullwidth digits and Latin letters.
            return (c >= '\u3000' && c <= '\u303F') || (c >= '\uFF00' && c <= '\uFF0F') || (c >= '\uFF1A' && c <= '\uFF20')
                || (c >= '\uFF3B' && c <= '\uFF40') || (c >= '\uFF5B' && c <= '\uFF65');
        }

        public static bool IsSuperscriptDigit(char c) {
            return Array.IndexOf(superscriptDigits, c) >= 0;
        }

        public static char ToSuperscriptDigit(char c) {
            // '2' gives the superscript two; any other char, including non-ASCII digits, comes
            // back unchanged.
            return c >= '0' && c <= '9' ? superscriptDigits[c - '0'] : c;
        }

        public static string RemoveDuplicateChars(string text) {
            if (string.IsNullOrEmpty(text)) {
                return string.Empty;
            }
            var sb = new StringBuilder();
            foreach (char c in text) {
                // Unlike GetNotDuplicateLetters this keeps spaces and punctuation, deduping every
                // char by its first occurrence.
                if (sb.ToString().IndexOf(c) < 0) {
                    sb.Append(c);
                }
            }
            return sb.ToString();
        }

        public static string RemovePunctuationMark(string text) {
            if (string.IsNullOrEmpty(text)) {
                return string.Empty;
            }
            return new string(text.Where(c => !IsPunctuationMark(c)).ToArray());
        }

        public static string RemoveSpaceMark(string text) {
            if (string.IsNullOrEmpty(text)) {
                return string.Empty;
            }
            return new string(text.Where(c => !IsSpaceMark(c)).ToArray());
        }

        public static string RemoveSuffix(string text, string suffix) {
            if (!string.IsNullOrEmpty(text) && !string.IsNullOrEmpty(suffix) && text.EndsWith(suffix)) {
                return text.Substring(0, text.Length - suffix.Length);
            }
            return text;
        }

        public static string StripNonAlphaNum(string text) {
            if (string.IsNullOrEmpty(text)) {
                return string.Empty;
            }
            // Combining marks are neither letters nor digits, so an accent written as a separate
            // char is dropped while a precomposed accented letter stays.
            return new string(text.Where(char.IsLetterOrDigit).ToArray());
        }

        // letters that a child may type for one another compare equal: case, diacritics, ё/е, й/и, ї/і
        public static string MakeSimilar(string text) {
            if (string.IsNullOrEmpty(text)) {
                return string.Empty;
            }
            // Upper-casing and then decomposing splits accents into separate non-spacing marks,
            // which the loop drops: "ёлка" becomes "ЁЛКА", then Е plus a diaeresis, then "ЕЛКА".
            string decomposed = text.ToUpperInvariant().Normalize(NormalizationForm.FormD);
            var sb = new StringBuilder(decomposed.Length);
            foreach (char c in decomposed) {
                if (char.GetUnicodeCategory(c) != UnicodeCategory.NonSpacingMark) {
                    sb.Append(c);
                }
            }
            return sb.ToString().Normalize(NormalizationForm.FormC).Replace('Ё', 'Е').Replace('Й', 'И').Replace('Ї', 'І');
        }

        // the text in two lines, broken at the space nearest to its middle
        public static string ToTwoLines(string text) {
            // Text that already has a break, or has no space, comes back unchanged.
            if (string.IsNullOrEmpty(text) || text.IndexOf('\n') >= 0) {
                return text;
            }
            int middle = text.Length / 2;
            int best = -1;
            for (int i = 0; i < text.Length; i++) {
                // Ties keep the earlier space. For "aa bb cc" the middle is 4 and the spaces are
                // at 2 and 5, so the break goes at 5: "aa bb" and "cc".
                if (text[i] == spaceChar && (best < 0 || Math.Abs(i - middle) < Math.Abs(best - middle))) {
                    best = i;
                }
            }
            return best < 0 ? text : text.Substring(0, best) + spaceNewLine + text.Substring(best + 1);
        }

        // the word split into shown letters: a base char with the combining marks (accents, Indic vowel signs) that follow it
        public static List<LangLetterSymbol> SplitWordByLangSymbols(string word) {
            var list = new List<LangLetterSymbol>();
            if (string.IsNullOrEmpty(word)) {
                return list;
            }
            // Each text element is a base char with its combining marks, or a surrogate pair;
            // ElementIndex is its char index, so "e" plus U+0301 gives one entry with firstIdx 0
            // and lastIdx 1.
            TextElementEnumerator e = StringInfo.GetTextElementEnumerator(word);
            while (e.MoveNext()) {
                string element = e.GetTextElement();
                int first = e.ElementIndex;
                list.Add(new LangLetterSymbol { value = element, firstIdx = first, lastIdx = first + element.Length - 1 });
            }
            return list;
        }
    }
}
