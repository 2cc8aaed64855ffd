/*
 * Converts the licence block of a login response into a status object and formats it as a
 * window-title suffix. FromApi supplies defaults for missing data, and TitleSuffix picks its text
 * from the expired flag first, then the day count.
 */
using System;
using System.Globalization;
using Lorvevex.Api;

namespace Lorvevex.Licensing
{
    // Mapeia a resposta do bloco "licenca" do servidor Lorvevex.
    public class LicenseStatus
    {
        public bool Ok;
        public string Label = "DEMO";
        public bool Expired;
        public DateTime? ExpiresAt;
        public int? DaysRemaining;

        // Sufixo para o titulo da janela principal.
        public string TitleSuffix()
        {
            // Expired wins even when DaysRemaining has a value, e.g. Label DEMO gives "DEMO
            // expirada".
            if (Expired)
                return string.Format(CultureInfo.InvariantCulture, "{0} expirada", Label);

            if (!DaysRemaining.HasValue)
                return Label;

            // Singular only for exactly one day: 1 gives "DEMO 1 dia restante", 5 gives "DEMO 5
            // dias restantes".
            return string.Format(CultureInfo.InvariantCulture, "{0} {1} {2} {3}",
                Label, DaysRemaining, DaysRemaining == 1 ? "dia" : "dias",
                DaysRemaining == 1 ? "restante" : "restantes");
        }

        public static LicenseStatus FromApi(LicencaInfo info)
        {
            if (info == null)
            {
                // Missing licence data is treated as an expired, not-ok demo.
                return new LicenseStatus { Ok = false, Expired = true, Label = "DEMO" };
            }

            DateTime? expiresAt = null;
            if (!string.IsNullOrWhiteSpace(info.ExpiresAt))
            {
                // An unparseable date leaves ExpiresAt null without raising any error.
                if (DateTime.TryParse(info.ExpiresAt, CultureInfo.InvariantCulture,
                    DateTimeStyles.None, out DateTime parsed))
                {
                    expiresAt = parsed;
                }
            }

            return new LicenseStatus
            {
                Ok = info.Ok,
                Expired = info.Expirada,
                Label = string.IsNullOrWhiteSpace(info.Label) ? "DEMO" : info.Label,
                ExpiresAt = expiresAt,
                DaysRemaining = info.DiasRestantes
            };
        }
    }
}
