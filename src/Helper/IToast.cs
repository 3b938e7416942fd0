/*
 * Contract for showing a short message; ToastService implements it as a short toast.
 */
namespace EvvoDex.Helper
{
    public interface IToast
    {
        void Show(string message);
    }
}
