/*
 * Backend constants: a main and an alternative ping endpoint, plus integer timeouts for pings, web
 * requests and internet checks.
 */
namespace Garmerel.Net
{
    public static class Backend_CONST
    {
        public const string PING_URL_MAIN = "http://cdn7.cdnhost.example/ping.txt";
        public const string PING_URL_ALTERNATIVE = "http://cdn2.cdnhost.example/ping.txt";

        public const int PING_REQUEST_TIMEOUT = 3;
        public const int WWW_REQUEST_TIMEOUT = 15;

        public const int INTERNET_CHECK_TIMEOUT = 5;
    }
}
