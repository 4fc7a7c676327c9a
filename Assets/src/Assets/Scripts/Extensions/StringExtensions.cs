using System.Text.RegularExpressions;

namespace Assets.Scripts.Extensions
{
    /// <summary>
    /// Extension helpers for checking text typed by the user.
    /// </summary>
    public static class StringExtensions
    {
        public static bool IsEmail(this string text)
        {
            return Regex.IsMatch(text, @"^[^@\s]+@[^@\s]+\.[^@\s]+$");
        }
    }
}
