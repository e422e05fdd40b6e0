/*
 * Reads an embedded PNG from the assembly into a byte array, decodes it into a texture through an
 * engine method found by reflection, and wraps the whole texture in a sprite pivoted at its
 * centre. Any failure logs a warning and returns null, and callers treat null as no picture.
 */
using System;
using System.IO;
using UnityEngine;

namespace PoVPlus.Pantheon
{
    // The pictures are copied into the DLL as embedded resources at build time.
    internal static class Art
    {
        public static Sprite Load(string name)
        {
            // The resource name is the namespace prefix plus the file name, so "nodes.thor.png" is
            // looked up as PoVPlus.Pantheon.nodes.thor.png.
            string resource = "PoVPlus.Pantheon." + name;
            using (Stream r = typeof(Art).Assembly.GetManifestResourceStream(resource))
            {
                if (r == null) { Plugin.Log.LogWarning("The picture " + name + " is missing from the DLL."); return null; }
                byte[] b = new byte[r.Length];
                // Read may return fewer bytes than asked for, so the loop keeps reading until the
                // buffer is full or the stream ends.
                int n, at = 0;
                while (at < b.Length && (n = r.Read(b, at, b.Length - at)) > 0) at += n;
                var t = new Texture2D(2, 2);

                // The engine call is cached and looked up by reflection rather than referenced, so the mod does not care
                // which Unity module the game's build keeps it in.
                if (_decode == null)
                {
                    Type conv = Type.GetType("UnityEngine.ImageConversion, UnityEngine.ImageConversionModule");
                    _decode = conv == null ? null : conv.GetMethod("LoadImage", new Type[] { typeof(Texture2D), typeof(byte[]) });
                }
                bool ok = _decode != null && (bool)_decode.Invoke(null, new object[] { t, b });
                if (!ok) { Plugin.Log.LogWarning("The picture " + name + " could not be read."); return null; }
                return Sprite.Create(t, new Rect(0, 0, t.width, t.height), new Vector2(0.5f, 0.5f));
            }
        }

        private static System.Reflection.MethodInfo _decode;
    }
}
