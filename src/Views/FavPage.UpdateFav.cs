using EvvoDex.Models;
using EvvoDex.Services;

namespace EvvoDex.Views
{
    public partial class FavPage
    {
        // a star set elsewhere (the bike rows); the list reloads from DataStore
        public static void UpdateFav(bool isFav, Item item)
        {
            if (isFav)
            {
                DataStore.AddFavorite(item);
            }
            else
            {
                DataStore.RemoveFavorite(item);
            }
        }
    }
}
