using System;

namespace System.Windows.Threading
{
    public enum DispatcherPriority
    {
        Background = 4,
    }

    /// <summary>
    /// Only the dispatcher call that CommonFunctions.DoEvents makes: the work is run at once, as
    /// there is no message loop in the tests.
    /// </summary>
    public class Dispatcher
    {
        public static Dispatcher CurrentDispatcher
        {
            get { return new Dispatcher(); }
        }

        public object Invoke(DispatcherPriority priority, Delegate method)
        {
            return method.DynamicInvoke();
        }
    }
}
