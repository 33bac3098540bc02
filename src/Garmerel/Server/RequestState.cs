/*
 * Carries a query, its callback and its log number through the response coroutine.
 */
using System;

namespace Garmerel.Server
{
    public struct RequestState<T>
    {
        public Query query;
        public Action<Request.ResponseStatus, T> callback;
        public int counter;
    }
}
