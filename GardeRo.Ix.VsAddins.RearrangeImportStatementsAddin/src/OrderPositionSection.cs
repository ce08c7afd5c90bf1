/*
 * Exposes the configuration section that holds the prefix entries as the "orderPositions"
 * collection, whose child tags are add, clear and remove.
 */
using System.Configuration;

namespace GardeRo.Ix.VsAddins.RearrangeImportStatementsAddin
{
    public class OrderPositionSection : ConfigurationSection
    {
        private OrderPositionConfigElement m_Element = null;

        public OrderPositionSection()
        {
            m_Element = new OrderPositionConfigElement();
        }

        [ConfigurationProperty("orderPositions", IsDefaultCollection = false)]
        [ConfigurationCollection(typeof(OrderPositionCollection),
            AddItemName = "add",
            ClearItemsName = "clear",
            RemoveItemName = "remove")]
        public OrderPositionCollection OrderPositions
        {
            get
            {
                // Entries are returned in file order, which decides the default letters Connect
                // assigns.
                return (OrderPositionCollection)base["orderPositions"];
            }
        }

    }

}
