/*
 * Holds character limits for text inputs and a pattern of disallowed username characters.
 * ValidateChar screens one typed character. ValidateString truncates a whole string and swaps bad
 * characters for spaces.
 */
using System.Text.RegularExpressions;

using UnityEngine;

public static class InputFieldConstraints
{
    public static readonly int maxCharactersUserName      = 16;
    public static readonly int maxCharactersGuildName     = 32;
    public static readonly int maxCharactersGuildDesc      = 128;
    public static readonly int maxCharactersChatMessage    = 128;
    public static readonly int maxCharactersGuildJoinRequest    = 128;

    /// <summary>
    /// A negated character class: it matches any single character outside the listed letters,
    /// digits, symbols and space, so a match marks a character as disallowed.
    /// </summary>
    public static readonly string userNamePattern = @"[^\p{L}0-9\\\^\-\]\| ~!@#$£¥€%&*()_=+[{};:'‘’‛""”“‟,<.>/?]";

	/// <summary>
	/// Returns '\0' to reject the character, either when it matches the disallowed pattern or when
	/// it is a space typed at position 0.
	/// </summary>
	public static char ValidateChar(string text, int index, char charToValidate) 
	{
		string match = new string(charToValidate, 1);

        if (Regex.Match(match, userNamePattern).Length > 0)
			charToValidate = '\0';

		if (index == 0 && charToValidate == ' ')
			charToValidate = '\0';

		return charToValidate;
	}

    /// <summary>
    /// Despite its name, validCharPattern must match the characters to replace. Returns true only
    /// when the string needed no change. Null or empty input passes, and an empty pattern fails.
    /// Example: "abc" with maxLength 2 becomes "ab" and returns false.
    /// </summary>
    public static bool ValidateString(ref string stringToValidate, string validCharPattern, int maxLength)
    {
        if (string.IsNullOrEmpty(stringToValidate))
        {
            return true;
        }

        if (string.IsNullOrEmpty(validCharPattern))
        {
            Log.Error("Recieved a null/empty set of valid character. That's definitely invalid");
            return false;
        }

        bool retValue = true;

        // First check length
        if (stringToValidate.Length > maxLength)
        {
            // Force our added nickname to be at most maxLength characters
            stringToValidate = stringToValidate.Substring(0, maxLength);
            retValue = false;
        }

        // Now check each char
        for (int i = 0; i < stringToValidate.Length; i++)
        {
            string match = new string(stringToValidate[i], 1);

            // Replacing in place keeps the length and indices stable. A leading space is still
            // reported as invalid even though it stays a space.
            if ((i == 0 && match == " ") || Regex.Match(match, validCharPattern).Length > 0)
            {
                stringToValidate = stringToValidate.Remove(i, 1);
                stringToValidate = stringToValidate.Insert(i, " ");
                retValue = false;
            }
        }

        return retValue;
    }
}
