/*
 * Translates a NumberLabel's format string when the object wakes, and by default also switches the
 * label to the language font. When no key is set, the label's current format is the lookup key.
 * The component removes itself afterwards in play mode.
 */
using UnityEngine;

namespace Lanroro
{
	public class tk2dLocalizeNumberLabel : MonoBehaviour {

		public string key;
        public bool autoFont = true;

		void Awake()
		{
            if (LocalizationManager.Instance != null)
            {
                Localize();
            }

            if(Application.isPlaying)
                Destroy(this);
		}

		public void Localize() {
            var localizationManager = LocalizationManager.Instance;
			var nl = GetComponent<NumberLabel>();

            // Storing the format as the key means a later Localize call looks up the original key
            // again, not the already translated text.
            if (string.IsNullOrEmpty(key) && nl != null)
            {
                key = nl.format;
            }

            string value = string.IsNullOrEmpty(key) ? string.Empty : localizationManager.Get(key);
            if (nl != null)
            {
                nl.format = value;
                // Unlike tk2dLocalizeWidget, this font swap does not check whether
                // tk2dAutoFont.Instance exists.
                if(autoFont)
                    nl.label.font = tk2dAutoFont.Instance.font;
			}
        }
	}
}
