/*
 * Listing categories that a search can target, stored in Item.Type.
 */
namespace EvvoDex.Models
{
    public enum ItemType
    {
        CarsType,
        BikesType,
        BoatsType,
        CaravanTypes,
        ShoppingTypes
    }
}
