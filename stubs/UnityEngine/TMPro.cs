// Stand-in for TextMesh Pro (TMPro namespace, not the real package): text components keep their text.
using UnityEngine.UI;

namespace TMPro
{
    public partial class TMP_Text : Graphic
    {
        public string m_text = "";
        public virtual string text { get => m_text; set => m_text = value ?? ""; }
    }

    public partial class TextMeshProUGUI : TMP_Text { }
}
