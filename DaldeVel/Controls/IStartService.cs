/*
 * Declares paired Start and Stop calls, each naming its target service by string.
 */
namespace DaldeVel.Controls
{
    public interface IStartService
    {
        void Start(string service);
        void Stop(string service);
    }
}
