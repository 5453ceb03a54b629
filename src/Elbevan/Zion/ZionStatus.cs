/*
 * Holds one status message with its display time, whether it persists and whether it can be
 * cancelled, built from either raw text or a localized string id.
 */
namespace Elbevan.Zion
{
    internal class ZionStatus
    {
        public string message;
        public float displayTime;
        public bool persist;
        public bool isCancelable;
        public ZionStrings stringId;

        public ZionStatus(string msg, bool persistent = false, float time = 2.0f, bool cancelable = false)
        {
            message = msg;
            displayTime = time;
            persist = persistent;
            isCancelable = cancelable;
            // none marks a status built from raw text.
            stringId = ZionStrings.none;
        }

        public ZionStatus(ZionStrings stringId, bool persistent = false, float time = 2.0f, bool cancelable = false)
        {
            // The text is looked up once here and never refreshed; stringId keeps the key it came
            // from.
            message = ZionSingleton<StringsManager>.Instance.GetLocalizedString(stringId, true);
            displayTime = time;
            persist = persistent;
            isCancelable = cancelable;
            this.stringId = stringId;
        }
    }
}
