/*
 * Plain data holder for one camera capture setting: pixel width and height, quality, size with its
 * text, description and a grayscale flag; no logic.
 */
namespace SharedCode.Entity
{
    public class CameraQualityEntity : BaseEntity
    {
        public int ID { get; set; }
        public string Name { get; set; }
        public int Width { get; set; }
        public int Height { get; set; }
        public float Quality { get; set; }
        public long Size { get; set; }
        public string SizeDesc { get; set; }
        public string Desc { get; set; }
        public bool Grayscale { get; set; }
    }
}
