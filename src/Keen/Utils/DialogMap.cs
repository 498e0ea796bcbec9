namespace Keen.Utils {
    /// <summary>
    /// The dialogs of one room; roomName is the one-based room number.
    /// </summary>
    public class DialogMap {
        public string roomName;
        public DialogOptions[] dialogs;
    }
}
