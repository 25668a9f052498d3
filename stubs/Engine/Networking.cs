// Stand-in for Unity's web requests (UnityEngine.WWW, UnityEngine.Networking): a real HTTP GET, answered
// before the constructor returns, so a coroutine that yields it goes on in the next frame.
using System;
using System.Net;
using System.Net.Http;

namespace UnityEngine
{
    public class WWW
    {
        static readonly HttpClient client = new HttpClient();
        public string error;

        public WWW(string url)
        {
            try
            {
                // Blocks until answered; Unity's WWW downloads in the background.
                var response = client.Send(new HttpRequestMessage(HttpMethod.Get, url));
                if (!response.IsSuccessStatusCode)
                    error = (int)response.StatusCode + " " + response.ReasonPhrase;
            }
            catch (Exception e)
            {
                error = e.Message;
            }
        }
    }
}

namespace UnityEngine.Networking
{
    public static class UnityWebRequest
    {
        public static string EscapeURL(string s) => WebUtility.UrlEncode(s);
    }
}
