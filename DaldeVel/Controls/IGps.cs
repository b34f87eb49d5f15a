/*
 * Declares a GPS contract: a bool-returning check plus a separate activation call.
 */
namespace DaldeVel.Controls
{
    public interface IGps
    {
        bool GPSEnable();
        void GPSActive();
    }
}
