public class TweenList
{
}
