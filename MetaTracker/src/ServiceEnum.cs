/*
 * Lists the external services a user can pick for each data type.
 */
namespace MetaTracker
{
    public enum ServiceEnum
    {
        None,
        Withings,
        FatSecret,
        Fitbit
    }
}
