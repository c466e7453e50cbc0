/*
 * Guards use with a one-time date window check, and defines the token kinds an HTML tokenizer
 * emits.
 */
using System;

internal class TrialExpiryCheck
{
    private static bool checkedOnce;

    internal static void EnsureTrialValid()
    {
        if (!checkedOnce)
        {
            checkedOnce = true;
            // Math.Abs makes the window two-sided, so being 14 or more whole days before or after
            // the fixed date throws.
            if (Math.Abs((DateTime.Now - new DateTime(2025, 11, 30)).Days) >= 14)
                throw new Exception(ResourceStrings.GetResourceString(22908));
        }
    }
}

namespace HTMLConverter
{
    enum HtmlTokenType
    {
        OpeningTagStart,
        ClosingTagStart,
        TagEnd,
        EmptyTagEnd,
        EqualSign,

        Name,
        Atom,
        Text,
        Comment,
        EOF,
    }

}
