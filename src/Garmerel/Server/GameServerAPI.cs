/*
 * Static wrappers for calls to the game server. Each method builds a Query with
 * DeviceInfo.Platform and a method name, adds string parameters, and passes it to
 * GameServer.Instance.TrySendRequest along with a reply type. The nested [Serializable] classes
 * describe only the part of each JSON reply that a method reads. Apart from SaveToServer, each
 * method wraps the caller's callback in a lambda. The lambda does nothing when the callback is
 * null, reads one value when the status is ResponseStatus.Ready, and otherwise passes a fallback
 * value.
 */
using System;
using UnityEngine;
using GameServer;
using Garmerel.Native.Crossplatform;

namespace Garmerel.Server
{
    using ResponseStatus = GameServer.ResponseStatus;

    public class GameServerAPI
    {

        /// <summary>
        /// Sends the save under the method syncGame with PlayerSave as the reply type. The callback
        /// goes to TrySendRequest unchanged, so it receives the status and the typed reply rather
        /// than one extracted value.
        /// </summary>
        public static void SaveToServer(PlayerSave data, System.Action<ResponseStatus, PlayerSave> callback = null)
        {
            var query = new Query()
            {
                platform = DeviceInfo.Platform,
                method = "syncGame"
            };
            // A null save still sends a request: game becomes an empty JSON object and safeMode
            // becomes true. A non-null save is sent as its JsonUtility text with safeMode false.
            query.Add("game", data == null ? "{}" : JsonUtility.ToJson(data));
            query.Add("authvars", SharedPrefs.Authvars);
            // The session value is JSON built by string concatenation, with the count quoted as a
            // string. For example, a sessionCount of 7 gives {"id":"7"}.
            query.Add("session", "{\"id\":\"" + Main.Instance.sessionCount + "\"}");
            query.Add("safeMode", data == null ? "true" : "false");

            GameServer.Instance.TrySendRequest<PlayerSave>(query, callback);
        }

        /// <summary>
        /// Reply shape for register; JsonUtility fills platformId from the key with the same name.
        /// </summary>
        [Serializable]
        private class RegisterResponse
        {
            public string platformId;
        }

        /// <summary>
        /// Register new player at server (when autorization type == UniqueID)
        /// </summary>
        /// <param name="callback">Returns platformTD id if registration scucceded.</param>
        public static void Register(Action<string> callback)
        {
            // register sends no parameters beyond platform and method, not even authvars.
            var query = new Query()
            {
                platform = DeviceInfo.Platform,
                method = "register"
            };

            Action<ResponseStatus, RegisterResponse> responseAction = (status, respose) =>
            {
                if (callback != null)
                {
                    // Only Ready yields the server's platformId. Every other status yields
                    // string.Empty, so an empty id tells the caller the call failed.
                    if (status == ResponseStatus.Ready)
                    {
                        callback(respose.platformId);
                    }
                    else
                    {
                        callback(string.Empty);
                    }
                }
            };

            GameServer.Instance.TrySendRequest<RegisterResponse>(query, responseAction);
        }

        /// <summary>
        /// Reply shape for canvas, read along the path _game.game.staticUrl; the leading underscore
        /// is part of the JSON key.
        /// </summary>
        [Serializable]
        public class CanvasResponse
        {
            public CanvasGame _game;
            [Serializable]
            public class CanvasGame
            {
                public CanvasGameGame game;
                [Serializable]
                public class CanvasGameGame
                {
                    public string staticUrl;
                }
            }
        }

        public static void Canvas(Action<string> callback)
        {
            var query = new Query()
            {
                platform = DeviceInfo.Platform,
                method = "canvas"
            };
            // canvas asks for pf_output flashvars and sends SharedPrefs.UniqueId as viewer_id,
            // without authvars.
            query.Add("pf_output", "flashvars");
            query.Add("viewer_id", SharedPrefs.UniqueId);

            Action<ResponseStatus, CanvasResponse> responseAction = (status, response) =>
            {
                if (callback != null)
                {
                    if (status == ResponseStatus.Ready)
                    {
                        // The callback gets staticUrl with the https scheme added in front. On
                        // failure it gets an empty string instead.
                        callback ("https://" + response._game.game.staticUrl);
                    }
                    else
                    {
                        callback ("");
                    }
                }
            };

            GameServer.Instance.TrySendRequest<CanvasResponse>(query, responseAction);
        }

