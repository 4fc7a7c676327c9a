/// <summary>
/// Whether puzzles were fetched through a search or by scrolling the list.
/// </summary>
public enum PuzzleFetchSource
{
    ViaSearch,
    ViaScroll
}
