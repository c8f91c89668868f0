/*
 * Writes XML with no declaration, since WriteStartDocument is overridden to do nothing; output is
 * indented, and the Stream constructor encodes it as ASCII.
 */
using System.Xml;
using System.IO;
using System.Text;

namespace ralneVex
{
    public class XmlFragmentTextWriter : XmlTextWriter
    {
        public XmlFragmentTextWriter(Stream s) : base(s, Encoding.ASCII)
        {
            Formatting = Formatting.Indented;
        }
        public XmlFragmentTextWriter(TextWriter t)
            : base(t)
        {
            Formatting = Formatting.Indented;
        }

        public override void WriteStartDocument()
        {
        }
    }
}
