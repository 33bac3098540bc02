/*
 * Sends queries over WWW and turns replies into callback results. TrySendRequest checks
 * connectivity first. SendRequest builds the address and starts WWWCoroutine on Main.Instance. The
 * coroutine handles timeout, transport error, JSON parse failure and server error as Error. A
 * reply without a redirect gives Ready with its response. A redirect resends the same form to the
 * given host and pid. Both counters are static, so every request shares them.
 */
using System;
using System.Collections;
using System.Net;
using Garmerel.Native.Crossplatform;
using UnityEngine;
using PFExtensions;

namespace Garmerel.Server
{
    public class Server
    {
        public static readonly Server Instance = new Server();
        protected int responseTimeout = 10;

        /// <summary>
        /// Increases with every send and redirect, and numbers the log lines.
        /// </summary>
        private static int _requestCounter = 0;

        /// <summary>
        /// Counts redirects in a row. It is shared across requests and reset when a chain ends.
        /// </summary>
        private static int _redirectCounter = 0;

        /// <summary>
        /// Process a server request with async checking connection
        /// </summary>
        public void TrySendRequest<T>(Query query, Action<Request.ResponseStatus, T> callback)
        {
            // Sending is deferred until the connectivity check calls one of these two actions.
            Action onInternet = () => SendRequest(query, callback);

            Action onNoInternet = () =>
            {
                if (callback != null)
                {
                    callback(Request.ResponseStatus.Error, default(T));
                }
            };

            DeviceInfo.CheckInternet(onInternet, onNoInternet);
        }

        /// <summary>
        /// Process a server request without checking connection
        /// </summary>
        private void SendRequest<T>(Query query, Action<Request.ResponseStatus, T> callback)
        {
            _requestCounter++;
            try
            {
                // The address is the server base for the platform followed by the method name and
                // a slash.
                var address = GetServerAddress(query.platform) + query.method + "/";
                var state = new RequestState<T> {query = query, callback = callback, counter = _requestCounter};

                DebugLog(ColorType.Request, DirectionType.Request, state.counter, address);

                // Posting the query form. Construction failures fall to the catch blocks, which
                // report Error.
                var www = new WWW(address, query.GetForm());

                // The coroutine runs on Main.Instance because this class is not a MonoBehaviour.
                Main.Instance.StartCoroutine(WWWCoroutine(www, state));
            }
            catch (WebException webException)
            {
                Debug.Log(webException);

                if (callback != null)
                {
                    callback(Request.ResponseStatus.Error, default(T));
                }
            }
            catch (Exception exception)
            {
                Debug.Log(exception);

                if (callback != null)
                {
                    callback(Request.ResponseStatus.Error, default(T));
                }
            }
        }

