using System;
using System.Net.Http;

namespace Lorvevex.Api
{
    // Retorno do login do Lorvevex: token + identificação do utilizador/licença.
    public class LorvevexLoginResult
    {
        public string Token;
        public int UserId;
        /// <summary>
        /// UserName is the display name and Username is the login name; the two differ only by
        /// letter case, so keep them apart.
        /// </summary>
        public string UserName;     // nome apresentável
        public string Username;     // username do login
        public int TenantId;
        public string TenantNome;
        public LicencaInfo Licenca;
    }

    public class LicencaInfo
    {
        /// <summary>
        /// A licence with no data shows "DEMO". DiasRestantes is null when the remaining days are
        /// unknown.
        /// </summary>
        public string Label = "DEMO";
        public string ExpiresAt;
        public int? DiasRestantes;
        public bool Ok;
        public bool Expirada;
    }

    // Excepção da camada de API do Lorvevex.
    public class LorvevexApiException : Exception
    {
        public LorvevexApiException(string message) : base(message) { }
        public LorvevexApiException(string message, Exception inner) : base(message, inner) { }
    }

    // Resultado da atribuição de número por série ao servidor.
    public class ClaimNumeroResult
    {
        /// <summary>
        /// The number and year are returned separately from the label, so callers can store both
        /// without parsing the label.
        /// </summary>
        public string DocumentLabel;
        public int DocumentNumber;
        public int DocumentYear;
    }
}
