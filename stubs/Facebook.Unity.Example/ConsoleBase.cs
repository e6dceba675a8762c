// Stand-in for the Facebook SDK for Unity's example scripts: the console base, whose buttons the host clicks by label.
using UnityEngine;

namespace Facebook.Unity.Example
{
    public class ConsoleBase : MonoBehaviour
    {
        // Host hook: the label of the button the host clicked; consumed when a button with that label is drawn.
        public static string ClickedLabel;

        public string LastResponse { get; protected set; } = string.Empty;

        public string Status { get; protected set; } = "Ready";

        protected bool Button(string label)
        {
            if (ClickedLabel == null || ClickedLabel != label)
            {
                return false;
            }
            ClickedLabel = null;
            return true;
        }
    }
}
