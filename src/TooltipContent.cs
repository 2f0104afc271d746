public class TooltipContent
{
}
