namespace Landmark.Infrastructure.CrossCutting.Utility
{
    /// <summary>
    /// Shared helper functions. FTPSubscriptionController imports it with "using static"; it
    /// calls none of its members, so the class carries none.
    /// </summary>
    public static class CommonFunctions
    {
    }
}
