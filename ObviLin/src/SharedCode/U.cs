using ObviLin.Droid;

namespace SharedCode
{
    /// <summary>
    /// UI phrases by phrase number, as string resource ids.
    /// </summary>
    public static class U
    {
        public static int P01162 => Resource.String.P01162;
        public static int P01256 => Resource.String.P01256;
        public static int P16502 => Resource.String.P16502;
        public static int P19636 => Resource.String.P19636;
    }
}
