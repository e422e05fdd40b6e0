/*
 * Stand-in for the engine's image decoding. It reads no pixels: it checks the PNG signature and
 * sizes the texture from the PNG header, which is all that a stand-in that draws nothing needs.
 */
namespace UnityEngine
{
    public static class ImageConversion
    {
        private static readonly byte[] s_signature = { 137, 80, 78, 71, 13, 10, 26, 10 };

        /// <summary>True for PNG data, with the texture sized from its header; false for anything else.</summary>
        public static bool LoadImage(Texture2D tex, byte[] data)
        {
            if (tex == null || data == null || data.Length < 24) return false;
            for (int i = 0; i < s_signature.Length; i++) if (data[i] != s_signature[i]) return false;
            tex.width = BigEndian(data, 16);
            tex.height = BigEndian(data, 20);
            return true;
        }

        private static int BigEndian(byte[] b, int at) { return b[at] << 24 | b[at + 1] << 16 | b[at + 2] << 8 | b[at + 3]; }
    }
}