        private IEnumerator WWWCoroutine<T>(WWW www, RequestState<T> requestState)
        {
            // Polls each frame. Once the elapsed GetTimestamp difference exceeds responseTimeout
            // (10), the request is disposed and reported as Error.
            int lastTime = PFExtension.GetTimestamp();
            while (!www.isDone)
            {
                int time = PFExtension.GetTimestamp() - lastTime;
                if (time > responseTimeout)
                {
                    www.Dispose();

                    DebugLog(ColorType.Error, DirectionType.Response, requestState.counter, "Request timeout! Response longer then " + responseTimeout + " s.", lastTime);
                    if (requestState.callback != null)
                    {
                        requestState.callback(Request.ResponseStatus.Error, default(T));
                    }

                    yield break;
                }
                yield return null;
            }

            // The request is already done here, so this yield only waits one more frame.
            yield return www;

            if (www.error != null)
            {
                DebugLog(ColorType.Error, DirectionType.Response, requestState.counter, www.error, lastTime);
                // Every terminal branch resets the redirect chain, so the next request starts from
                // zero.
                _redirectCounter = 0;
                if (requestState.callback != null)
                {
                    requestState.callback(Request.ResponseStatus.Error, default(T));
                }

                yield break;
            }

            ResponseData<T> responseToken;

            try
            {
                // Parse failures are caught so the callback still gets Error instead of the
                // coroutine stopping silently.
                responseToken = JsonUtility.FromJson<ResponseData<T>>(www.text);
            }
            catch (Exception exception)
            {
                Debug.Log(exception);
                DebugLog(ColorType.Error, DirectionType.Response, requestState.counter, www.text, lastTime);
                _redirectCounter = 0;
                if (requestState.callback != null)
                {
                    requestState.callback(Request.ResponseStatus.Error, default(T));
                }

                yield break;
            }

            // Any error block that differs from its default marks a server-side failure, even if
            // the HTTP call succeeded.
            if (!Equals(responseToken.error, default(ErrorData)))
            {
                DebugLog(ColorType.Error, DirectionType.Response, requestState.counter, "[Server Error] " + www.text, lastTime);
                _redirectCounter = 0;
                if (requestState.callback != null)
                {
                    requestState.callback(Request.ResponseStatus.Error, default(T));
                }

                yield break;
            }

            //если нет редиректа то заканчиваем
            if (Equals(responseToken.redirect, default(RedirectData)))
            {
                DebugLog(ColorType.Success, DirectionType.Response, requestState.counter, www.text, lastTime);
                _redirectCounter = 0;
                if (requestState.callback != null)
                {
                    requestState.callback(Request.ResponseStatus.Ready, responseToken.response);
                }

                yield break;
            }
            //если есть редирект обрабатываем
            else
            {
                DebugLog(ColorType.Redirect, DirectionType.Response, requestState.counter, www.text, lastTime);

                // The check runs before the increment. From 0, three redirects are followed
                // (counter 1, 2, 3), and a fourth is rejected.
                if (_redirectCounter > 2)
                {
                    DebugLog(ColorType.Error, DirectionType.Response, requestState.counter, "Redirect count " + _redirectCounter, lastTime);
                    _redirectCounter = 0;
                    if (requestState.callback != null)
                    {
                        requestState.callback(Request.ResponseStatus.Error, default(T));
                    }

                    yield break;
                }

                _redirectCounter++;
                _requestCounter++;

                // RequestState is a struct, so this new number travels only into the copy handed
                // to the next coroutine.
                requestState.counter = _requestCounter;

                // The redirect keeps the original platform and method and swaps in the redirect's
                // host and pid.
                var serverAddress = GetServerAddress(requestState.query.platform, responseToken.redirect.host, responseToken.redirect.pid) + requestState.query.method + "/";

                DebugLog(ColorType.Redirect, DirectionType.Request, requestState.counter, serverAddress);

                var wwwRedirect = new WWW(serverAddress, requestState.query.GetForm());
                Main.Instance.StartCoroutine(WWWCoroutine(wwwRedirect, requestState));
            }
        }

        /// <summary>
        /// Builds https, then the host, then "td-" plus the platform as a path segment, then the
        /// pid segment only when pid is non-empty.
        /// </summary>
        protected static string GetServerAddress(string platform, string host = "api.gameserver.example", string pid = "", bool test = false )
        {
            string address = "https://" + host + "/";
            address += "td-";
            address += platform + "/";
            address += pid == string.Empty ? string.Empty : pid + "/";
            return address;
        }

        enum ColorType
        {
            Request,
            Success,
            Error,
            Redirect
        }

        enum DirectionType
        {
            Request,
            Response
        }

        /// <summary>
        /// Writes the direction arrow, "[#n]", the seconds elapsed for responses, and data cut to
        /// 10000 characters.
        /// </summary>
        void DebugLog(ColorType colorType, DirectionType directionType, int requestCounter, string data, int timer = 0)
        {
            string colorStart = string.Empty;

            // Color tags are closed only if colorStart is non-empty.
            string colorEnd = String.IsNullOrEmpty(colorStart) ? string.Empty : "</color>";
            string direction = string.Empty;
            switch (directionType)
            {
                case DirectionType.Request:
                    direction = ">>>>> ";
                    break;
                case DirectionType.Response:
                    direction = "<<<<< ";
                    break;
                default:
                    throw new ArgumentOutOfRangeException("directionType", directionType, null);
            }

            string counter = "[#" + requestCounter + "] ";
            // timer is the start timestamp, so the elapsed time is now minus start. Requests show
            // no timer.
            string requestTimer = (directionType == DirectionType.Response) ? "[" + (PFExtension.GetTimestamp() - timer) + "s]" : string.Empty;
            var formatedData = data.Substring(0, Math.Min(10000, data.Length));
            string result = colorStart + direction + counter + requestTimer + formatedData + colorEnd;
            Debug.Log(result);
        }
    }
}
