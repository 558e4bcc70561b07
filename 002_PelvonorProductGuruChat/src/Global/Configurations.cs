/*
 * Gathers app-wide constants: route paths, the list of permission claim names, and a list of
 * allowed accounts. The JWT, pid and token id are not stored here. Each property forwards to
 * CircuitState.Current, so callers read and write that object's values through this static facade.
 */
namespace Pelvonor.Product.Guru.Chat.Global
{
    public static class Configurations
    {
        public const string HomePage = "/";
        public const string StartPage = "/ChatBots";
        public const string AccessDeniedPage = "/Errors/AccessDenied";
        /// <summary>
        /// ErrorPage and NotFoundPage hold the same path as AccessDeniedPage.
        /// </summary>
        public const string ErrorPage = "/Errors/AccessDenied";
        public const string NotFoundPage = "/Errors/AccessDenied";



        /// <summary>
        /// Each getter and setter goes through CircuitState.Current on every access, so the value
        /// seen depends on which state object that returns at the time.
        /// </summary>
        public static string? JwtToken { get => CircuitState.Current.JwtToken; set => CircuitState.Current.JwtToken = value; }
        public static string? Pid { get => CircuitState.Current.Pid; set => CircuitState.Current.Pid = value; }
        public static Guid TokenId { get => CircuitState.Current.TokenId; set => CircuitState.Current.TokenId = value; }

        /// <summary>
        /// Claim names written as display text, spaces included.
        /// </summary>
        public static readonly List<string> Claims = new List<string>()
        {
            "Chat with Bots",
            "Create Bots",
            "Update Bots",
            "Supplementary Instructions",
            "List Users",
            "Create Users",
            "Build Documents",
            "Save Response",
            "Share Response",
            "Guru Vision",
            "Notifications"
        };

        /// <summary>
        /// Public and not readonly, so other code can replace or change this list at runtime.
        /// </summary>
        public static List<string> Allowed = new List<string>()
{
    "user.one@corp.example",
    "user.two@corp.example",
    "user.three@corp.example",
    "user.four@corp.example",
    "user.five@corp.example",
    "user.six@corp.example",
    "user.seven@corp.example",
    "admin@pelvonor.example"
};

    }
}
