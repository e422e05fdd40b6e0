/*
 * Polls on a half-second unscaled timer until the pantheon tree's root object exists. It then
 * hides the root's link lines and puts a centred picture that takes no clicks beneath the tiles,
 * once for each root. All state is static: a failed picture load stops all later polling, and the
 * root's parent is remembered to narrow later searches.
 */
using UnityEngine;
using UnityEngine.UI;

namespace PoVPlus.Pantheon
{
    // The picture behind the constellation, drawn as the bottom child of the tree's root.
    internal static class Background
    {
        private const string RootName = "PT_CustomTree_pantheon";
        private const float Interval = 0.5f;
        private const float Diameter = 1024f;

        private static Sprite _sprite;
        private static bool _failed;
        private static float _next;
        private static Transform _parent;
        private static Transform _decorated;

        public static void Tick()
        {
            // Unscaled time keeps the half-second poll running even when the time scale is zero.
            if (_failed || Time.unscaledTime < _next) return;
            _next = Time.unscaledTime + Interval;
            // Unity's null check treats a destroyed object as null, so if the decorated root is
            // destroyed the poll resumes and decorates the next root it finds.
            if (_decorated != null) return;

            Transform root = null;
            if (_parent != null) root = _parent.Find(RootName);
            else
            {
                // The whole scene is searched until the root is found once; from then on its parent is remembered
                // and searched instead.
                GameObject found = GameObject.Find(RootName);
                if (found != null) { root = found.transform; _parent = root.parent; }
            }
            if (root == null || !Load()) return;

            Decorate(root);
            _decorated = root;
        }

        private static bool Load()
        {
            if (_sprite != null) return true;
            _sprite = Art.Load("yggdrasil.png");
            // A missing or unreadable picture sets _failed, and from then on Tick returns at once
            // on every call.
            _failed = _sprite == null;
            return !_failed;
        }

        private static void Decorate(Transform root)
        {
            for (int i = 0; i < root.childCount; i++)
            {
                Transform child = root.GetChild(i);
                if (child.name != "Link") continue;
                Image im = child.GetComponent<Image>();
                if (im != null) im.enabled = false; // the link lines are hidden so they do not cross the picture
            }

            var go = new GameObject("PantheonBackground", typeof(RectTransform));
            go.transform.SetParent(root, false);
            var rt = (RectTransform)go.transform;
            // With anchors and pivot at the middle and a zero offset, the 1024-unit square is
            // centred on the root.
            rt.pivot = rt.anchorMin = rt.anchorMax = new Vector2(0.5f, 0.5f);
            rt.anchoredPosition = Vector2.zero;

            // preserveAspect keeps the picture its own shape inside the square.
            rt.sizeDelta = new Vector2(Diameter, Diameter);

            Image img = go.AddComponent<Image>();
            img.sprite = _sprite;
            img.preserveAspect = true;
            // With raycastTarget off, clicks pass through the picture to the tiles.
            img.raycastTarget = false;
            go.transform.SetAsFirstSibling(); // below the tiles
        }
    }
}
