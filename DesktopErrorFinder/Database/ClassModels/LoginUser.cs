/*
 * Holds a signed-in user's identity, token and premium flag; only IsPremium can change after
 * creation.
 */
namespace DesktopErrorFinder.Database.ClassModels
{
    public class LoginUser 
    {
        public string UserId { get; init; } = "";
        public string UserName  { get; init; } = "";
        public bool IsPremium { get; set; }
        public string UserToken { get; init; } = "";
    }
}
