/*
 * Carries paging, ordering and filtering options for a search.
 */
namespace Entities
{
    public class SearchSetting
    {
        public string OrderBy { get; set; }

        public int PageIndex { get; set; }

        public PageSize PageSize { get; set; }

        public SearchOrder SearchOrder { get; set; }

        public string SearchTerm { get; set; }

        public bool Solved { get; set; }
    }

    /// <summary>
    /// DESC is zero, so an unset SearchOrder means descending.
    /// </summary>
    public enum SearchOrder
    {
        DESC,
        ASC
    }

    /// <summary>
    /// Each value is the page size itself, so Fifty cast to int gives 50. An unset PageSize is 0,
    /// which matches no member.
    /// </summary>
    public enum PageSize
    {
        Ten = 10,
        TwentyFive = 25,
        Fifty = 50,
        Hundred = 100
    }
}
