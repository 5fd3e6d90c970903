using System.Windows;

namespace RalleRa
{
    /// <summary>
    /// The launcher's message boxes; each returns the button the user chose.
    /// </summary>
    public static class MessageBoxExtension
    {
        private const string Caption = "RalleRa";

        public static MessageBoxResult Error(string text, MessageBoxButton button = MessageBoxButton.OK)
        {
            return MessageBox.Show(text, Caption, button, MessageBoxImage.Error);
        }

        /// <summary>
        /// Shows "text | Code : errorCode", then " - sub" and detail on lines of their own when
        /// given, as the launcher's error lines read.
        /// </summary>
        public static MessageBoxResult Error(string text, int errorCode, string sub = "", string detail = "", MessageBoxButton button = MessageBoxButton.OK)
        {
            return Error(ErrorText(text, errorCode, sub, detail), button);
        }

        private static string ErrorText(string text, int errorCode, string sub = "", string detail = "")
        {
            string message = $"{text} | Code : {errorCode}";
            if (!string.IsNullOrEmpty(sub)) message += $"\n - {sub}";
            if (!string.IsNullOrEmpty(detail)) message += $"\n{detail}";
            return message;
        }

        public static MessageBoxResult Warning(string text)
        {
            return MessageBox.Show(text, Caption, MessageBoxButton.OK, MessageBoxImage.Warning);
        }

        public static MessageBoxResult Info(string text)
        {
            return MessageBox.Show(text, Caption, MessageBoxButton.OK, MessageBoxImage.Information);
        }

        public static MessageBoxResult Show(Window owner, string text, MessageBoxButton button)
        {
            return MessageBox.Show(owner, text, Caption, button, MessageBoxImage.Question);
        }
    }
}
