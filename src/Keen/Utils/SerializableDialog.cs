namespace Keen.Utils {
    /// <summary>
    /// The dialogs of one map, read from Resources/dialogs/Maps/&lt;map&gt;/dialogs.json.
    /// </summary>
    public class SerializableDialog {
        public DialogMap[] dialogs;
    }
}
