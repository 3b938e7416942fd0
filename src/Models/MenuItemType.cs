/*
 * Navigation menu destinations, with None as the enum's default value.
 */
namespace EvvoDex.Models
{
    public enum MenuItemType
    {
        None,
        Cars,
        Bikes,
        Boats,
        Caravans,
        Results,
        Shopping,
        Favorites,
        History,
        Settings,
        About
    }
}
