/*
 * Detects whether another process already created a system mutex with the given name, and creates
 * and owns that mutex on the first run so later checks see it.
 */
using System.Threading;
namespace Lantevan.LocalSignTray
{
    public static class ApplicationStartChecker
    {
        private static Mutex mutex;
        public static bool ApplicationExists(string applicationName)
        {
            try
            {
                mutex = Mutex.OpenExisting(applicationName);
            }
            catch (WaitHandleCannotBeOpenedException)
            {
            }
            // OpenExisting throws when no mutex has that name, which leaves the field null and
            // marks this as the first instance.
            if (mutex == null)
            {
                mutex = new Mutex(true, applicationName);
                return false;
            }
            return true;
        }
    }
}
