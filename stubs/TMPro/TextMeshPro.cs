// Stand-in for TextMesh Pro (namespace TMPro; see README). The files only import the namespace; the text
// component is kept so that hierarchy dumps can show TMP labels.
using UnityEngine.UI;

namespace TMPro
{
    public abstract class TMP_Text : MaskableGraphic
    {
        public virtual string text { get; set; } = string.Empty;
    }

    public class TextMeshProUGUI : TMP_Text
    {
    }
}
