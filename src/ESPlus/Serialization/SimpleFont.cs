/*
 * Holds a font's family name, size and style as plain public properties so the property serializer
 * can carry it, and rebuilds a System.Drawing.Font on demand.
 */
using System.Drawing;
using System.Xml.Serialization;
using System.Xml.Schema;
using ESBasic;

namespace ESPlus.Serialization
{
    public class SimpleFont
    {
        private string fontFamily;
        private float size;
        private int fontStyle;

        public SimpleFont()
        { 
        }

        public SimpleFont(Font font)
        {
            this.fontFamily = font.FontFamily.Name;
            this.size = font.Size;
            // The FontStyle flags are kept as their int value, so Bold plus Italic is stored as 3.
            this.fontStyle = (int)font.Style;
        }

        public string FontFamily
        {
            get { return fontFamily; }
            set { fontFamily = value; }
        }

        public float Size
        {
            get { return size; }
            set { size = value; }
        }

        public int FontStyle
        {
            get { return fontStyle; }
            set { fontStyle = value; }
        }

        public Font GetFont()
        {
            return new Font(fontFamily, size, (FontStyle)fontStyle);
        }
    }
}
