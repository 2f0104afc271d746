public class StoryChoiceRecord
{
}
