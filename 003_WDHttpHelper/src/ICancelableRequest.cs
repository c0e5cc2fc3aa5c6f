/*
 * Lets callers stop an in-progress request without knowing its concrete type.
 */
namespace WDHttpHelper
{
    public interface ICancelableRequest
    {
        void CancelRequest();
    }
}
