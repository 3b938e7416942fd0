using System;

namespace EvvoDex.Services.Account_Related_Services
{
    // Stand-in: the account's favourites database (sign-in) is not rebuilt; nothing is sent.
    public class ToggleFavorite
    {
        public void ToggleFavoriteMethod(int userID, string itemID, bool favorite)
        {
            // Writes one console line only. Local favourites live in DataStore.
            Console.WriteLine("favourite " + itemID + " " + favorite + " for user " + userID + ": not sent, no sign-in");
        }
    }
}
