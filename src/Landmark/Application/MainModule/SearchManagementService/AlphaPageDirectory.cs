namespace Landmark.Application.MainModule.SearchManagementService
{
    /// <summary>
    /// One row of the alpha page directory: where a book and page of an addition or of a
    /// section/township/range land block sit in the alpha index.
    /// </summary>
    public class AlphaPageDirectory
    {
        public long Id { get; set; }

        public string NbSearchType { get; set; }

        public string NbIndexType { get; set; }

        public string AdditionName { get; set; }

        public string Section { get; set; }

        public string Town { get; set; }

        public string Range { get; set; }

        public string Book { get; set; }

        public string Page { get; set; }
    }
}
