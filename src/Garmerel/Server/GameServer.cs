/*
 * Sends backend requests through Unity's WWW and reports each outcome to a typed callback.
 * TrySendRequest checks connectivity first. SendRequest builds the endpoint from the platform and
 * method and posts the query form. WWWCoroutine, run on Main.Instance, waits with a timeout,
 * parses the JSON envelope, and then returns the response, reports an error, or posts the same
 * query again to a redirect host. Static counters number each request for the log and cap
 * consecutive redirects across all requests.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Net;
using System.Security.Cryptography;
using System.Text;
using PFExtensions;
using Garmerel.Native.Crossplatform;
using UnityEngine;

namespace Garmerel.Server
{
    public class GameServer
    {
        /// <summary>
        /// A single shared instance; the counters are static anyway.
        /// </summary>
        public static readonly GameServer Instance = new GameServer();
		/// <summary>
		/// Appended after the sorted parameters in GetSignature before hashing, so changing it
		/// changes every signature produced.
		/// </summary>
		private static string SERVER_SIGNATURE = "YOUR_SERVER_SIGNATURE";

        private enum ColorType
        {
            Request,
            Success,
            Error,
            Redirect
        }

        private enum DirectionType
        {
            Request,
            Response,
        }

        /// <summary>
        /// Carries the query, callback and log number into the coroutine. Because it is a struct it
        /// is copied, so renumbering on a redirect changes only the copy passed on.
        /// </summary>
        private struct RequestState<T>
        {
            public Query query;
            public Action<ResponseStatus, T> callback;
            public int counter;
        }

        public enum ResponseStatus
        {
            Ready,
            Error
        }

        /// <summary>
        /// Incremented for every request and every redirect, giving each log line a running number.
        /// </summary>
        private static int _requestCounter = 0;
        /// <summary>
        /// Counts redirects followed in a row. Every result reached after the transfer completes
        /// resets it to zero.
        /// </summary>
        private static int _redirectCounter = 0;

        /// <summary>
        /// Calls SendRequest only when DeviceInfo reports a connection. Otherwise the callback, if
        /// any, gets Error with default(T) and nothing is sent.
        /// </summary>
        public void TrySendRequest<T>(Query query, Action<ResponseStatus, T> callback)
        {
            Action hasInternet = () => SendRequest(query, callback);
            Action noInternet = () => { if (callback != null) callback(ResponseStatus.Error, default(T)); };

            DeviceInfo.CheckInternet(hasInternet, noInternet);
        }


        private void SendRequest<T>(Query query, Action<ResponseStatus, T> callback)
        {
            // Incremented before the try, so a request that throws still uses up a number.
            _requestCounter++;

            try
            {
                // The URL ends with the method name and a slash, for example
                // .../td-platform/method/ when no pid is given.
                string serverAddress = GetServerAddress(query.platform) + query.method + "/";

                var request = new RequestState<T>
                {
                    query = query,
                    callback = callback,
                    counter = _requestCounter
                };

                DebugLog(ColorType.Request, DirectionType.Request, request.counter, serverAddress + query.GetString());
                // Passing a WWWForm makes WWW send a POST; the query string is built only for the
                // log line above.
                WWW www = new WWW(serverAddress, query.GetForm());
                // This class is not a MonoBehaviour, so the coroutine is hosted on the Main
                // instance.
                Main.Instance.StartCoroutine(WWWCoroutine(www, request));
            }
            catch (WebException e)
            {
                Debug.Log(e);
                if (callback != null)
                {
                    callback(ResponseStatus.Error, default(T));
                }
                return;
            }
            catch (Exception e)
            {
                Debug.Log(e);
                if (callback != null)
                {
                    callback(ResponseStatus.Error, default(T));
                }
                return;
            }
        }

        private IEnumerator WWWCoroutine<T>(WWW www, RequestState<T> requestState)
        {
            // Start timestamp in PFExtension.GetTimestamp units. DebugLog subtracts it again to
            // print the elapsed time.
            int t = PFExtension.GetTimestamp();
            // Polls once per frame instead of yielding on the WWW directly, so that the elapsed
            // time can be checked on each pass.
            while (!www.isDone)
            {
                int time = PFExtension.GetTimestamp() - t;
                // Once the timeout is passed, the transfer is disposed and the callback gets
                // Error; no parsing or redirect follows.
                if (time > Garmerel.Net.Backend_CONST.WWW_REQUEST_TIMEOUT)
                {
                    www.Dispose();
                    DebugLog(ColorType.Error, DirectionType.Response, requestState.counter, "Request timeout! Response longer then " + time + " s.", t);
                    if (requestState.callback != null)
                    {
                        requestState.callback(ResponseStatus.Error, default(T));
                    }
                    yield break;
                }

                yield return new WaitForEndOfFrame();
            }

            yield return www;

            // Transport or HTTP errors reported by WWW end the request before the body is parsed.
            if (!string.IsNullOrEmpty(www.error))
            {
                DebugLog(ColorType.Error, DirectionType.Response, requestState.counter, www.error, t);
                _redirectCounter = 0;
                if (requestState.callback != null)
                {
                    requestState.callback(ResponseStatus.Error, default(T));
                }
                yield break;
            }

            ResponseData<T> responseToken;
            try
            {
                // The body is a JSON envelope with response, error and redirect fields. Malformed
                // JSON lands in the catch below and is logged in full.
                responseToken = JsonUtility.FromJson<ResponseData<T>>(www.text);
            }
            catch (Exception e)
            {
                Debug.Log(e);
                DebugLog(ColorType.Error, DirectionType.Response, requestState.counter, www.text, t);
                _redirectCounter = 0;
                if (requestState.callback != null)
                {
                    requestState.callback(ResponseStatus.Error, default(T));
                }
                yield break;
            }

            // A non-default error object means the server rejected the call even though the
            // transfer itself succeeded.
            if (!Equals(responseToken.error, default(ErrorData)))
            {
                DebugLog(ColorType.Error, DirectionType.Response, requestState.counter, "[Server Error] " + www.text, t);
                _redirectCounter = 0;
                if (requestState.callback != null)
                {
                    requestState.callback(ResponseStatus.Error, default(T));
                }
                yield break;
            }

            // No redirect object means a normal reply, so the callback gets Ready with the parsed
            // response.
            if (Equals(responseToken.redirect, default(RedirectData)))
            {
                DebugLog(ColorType.Success, DirectionType.Response, requestState.counter, www.text, t);
                _redirectCounter = 0;
                if (requestState.callback != null)
                {
                    requestState.callback(ResponseStatus.Ready, responseToken.response);
                }
                yield break;
            }

            DebugLog(ColorType.Redirect, DirectionType.Response, requestState.counter, www.text, t);

            // The limit is checked before the increment. Counts 0, 1 and 2 are followed, so the
            // fourth redirect reply in a row fails with Error.
            if (_redirectCounter > 2)
            {
                DebugLog(ColorType.Error, DirectionType.Response, requestState.counter, "Redirect count " + _redirectCounter, t);
                _redirectCounter = 0;
                if (requestState.callback != null)
                {
                    requestState.callback(ResponseStatus.Error, default(T));
                }
                yield break;
            }

            // A redirect gets a fresh log number but keeps the original query and callback.
            _redirectCounter++;
            _requestCounter++;
            requestState.counter = _requestCounter;

            #region SendRequestRedirect
            // The redirect's host and pid replace the defaults and the same form is posted again;
            // this coroutine ends after starting the next one.
            string serverAddress = GetServerAddress(requestState.query.platform, responseToken.redirect.host, responseToken.redirect.pid) + requestState.query.method + "/";
            DebugLog(ColorType.Redirect, DirectionType.Request, requestState.counter, serverAddress + requestState.query.GetString());
            WWW wwwRedirect = new WWW(serverAddress, requestState.query.GetForm());
            Main.Instance.StartCoroutine(WWWCoroutine(wwwRedirect, requestState));
            #endregion
        }

        private static string GetServerAddress(string platform, string host = "td.server.example", string pid = "", bool test = false)
        {
            string address = "https://" + host + "/";
            address += "td-";
            address += platform + "/";
            address += string.IsNullOrEmpty(pid) ? string.Empty : pid + "/";

            return address;
        }

        /// <summary>
        /// Writes one log line made of a direction arrow, the [#n] request number, the elapsed time
        /// for responses, and the data cut to at most 10000 characters.
        /// </summary>
        private void DebugLog(ColorType colorType, DirectionType directionType, int requestCounter, string data, int timer = 0)
        {
            string colorOpen = string.Empty;
            // A closing tag is added only when an opening color is set; with the empty opening
            // used here, both stay empty.
            string colorClose = string.IsNullOrEmpty(colorOpen) ? string.Empty : "</color>";

            string directionString = string.Empty;
            switch (directionType)
            {
                case DirectionType.Request:
                    directionString = ">>>>> ";
                    break;
                case DirectionType.Response:
                    directionString = "<<<<< ";
                    break;
                default:
                    // Only the two DirectionType values are handled; any other value cast to the
                    // enum throws.
                    throw new ArgumentOutOfRangeException("directionType", directionType, null);
            }

            string requestCounterString = "[#" + requestCounter + "] ";
            // Responses show the current timestamp minus the start. Request lines pass no timer
            // and show none.
            string timerString = directionType == DirectionType.Response ? "[" + (PFExtension.GetTimestamp()- timer).ToString() + "s]" : string.Empty;

            // Math.Min keeps Substring in range for short data, so a 50-character body is logged
            // whole.
            string logData = data.Substring(0, Math.Min(10000, data.Length));
            
            Debug.Log(colorOpen + directionString + requestCounterString + timerString + logData + colorClose);
        }
        
        /// <summary>
        /// Builds a request signature from the auth string, with %22 turned back into quotes, and
        /// every key=value pair. These are sorted, each is followed by &amp;, SERVER_SIGNATURE is
        /// appended, and the whole string is MD5-hashed.
        /// </summary>
        private static string GetSignature(string authvars, Dictionary<string, string> queryDict)
		{
			string result = string.Empty;

			string[] signatureQuery = new string[queryDict.Count + 1];
			authvars = authvars.Replace("%22", "\"");
			signatureQuery[0] = authvars;
			int index = 1;
			foreach (KeyValuePair<string, string> keyValue in queryDict)
			{
				string queryLine = keyValue.Key + "=" + keyValue.Value;
				signatureQuery[index] = queryLine;
				index++;
			}
			// Ordinal sorting compares character codes, so uppercase sorts before lowercase and
			// culture has no effect. For example, authvars z with a=1 and b=2 gives a=1&b=2&z&
			// before the constant.
			Array.Sort(signatureQuery, StringComparer.Ordinal);

			foreach (string queryLine in signatureQuery)
			{
				result += queryLine + "&";
			}
			result += SERVER_SIGNATURE;
			MD5 md5 = MD5.Create();
			byte[] hash = md5.ComputeHash(Encoding.UTF8.GetBytes(result));

			StringBuilder sb = new StringBuilder();
			for (index = 0; index < hash.Length; index++)
			{
				// x2 writes each byte as two lowercase hex digits, giving 32 characters for the
				// 16-byte MD5 hash.
				sb.Append(hash[index].ToString("x2"));
			}
			result = sb.ToString();

			return result;
		}
	}
}
