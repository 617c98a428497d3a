/*
 * Lazily keeps one T per type argument under a lock; the key "null" builds a new instance that
 * replaces the shared one, and any other key returns the current one.
 */
namespace dormevik.common
{
    /// <summary>
    /// 全局单例，key 为 "null" 时换成新的实例
    /// </summary>
    public class Singleton<T> where T : new()
    {
        private static T instance;
        private static readonly object locker = new object();

        public static T getInstance(string key)
        {
            lock (locker)
            {
                if (instance == null || key == "null")
                {
                    instance = new T();
                }
                return instance;
            }
        }
    }
}
