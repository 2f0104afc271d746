public class SelectableSliderHelper
{
}
