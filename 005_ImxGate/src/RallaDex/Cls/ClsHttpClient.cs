using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Threading.Tasks;

namespace ClsHttpClient
{
    /// <summary>
    /// Client HTTP asincrono: invia i campi come form POST e consegna il corpo della risposta con
    /// DataReceived, oppure l'errore con ClientError. Gli eventi arrivano da un thread del pool.
    /// </summary>
    public class ClsHttpClient
    {
        public delegate void ClientErrorEventHandler(Exception Exc, string ErrorString);
        public delegate void DataReceivedEventHandler(byte[] buffer);

        public event ClientErrorEventHandler ClientError;
        public event DataReceivedEventHandler DataReceived;

        private static readonly HttpClient client = new HttpClient() { Timeout = TimeSpan.FromSeconds(30) };

        public void GetStringFromUriWithPOST(string uri, List<KeyValuePair<string, string>> fields)
        {
            _ = PostAsync(uri, fields);
        }

        private async Task PostAsync(string uri, List<KeyValuePair<string, string>> fields)
        {
            byte[] buffer;
            try
            {
                using HttpResponseMessage response = await client.PostAsync(uri, new FormUrlEncodedContent(fields)).ConfigureAwait(false);
                response.EnsureSuccessStatusCode();
                buffer = await response.Content.ReadAsByteArrayAsync().ConfigureAwait(false);
            }
            catch (Exception ex)
            {
                ClientError?.Invoke(ex, ex.Message);
                return;
            }
            DataReceived?.Invoke(buffer);
        }
    }
}
