// Stand-in for TextMesh Pro: a uGUI text without rendering.
namespace TMPro
{
    public class TextMeshProUGUI : UnityEngine.UI.Text
    {
    }
}
