public class CardSelectionBehaviour
{
}
