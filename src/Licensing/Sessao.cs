/*
 * Holds the signed-in session as process-wide static state: Start copies a login result,
 * UpdateLicenca replaces only the licence status, and Clear resets everything. IsAuthenticated
 * depends only on the token, so the other fields are meaningful only between Start and Clear.
 */
using Lorvevex.Api;

namespace Lorvevex.Licensing
{
    // Estado em memória da sessão na API Lorvevex (token + dados da licença do tenant).
    public static class Sessao
    {
        public static string Token { get; private set; }
        public static int UserId { get; private set; }
        public static string UserName { get; private set; }
        public static string Username { get; private set; }
        public static int TenantId { get; private set; }
        public static string TenantNome { get; private set; }
        public static LicenseStatus Licenca { get; private set; }

        public static bool IsAuthenticated => !string.IsNullOrEmpty(Token);

        public static void Start(LorvevexLoginResult login)
        {
            // login must not be null; a null or empty token leaves the session unauthenticated
            // even though the other fields are filled.
            Token = login.Token;
            UserId = login.UserId;
            UserName = login.UserName;
            Username = login.Username;
            TenantId = login.TenantId;
            TenantNome = login.TenantNome;
            // Never null after Start, since FromApi maps missing data to an expired demo; Clear
            // sets it back to null.
            Licenca = LicenseStatus.FromApi(login.Licenca);
        }

        public static void UpdateLicenca(LicenseStatus status)
        {
            Licenca = status;
        }

        public static void Clear()
        {
            Token = null;
            UserId = 0;
            UserName = null;
            Username = null;
            TenantId = 0;
            TenantNome = null;
            Licenca = null;
        }
    }
}
