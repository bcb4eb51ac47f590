using System.Xml;

namespace Source.Provider
{
    /// <summary>
    /// Collects one section: writes its TABLE elements
    /// </summary>
    public interface ICollector
    {
        void Collect(XmlWriter writer);
    }
}
