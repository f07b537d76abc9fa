/*
 * Translates whichever supported component sits on the object: NumberLabel, OutlineTextmesh,
 * tk2dTextMesh, then sprite, taking the first one found in that order. With no key set, the key
 * comes from that component's current format, text or sprite name. The translation replaces the
 * text, or for a sprite names the sprite to display. The component removes itself after running in
 * play mode.
 */
using UnityEngine;

namespace Lanroro
{
	public class tk2dLocalizeWidget : MonoBehaviour
    {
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
            var om = GetComponent<OutlineTextmesh>();
            var tm = GetComponent<tk2dTextMesh>();
            var sm = GetComponent<tk2dBaseSprite>();

			// The key found here is kept in the field, so calling Localize again translates the
			// same source key rather than the translated output.
			if (string.IsNullOrEmpty(key))
            {
				if (nl != null)
					key = nl.format;
                else if(om != null)
                    key = om.text;
                else if (tm != null) 
                    key = tm.text;
                else if (sm != null)
                    key = sm.CurrentSprite.name;
            }

            // An empty key yields an empty string without querying the manager, which blanks the
            // text.
            string value = string.IsNullOrEmpty(key) ? string.Empty : localizationManager.Get(key);
            if (nl != null)
            {
                if(autoFont && tk2dAutoFont.Instance != null)
                    nl.label.font = tk2dAutoFont.Instance.font;
                nl.format = value;

			} else if (om != null) {
                // For an OutlineTextmesh the font is assigned to the tk2dTextMesh on the same
                // object, not to the outline component itself.
                if(autoFont && tk2dAutoFont.Instance != null)
                    tm.font = tk2dAutoFont.Instance.font;
                om.text = value;

			} else if (tm != null) {
                if(autoFont && tk2dAutoFont.Instance != null)
                    tm.font = tk2dAutoFont.Instance.font;
                tm.text = value;
            }else if(sm != null){
                // The translated value is used as a sprite name, so each language's entry must
                // match a sprite name in the sprite's collection.
                sm.spriteId = sm.GetSpriteIdByName(value);
            }
        }
	}
}
