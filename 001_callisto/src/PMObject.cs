/*
 * Wraps a mutable string. Remove and Replace rewrite the stored text using case-insensitive
 * regular expressions, and GetText returns the result. Contains instead searches a copy with
 * certain control characters removed, case-insensitively, so a match can succeed on text that
 * Remove or Replace would not find in the same form.
 */
namespace callisto
{
    using ICallisto;
    using System;
    using System.Runtime.CompilerServices;
    using System.Text.RegularExpressions;

    internal class PMObject : IPMObject
    {
        private string text;

        internal PMObject(string text)
        {
            this.text = text;
        }

        internal string GetText()
        {
            return this.text;
        }

        /// <summary>
        /// Both sides are upper-cased, so Contains("ell") on "Hello" compares "HELLO" with "ELL"
        /// and returns true.
        /// </summary>
        public bool Contains(string text)
        {
            return this.StripColors(this.text).ToUpper().Contains(text.ToUpper());
        }

        /// <summary>
        /// The argument is a regular-expression pattern, not literal text, so characters such as
        /// '.' or '(' carry regex meaning.
        /// </summary>
        public void Remove(string text)
        {
            if (Regex.IsMatch(this.text, text, RegexOptions.IgnoreCase))
            {
                this.text = Regex.Replace(this.text, text, string.Empty, RegexOptions.IgnoreCase);
            }
        }

        public void Replace(string old_text, string new_text)
        {
            // The IsMatch guard leaves the text untouched when nothing matches. old_text is a
            // regex pattern and new_text a replacement string, so "$1" in it refers to a captured
            // group.
            if (Regex.IsMatch(this.text, old_text, RegexOptions.IgnoreCase))
            {
                this.text = Regex.Replace(this.text, old_text, new_text, RegexOptions.IgnoreCase);
            }
        }

        private string StripColors(string str)
        {
            string input = str;
            // Removes a 0x03 or 0x05 character followed by exactly two digits, then deletes
            // several single characters outright.
            if (Regex.IsMatch(input, "\\x03|\\x05", RegexOptions.IgnoreCase))
            {
                input = Regex.Replace(input, @"(\x03|\x05)[0-9]{2}", "");
            }
            input = input.Replace("\x0006", "");
            input = input.Replace("\a", "");
            input = input.Replace("\t", "");
            input = input.Replace("\x0002", "");
            return input.Replace("\u00AD", "");
        }
    }
}
