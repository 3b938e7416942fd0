namespace EvvoDex.Interface
{
    // BoatPage takes one (optional, never called)
    public interface AddToFixItem
    {
    }
}
