// Devanagari shown by a renderer that does not shape it: the short i vowel sign (U+093F), written after its consonant
// (cluster), has to stand before it to be drawn where it belongs.
public static class HindiCorrector
{
    const char vowelSignI = '\u093F';
    const char virama = '\u094D';
    const char nukta = '\u093C';

    static bool IsConsonant(char c)
    {
        return (c >= '\u0915' && c <= '\u0939') || (c >= '\u0958' && c <= '\u095F');
    }

    public static string Correct(string text)
    {
        if (string.IsNullOrEmpty(text) || text.IndexOf(vowelSignI) < 0)
        {
            return text;
        }
        char[] chars = text.ToCharArray();
        // Starts at 1 because a sign at index 0 has no consonant before it and is left where it
        // is.
        for (int i = 1; i < chars.Length; i++)
        {
            if (chars[i] != vowelSignI)
            {
                continue;
            }
            // the start of the consonant cluster before the sign: consonant (+nukta), preceded by consonant+virama pairs
            int start = i - 1;
            // A nukta at index 0 has nothing before it, so start stays on the nukta and the
            // consonant test below skips it.
            if (chars[start] == nukta && start > 0)
            {
                start--;
            }
            // A sign after a vowel, another sign or a non-Devanagari character is left in place.
            if (!IsConsonant(chars[start]))
            {
                continue;
            }
            while (start >= 2 && chars[start - 1] == virama && IsConsonant(chars[start - 2]))
            {
                start -= 2;
            }
            // Shifts the cluster one place right over the sign. For example, [ka, virama, ssa,
            // sign] becomes [sign, ka, virama, ssa]. The sign now sits before index i, so later
            // steps never move it again.
            for (int j = i; j > start; j--)
            {
                chars[j] = chars[j - 1];
            }
            chars[start] = vowelSignI;
        }
        return new string(chars);
    }
}
