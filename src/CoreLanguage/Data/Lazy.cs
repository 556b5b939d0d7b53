/*
 * Defers running a supplied factory until Value is first read, then caches the result for later
 * reads.
 */
namespace appupdatercommon.CoreLanguage.Data
{
    public class Lazy<T>
    {
        private readonly System.Func<T> _getValueFunc;
        private T _value;

        public bool IsValueCreated { get; private set; }

        public T Value
        {
            get
            {
                if (IsValueCreated)
                {
                    return _value;
                }

                _value = _getValueFunc();
                // Set only after the factory returns, so if it throws, the next read calls it
                // again.
                IsValueCreated = true;

                return _value;
            }
        }

        public Lazy(System.Func<T> getValueFunc)
        {
            _getValueFunc = getValueFunc;
        }
    }
}
