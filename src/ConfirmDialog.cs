using UnityEngine;
using UnityEngine.UI;

public class ConfirmDialog : Dialog {

	// Message to stress the importance of this move, appears in red.
	public Text CriticalMessageBox;
	/// <summary>
	/// Reads and writes the Text component directly, so CriticalMessageBox must be assigned before
	/// use.
	/// </summary>
	public string CriticalMessage {
		get { return CriticalMessageBox.text; }
		set { CriticalMessageBox.text = value; }
	}
}
