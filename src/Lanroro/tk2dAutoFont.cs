/*
 * Chooses a tk2d font by the current language and applies it to a text mesh on the same object
 * when that object wakes. The font holder is an auto singleton; the applying component runs once
 * and then removes itself in play mode.
 */
using UnityEngine;

namespace Lanroro
{
    public class tk2dAutoFont : SingletonAuto<tk2dAutoFont>
    {
        public tk2dFontData cnFont;
        public tk2dFontData enFont;

        public tk2dFontData font
        {
            get {
                // Only SystemLanguage.Chinese selects cnFont. Any other language falls back to
                // enFont.
                if (LocalizationManager.Instance.currentLanguage == SystemLanguage.Chinese)
                {
                    return cnFont;
                }
                else
                {
                    return enFont;
                }
            }
        }
    }

    public class tk2dLocalizeFontAuto : MonoBehaviour {

        void Awake()
        {
            if (LocalizationManager.Instance != null)
            {
                Localize();
            }

            // Destroy(this) removes just this component, so the font is set once per object. In
            // edit mode the component stays attached.
            if(Application.isPlaying)
                Destroy(this);
        }
    
        public void Localize()
        {
            var tm = GetComponent<tk2dTextMesh>();
            if (tm != null)
            {
                tm.font = tk2dAutoFont.Instance.font;
            }
        }
    }

}
