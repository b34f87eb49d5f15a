namespace DaldeVel.Droid
{
    public static class Constants
    {
        /// <summary>
        /// Log tag of the head's services.
        /// </summary>
        public const string TAG = "DaldeVel";
    }
}
