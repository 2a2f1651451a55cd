// The card prefabs, built from src/Resources/Prefabs/Cards/cards.json (filled in by the deck builder issue).
static class Cards
{
    public static void Build()
    {
    }
}
