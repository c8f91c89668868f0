using System.Text;
using System.Xml;
using System.IO;

namespace melsanix
{
    /// <summary>
    /// This class derived from <see cref="XmlTextWriter"/> will not output the
    /// XML declaration for the XML output.
    /// </summary>
    public class XmlFragmentTextWriter : XmlTextWriter
    {
        /// <summary>
        /// Creates new instance of the <see cref="XmlFragmentTextWriter"/> class using
        ///  the supplied stream.
        /// </summary>
        /// <param name="s">The stream to write to.</param>
        public XmlFragmentTextWriter(Stream s)
            : base(s, new UTF8Encoding(false))
        {
            // The stream constructor writes UTF-8 without a byte order mark, which is what the
            // reader assumes for a fragment with no declaration; characters outside ASCII arrive
            // intact.
            Formatting = System.Xml.Formatting.Indented;
        }

        /// <summary>
        /// Creates new instance of the <see cref="XmlFragmentTextWriter"/> class using
        ///  the supplied writer.
        /// </summary>
        /// <param name="t">The text writer to write to.</param>
        public XmlFragmentTextWriter(TextWriter t)
            : base(t)
        {
            // The encoding here comes from the supplied TextWriter.
            Formatting = System.Xml.Formatting.Indented;
        }

        /// <summary>
        /// This method overrides <see cref="XmlTextWriter.WriteStartDocument()"/>.
        /// </summary>
        public override void WriteStartDocument()
        {
        }
    }
}
