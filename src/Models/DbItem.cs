namespace EvvoDex.Models
{
    // a row kept by a UserDataSave store
    public class DbItem
    {
    }
}
