using System.Configuration;

namespace GardeRo.Ix.VsAddins.RearrangeImportStatementsAddin
{
    /// <summary>
    /// The orderPositions list of OrderPositionConfigElement entries, keyed by searchText.
    /// </summary>
    public class OrderPositionCollection : ConfigurationElementCollection
    {
        protected override ConfigurationElement CreateNewElement()
        {
            return new OrderPositionConfigElement();
        }

        protected override object GetElementKey(ConfigurationElement element)
        {
            return ((OrderPositionConfigElement)element).Key;
        }
    }
}
