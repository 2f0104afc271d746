// Stand-in for TextMesh Pro (TMPro): a text label on the user interface.
namespace TMPro
{
	public class TextMeshProUGUI : TMP_Text
	{
	}
}
