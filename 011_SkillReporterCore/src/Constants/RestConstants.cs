namespace SkillReporter.Core.Constants
{
    public static class RestConstants
    {
        /// <summary>
        /// Web shop of the connect service, where an administrator upgrades the subscription.
        /// </summary>
        public const string ConnectWebBase = "http://127.0.0.1:5080";

        public static string ImpersonateUserURI(string token, string packageId) => $"{ConnectWebBase}/impersonate?token={token}&packageId={packageId}";
    }
}
