/*
 * Builds the register query with authvars, device platform and method name, then hands it to
 * Server.Instance.
 */
using System;
using Garmerel.Native.Crossplatform;

namespace Garmerel.Server
{
    public class RequestRegister : Request
    {

        protected static string method = "register";
        
        /// <summary>
        /// The callback receives Error with null, or Ready with the parsed RegisterResponse.
        /// </summary>
        public static void Default(Action<ResponseStatus, RegisterResponse> callback = null) {

            var query = GetDefaultQuery();
            query.platform = DeviceInfo.Platform;
            query.method = method;

            Server.Instance.TrySendRequest(query, callback);
        }

        protected static Query GetDefaultQuery()
        {
            var query = new Query();

            AddRequiredFields(ref query);

            return query;
        }
    }
}
