// Stand-in for the game's MessageHud (not the real game): shows player messages, localized, in the centre or the top
// left of the screen; what it showed is kept in m_log (newest last, at most 200) for runs to read.
using System.Collections.Generic;
using TMPro;
using UnityEngine;

public partial class MessageHud : MonoBehaviour
{
    public enum MessageType { TopLeft = 1, Center = 2 }

    public partial class MsgData
    {
        public string m_text;
        public int m_amount;
    }

    public const int MaxLog = 200;
    public static MessageHud instance;

    public TMP_Text m_messageCenterText;
    public TMP_Text m_messageText;
    public float m_messageCenterTime;
    public float m_centerShowDuration = 2.5f;
    public readonly List<MsgData> m_log = new List<MsgData>();

    public void Awake()
    {
        instance = this;
        if (m_messageCenterText == null) m_messageCenterText = Text("CenterMessage");
        if (m_messageText == null) m_messageText = Text("TopLeftMessage");
    }

    private TMP_Text Text(string name)
    {
        var go = new GameObject(name, typeof(RectTransform));
        go.transform.SetParent(transform, false);
        return go.AddComponent<TextMeshProUGUI>();
    }

    public void OnDestroy() { if (instance == this) instance = null; }

    public void Update()
    {
        if (m_messageCenterTime > 0f)
        {
            m_messageCenterTime -= Time.deltaTime;
            if (m_messageCenterTime <= 0f) m_messageCenterText.text = "";
        }
    }

    public void ShowMessage(MessageType type, string text, int amount = 0, Sprite icon = null)
    {
        string localized = Localization.instance.Localize(text ?? "");
        m_log.Add(new MsgData { m_text = localized, m_amount = amount });
        if (m_log.Count > MaxLog) m_log.RemoveAt(0);
        if (type == MessageType.Center)
        {
            m_messageCenterText.text = localized;
            m_messageCenterTime = m_centerShowDuration;
        }
        else m_messageText.text = amount > 1 ? localized + " x" + amount : localized;
    }
}
