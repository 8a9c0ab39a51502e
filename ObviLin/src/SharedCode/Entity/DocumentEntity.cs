/*
 * Plain data holder pairing a document title with its link text.
 */
namespace SharedCode.Entity
{
    public class DocumentEntity : BaseEntity
    {
        public string DocumentTitle { get; set; }
        public string DocumentLink { get; set; }
    }
}
