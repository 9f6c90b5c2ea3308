// Stand-in for the Windows Runtime XML DOM (Windows.Data.Xml.Dom), which exists only on Windows:
// only what the program calls, handing on to System.Xml.
namespace Windows.Data.Xml.Dom
{
    public interface IXmlNode
    {
        string InnerText { get; }
    }

    public sealed class XmlDocument
    {
        private readonly System.Xml.XmlDocument _document = new System.Xml.XmlDocument();

        public void LoadXml(string xml) { _document.LoadXml(xml); }

        public IXmlNode SelectSingleNode(string xpath)
        {
            System.Xml.XmlNode node = _document.SelectSingleNode(xpath);
            return node == null ? null : new XmlNode(node);
        }

        private sealed class XmlNode : IXmlNode
        {
            private readonly System.Xml.XmlNode _node;
            public XmlNode(System.Xml.XmlNode node) { _node = node; }
            public string InnerText { get { return _node.InnerText; } }
        }
    }
}
