/*
 * Plain data holder for a stored file: ID, file name and mime string.
 */
namespace SharedCode.Entity
{
    public class FileEntity : BaseEntity
    {
        public long ID { get; set; }
        public string Filename { get; set; }
        public string mime { get; set; }
    }
}
