/*
 * Empty class; its file sits in App's Models subfolder.
 */
namespace App.Models
{
    public class Order
    {
    }
}
