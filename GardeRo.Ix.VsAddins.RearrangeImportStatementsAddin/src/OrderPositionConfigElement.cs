/*
 * Defines one configuration entry that pairs a namespace prefix to look for with the text that
 * orders it, storing both in the base ConfigurationElement property table under the attribute
 * names "searchText" and "orderText".
 */
using System.Configuration;

namespace GardeRo.Ix.VsAddins.RearrangeImportStatementsAddin
{
    public class OrderPositionConfigElement : ConfigurationElement
    {
        public OrderPositionConfigElement(
            string searchText,
            string orderText)
        {
            SearchText = searchText;
            OrderText = orderText;
        }

        public OrderPositionConfigElement()
        {
        }
        
        public string Key
        {
            get { return SearchText; }
        }

        /// <summary>
        /// Required and marked as the element key, so the configuration system identifies entries
        /// by this value.
        /// </summary>
        [ConfigurationProperty("searchText", IsRequired = true, IsKey = true)]
        public string SearchText
        {
            get
            {
                return (string)base["searchText"];
            }
            set
            {
                base["searchText"] = value;
            }
        }
        
        /// <summary>
        /// Optional; when empty, Connect assigns the next letter from A and appends a trailing
        /// period.
        /// </summary>
        [ConfigurationProperty("orderText", IsRequired = false, IsKey = false)]
        public string OrderText
        {
            get
            {
                return (string)base["orderText"];
            }
            set
            {
                base["orderText"] = value;
            }
        }
    }
}
