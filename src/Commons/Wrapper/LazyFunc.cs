/*
 * A value computed by its function once, on first use.
 */
using System;

namespace IXVEVO.TouchpointAnalyticsClient.Commons.Wrapper
{
    public class LazyFunc<T>
    {
        private readonly Lazy<T> _lazy;

        public LazyFunc(Func<T> func)
        {
            _lazy = new Lazy<T>(func);
        }

        public T Value => _lazy.Value;
    }
}
