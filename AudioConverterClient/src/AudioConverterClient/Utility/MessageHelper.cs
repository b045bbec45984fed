using System;

namespace AudioConverterClient.Utility
{
    public class MessagerHelper
    {
        static MessagerHelper()
        {
            // A new GUID for every process run, so the token never repeats between runs.
            MovePopupToken = Guid.NewGuid().ToString();
        }

        public static string MovePopupToken;

        /// <summary>
        /// this method is used to change display location of the pop up message
        /// </summary>
        public static void SetPopupOffset()
        {
            // The offset is minus twice the length of the localized title, so a 6-character title
            // gives -12. The key must exist in the resource, because a missing key gives null
            // here.
            App.Locator.Main.HorizontalOffset = -Common.Core.LanguageHelper.GetValue("RemindTitle").Length*2;
        }
    }
}
