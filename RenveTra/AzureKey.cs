namespace RenveTra
{
    /// <summary>
    /// Push notification registration: the platform start puts the device token here, and sign-in
    /// and log-out send it to the server.
    /// </summary>
    public static class AzureKey
    {
        public static string deviceToken;
    }
}
