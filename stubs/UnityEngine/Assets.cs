// Stand-in for Unity's plain assets: Sprite, Font, TextAsset.
namespace UnityEngine
{
    public class Sprite : Object { }

    public class Font : Object
    {
        // The game's font covers the printable Latin letters (Basic Latin through Latin Extended-B).
        public bool HasCharacter(char c) { return c >= ' ' && c <= '\u024F' && (c < '\u007F' || c > '\u009F'); }
    }

    public class TextAsset : Object
    {
        public TextAsset() { bytes = new byte[0]; }

        public byte[] bytes { get; internal set; }
    }
}
