/*
 * Hands out HttpClient instances for the named "Website.PublicServerAPI" registration; each read
 * of Client asks the factory for a client.
 */
using System.Net.Http;
using System.Net.Http.Headers;

namespace Website.Client.Services
{
    public class PublicHttp
    {
        private IHttpClientFactory httpClientFactory;

        public PublicHttp(IHttpClientFactory httpClientFactory)
        {
            this.httpClientFactory = httpClientFactory;
        }

        public HttpClient Client { get => httpClientFactory.CreateClient("Website.PublicServerAPI"); }
    }
}
