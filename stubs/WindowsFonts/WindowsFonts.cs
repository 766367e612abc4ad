// Stand-in for the Windows font folder: PDFsharp finds no fonts off Windows, so this resolver hands it
// Debian's metric-compatible Liberation fonts (Arial/Helvetica -> Sans, Times -> Serif, Courier -> Mono).
using System;
using System.IO;
using PdfSharp.Fonts;

namespace WindowsFonts
{
    public class LiberationFontResolver : IFontResolver
    {
        public static string Folder = "/usr/share/fonts/truetype/liberation";

        /// <summary>Sets the resolver once for the process.</summary>
        public static void Install()
        {
            if (GlobalFontSettings.FontResolver == null) GlobalFontSettings.FontResolver = new LiberationFontResolver();
        }

        public FontResolverInfo ResolveTypeface(string familyName, bool bold, bool italic)
        {
            string f = familyName.ToLowerInvariant();
            string family = f.Contains("times") || f.Contains("serif") && !f.Contains("sans") ? "Serif"
                : f.Contains("courier") || f.Contains("mono") || f.Contains("consolas") ? "Mono" : "Sans";
            string style = bold && italic ? "BoldItalic" : bold ? "Bold" : italic ? "Italic" : "Regular";
            return new FontResolverInfo("Liberation" + family + "-" + style);
        }

        public byte[] GetFont(string faceName) => File.ReadAllBytes(Path.Combine(Folder, faceName + ".ttf"));
    }
}