        /// <summary>
        /// Reply shape for lib, limited to control.client and its three version ints.
        /// </summary>
        [Serializable]
        private class JSONVersion
        {
            public Control control;
            [Serializable]
            public class Control
            {
                public Client client;
                [Serializable]
                public class Client
                {
                    public int app_version;
                    public int app_version_ios;
                    public int app_version_steam;
                }
            }
        }

        /// <summary>
        /// Get Json version (from current platform - android or ios or steam).
        /// </summary>
        public static void GetVersion(Action<int> callback)
        {
            var query = new Query()
            {
                platform = DeviceInfo.Platform,
                method = "lib"
            };
            query.Add("authvars", SharedPrefs.Authvars);
            // The filter is hand-written JSON that names client.app_version under control, which
            // matches the path JSONVersion reads.
            query.Add("filter", "{ \"control\":{ \"ids\":[[\"client.app_version\"],0]}}");

            Action<ResponseStatus, JSONVersion> responseAction = (status, respose) =>
            {
                if (callback != null)
                {
                    if (status == ResponseStatus.Ready)
                    {
                        // On Ready the callback receives the app_version field.
                        callback (respose.control.client.app_version);
                    }
                    else
                    {
                        // On failure the callback gets DeviceInfo.SDKVersion, so a failed request
                        // looks the same as a server value equal to it.
                        callback (DeviceInfo.SDKVersion);
                    }
                }
            };

            GameServer.Instance.TrySendRequest<JSONVersion>(query, responseAction);
        }

        /// <summary>
        /// Reply shape for user.get, reduced to user.compensation.active.
        /// </summary>
        [Serializable]
        private class JSONUserGet
        {
            public User user;
            [Serializable]
            public class User
            {
                public Compensation compensation;
                [Serializable]
                public class Compensation
                {
                    public bool active;
                }
            }
        }

        /// <summary>
        /// Gets the compensations status.
        /// </summary>
        /// <param name="callback">Callback.</param>
        public static void GetCompensationStatus(Action<bool> callback = null)
        {
            var query = new Query()
            {
                platform = DeviceInfo.Platform,
                method = "user.get"
            };
            query.Add("authvars", SharedPrefs.Authvars);
            // The full query text is logged before the request is sent.
            Debug.LogFormat("user.get : {0}", query.GetString());
            Action<ResponseStatus, JSONUserGet> responseAction = (status, respose) =>
            {
                if (callback != null)
                {
                    if (status == ResponseStatus.Ready)
                    {
                        callback (respose.user.compensation.active);
                    }
                    else
                    {
                        // A failed request reports false, so the caller cannot tell it apart from
                        // an inactive compensation.
                        callback (false);
                    }
                }
            };

            GameServer.Instance.TrySendRequest<JSONUserGet>(query, responseAction);
        }

        /// <summary>
        /// Reply shape for compensation.get: only the drop list.
        /// </summary>
        [Serializable]
        private class JSONCompensationGet
        {
            public DropLibItem[] drop;
        }

        /// <summary>
        /// Sets the compensation.
        /// </summary>
        /// <param name="callback">Returns prize of the compensation.</param>
        public static void SetCompensation(Action<ResourceData> callback = null)
        {
            // Sends compensation.get with authvars and turns the drop list in the reply into the
            // ResourceData passed to the callback.
            var query = new Query()
            {
                platform = DeviceInfo.Platform,
                method = "compensation.get"
            };
            query.Add("authvars", SharedPrefs.Authvars);

            Debug.LogFormat("compensation.get : {0}", query.GetString());

            Action<ResponseStatus, JSONCompensationGet> responseAction = (status, respose) =>
            {
                if (callback != null)
                {
                    if (status == ResponseStatus.Ready)
                    {
                        // ResourceData wraps the drop list with the label compensation.get. A
                        // failed request gives the callback null, so callers must check for it.
                        callback (new ResourceData(respose.drop, "compensation.get"));
                    }
                    else
                    {
                        callback  (null);
                    }
                }
            };

            GameServer.Instance.TrySendRequest<JSONCompensationGet>(query, responseAction);
        }

    }
}
