/*
 * Async contract for saving DbItem records, with removal keyed by URL and queries filtered by a
 * delegate predicate.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace EvvoDex.Models
{
    public interface UserDataSave
    {
        Task<IEnumerable<DbItem>> GetItemsAsync();
        Task<bool> AddItem(DbItem item);
        Task<bool> AlreadyAddedItem(DbItem item);
        Task<bool> RemoveItemAsync(String url);
        Task<IEnumerable<DbItem>> QueryItemAsync(Func<DbItem, bool> predicate);
    }
}
