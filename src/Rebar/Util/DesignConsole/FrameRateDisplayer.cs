using UnityEngine;
using UnityEngine.UI;

namespace Rebar.Util.DesignConsole {
	public class FrameRateDisplayer : MonoBehaviour {

		private float frameRate;
		public Text textBox;
		private int lastFrameRate;

		public float RC = 0.2f;

		// Start is called before the first frame update
		void Start() {
			// Seeds the filter with the target rate; if that is -1 (platform default) the first
			// frames read low until smoothing catches up.
			frameRate = Application.targetFrameRate;
		}

		// Update is called once per frame
		void Update() {
			float delta = Time.unscaledDeltaTime;
			float frame = 1f / delta;

			//lowpass:
			frameRate += (delta / (delta + RC)) * (frame - frameRate);

			int rounded = (int)Mathf.Round(frameRate);
			// Only rewrites the label when the rounded value changes, avoiding a text rebuild
			// every frame.
			if (rounded != lastFrameRate) {
				lastFrameRate = rounded;
				textBox.text = rounded + " fps";
			}
		}
	}
}
