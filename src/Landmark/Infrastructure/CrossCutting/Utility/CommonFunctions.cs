namespace Landmark.Infrastructure.CrossCutting.Utility
{
    /// <summary>
    /// Empty: FTPSubscriptionController names it in a "using static" but uses none of its
    /// members (its ConvertToBytes is a local function of its own).
    /// </summary>
    public static class CommonFunctions
    {
    }
}
