/*
 * Matches a literal, case-insensitive search string against a card's title, type text and card
 * text, or against a discovered character's name. A blank string accepts everything.
 */
using System.Text.RegularExpressions;

public sealed class SearchFilter : Filter
{
    public string SearchString { get; set; } = string.Empty;

    public override bool AppliesToUndiscoveredCards => false;

    public override bool FilterCardState(CardState card, SaveManager saveManager)
    {
        // Ignore filter if empty
        if (string.IsNullOrWhiteSpace(SearchString))
            return true;

        // Regex.Escape makes the input plain text, so "a+b" matches only those three characters,
        // and a new Regex is built on each call.
        var regex = new Regex(Regex.Escape(SearchString), RegexOptions.IgnoreCase | RegexOptions.CultureInvariant);

        if (regex.IsMatch(card.GetTitle()))
            return true;

        card.GetCardTypeCardText(out string cardTypeCardText);
        if (regex.IsMatch(cardTypeCardText))
            return true;

        string cardText = card.GetCardText(null);
        if (regex.IsMatch(cardText))
            return true;

        return false;
    }
    public override bool FilterCharacterData(CharacterData character, bool isDiscovered, SaveManager saveManager)
    {
        // Ignore filter if empty
        if (string.IsNullOrWhiteSpace(SearchString))
            return true;

        // Once a search string is set, undiscovered characters never match.
        if (isDiscovered == false)
        {
            return false;
        }

        // Search compares the input to the raw text within the character's name
        var regex = new Regex(Regex.Escape(SearchString), RegexOptions.IgnoreCase | RegexOptions.CultureInvariant);
        return regex.IsMatch(character.GetName());
    }

    public override string ToString()
    {
        return $"Search: {SearchString}";
    }
}
