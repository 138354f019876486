using System;

namespace ExchangeSDK.Snippets.CSharp
{
    /// <summary>
    /// Accès à la WebAPI : adresse de base et jeton JWT, lus par myWebApiDownload à chaque requête
    /// </summary>
    public class NewWebApiWrapper
    {
        // Adresse de base sans '/' final : myWebApiDownload y ajoute /info et /download
        public readonly string _serviceUrl;
        public readonly WebApiAuthConfig _authConfig;

        public NewWebApiWrapper(string serviceUrl, string accessToken)
        {
            _serviceUrl = serviceUrl.TrimEnd('/');
            _authConfig = new WebApiAuthConfig { AccessToken = accessToken };
        }

        /// <summary>
        /// Vrai si un jeton est disponible (ce wrapper n'en obtient pas de nouveau)
        /// </summary>
        public bool EnsureTokenValid()
        {
            return _authConfig != null && !string.IsNullOrEmpty(_authConfig.AccessToken);
        }
    }

    /// <summary>
    /// Jeton JWT envoyé en en-tête Authorization: Bearer
    /// </summary>
    public class WebApiAuthConfig
    {
        public string AccessToken { get; set; }
    }
}
