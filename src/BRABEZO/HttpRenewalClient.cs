using System;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;
using Newtonsoft.Json.Linq;

namespace BRABEZO
{
    public static class HttpRenewalClient
    {
        /// <summary>
        /// A single shared instance lets connections be reused across calls.
        /// </summary>
        private static readonly HttpClient client = CreateClient();

        private static HttpClient CreateClient()
        {
            return new HttpClient
            {
                Timeout = TimeSpan.FromSeconds(30)
            };
        }

        public static async Task<JObject> PostJsonAsync(string baseHost, string endpoint, JObject payload)
        {
            if (string.IsNullOrEmpty(baseHost))
            {
                // A null or empty host returns here, before any URL or request body is built.
                return new JObject
                {
                    ["Result"] = "NetworkError",
                    ["Detail"] = "BaseHost je prazan."
                };
            }

            // Sve pozive koje šaljemo imaju isti format URL putanje:
            // https://{BaseHost}/qcav3/def/{endpoint}
            string path = "https://" + baseHost + "/qcav3/def/" + endpoint;

            StringContent content = new StringContent(payload.ToString(), Encoding.UTF8, "application/json");

            try
            {
                HttpResponseMessage response = await client.PostAsync(path, content);

                // The body is read even for failure statuses, so it can be returned with the
                // error.
                string responseBody = await response.Content.ReadAsStringAsync();

                // Any non-2xx status becomes HttpError, carrying the numeric code and the raw
                // body.
                if (!response.IsSuccessStatusCode)
                {
                    return new JObject
                    {
                        ["Result"] = "HttpError",
                        ["StatusCode"] = (int)response.StatusCode,
                        ["Body"] = responseBody
                    };
                }

                try
                {
                    // A successful body that is not a JSON object, such as an array or plain text,
                    // makes Parse throw and is reported as InvalidServerResponse.
                    return JObject.Parse(responseBody);
                }
                catch
                {
                    return new JObject
                    {
                        ["Result"] = "InvalidServerResponse",
                        ["Body"] = responseBody
                    };
                }
            }
            catch (TaskCanceledException)
            {
                // HttpClient reports its 30-second Timeout being exceeded as a
                // TaskCanceledException.
                return new JObject { ["Result"] = "Timeout" };
            }
            catch (HttpRequestException e)
            {
                return new JObject
                {
                    ["Result"] = "NetworkError",
                    ["Detail"] = e.Message
                };
            }
            catch (Exception e)
            {
                // Any other exception is reported as ClientError, with its message.
                return new JObject
                {
                    ["Result"] = "ClientError",
                    ["Detail"] = e.Message
                };
            }
        }
    }
}
