/*
 * Runs a WPF application on a dedicated STA thread so plugin code on other threads can show modal
 * windows. InitializeUiDispatcher must be called first: it starts that thread and blocks until the
 * application has started. ShutdownUiDispatcher stops the dispatcher and waits for the thread to
 * end. ShowWindow marshals window creation onto that dispatcher and passes in a request object
 * through a public AddExternalProperties method found by reflection. It then shows the window
 * modally and reads back a public Result field, blocking its caller until the dialog closes.
 */
using System;
using System.Threading;
using System.Windows;
using System.Reflection;

namespace Resto.Front.Api.ZatcaCashRegSA.PluginWindows
{
    public static class UIDispatcher
    {
        public static void InitializeUiDispatcher()
        {
            // If a WPF Application already exists in this AppDomain, its dispatcher is reused and
            // no new thread is started.
            if (Application.Current != null) return;
            using (var uiThreadStartedSignal = new ManualResetEvent(false))
            {
                var uiThread = new Thread(() =>
                {
                    // OnExplicitShutdown keeps the application and its dispatcher alive while no
                    // windows are open, so later ShowWindow calls still find it until
                    // ShutdownUiDispatcher ends it.
                    var app = new Application
                        { ShutdownMode = ShutdownMode.OnExplicitShutdown };
                    // The handler removes itself after the first Startup, so it needs a variable
                    // declared before the lambda that refers to it.
                    StartupEventHandler onStartup = null;
                    onStartup = (s, e) =>
                    {
                        uiThreadStartedSignal.Set();
                        app.Startup -= onStartup;
                    };
                    app.Startup += onStartup;
                    // Run blocks this thread, pumping messages until the dispatcher is shut down.
                    app.Run();
                });
                // WPF UI objects require an STA thread.
                uiThread.SetApartmentState(ApartmentState.STA);
                uiThread.Start();
                // Waits for Startup, so Application.Current is set when this method returns; the
                // event is disposed only after this wait.
                uiThreadStartedSignal.WaitOne();
            }
        }
        
        
        /// <summary>
        /// Application.Current must be non-null here; Join waits until Run returns on the UI
        /// thread.
        /// </summary>
        public static void ShutdownUiDispatcher()
        {
            Application.Current.Dispatcher.InvokeShutdown();
            Application.Current.Dispatcher.Thread.Join();
        }
        
        /// <summary>
        /// Returns null in several cases: there is no application, the window has no public Result
        /// field, that field holds null, or anything inside the dispatcher call throws, because
        /// exceptions are logged and swallowed.
        /// </summary>
        public static TResult ShowWindow<TWindow, TRequest, TResult>(TRequest args)
            where TWindow : Window, new()
            where TRequest : class
            where TResult : class
        {
            var cTokenSource = new System.Threading.CancellationTokenSource();
            var cToken = cTokenSource.Token;

            TWindow window = null;
            TResult result = null;
            PluginContext.Log.Info("ShowWindow.TWindow :: External screen opened.");

            // The task only forwards to Dispatcher.Invoke, which blocks until the delegate
            // finishes on the UI thread. t.Wait then blocks the caller, so this method must not be
            // called from the UI thread itself.
            var t = new System.Threading.Tasks.Task(() =>
            {
                System.Windows.Application.Current?.Dispatcher?.Invoke(() =>
                {
                    try
                    {
                        window = new TWindow();

                        // Looked up by name as a public method. If it is missing or args is null,
                        // only a warning is logged and the window still opens; an argument of the
                        // wrong type makes Invoke throw into the catch.
                        var argsFieldInfo = typeof(TWindow).GetMethod("AddExternalProperties");

                        if (argsFieldInfo != null)
                        {
                            if (args != null)
                            {
                                argsFieldInfo.Invoke(window, new object[] { args });
                            }
                            else
                            {
                                PluginContext.Log.Warn("ShowWindow.TWindow :: AddExternalProperties TRequest args is null.");
                            }
                        }
                        else
                        {
                            PluginContext.Log.Warn("ShowWindow.TWindow :: Doesn't have AddExternalProperties method.");
                        }

                        // ShowDialog runs a nested message loop and returns when the window
                        // closes, so Result is read only after the user finishes.
                        window.ShowDialog();

                        // GetField finds only a public instance field named Result; a property
                        // with that name would not be found.
                        var resultFieldInfo = window?.GetType()?.GetField("Result");
                        if (resultFieldInfo != null)
                        {
                            result = (TResult)resultFieldInfo.GetValue(window);
                            if (result == null)
                            {
                                PluginContext.Log.Warn("ShowWindow.TWindow :: Result TResult  is null.");
                            }
                        }
                        else
                        {
                            PluginContext.Log.Warn("ShowWindow.TWindow :: Doesn't have Result property.");
                        }
                        cTokenSource.Cancel();
                    }
                    catch (Exception ex)
                    {
                        PluginContext.Log.Error("ShowWindow.TWindow ::" + ex.Message, ex);
                    }
                });
            });
            t.Start();
            t.Wait();
            PluginContext.Log.Info("ShowWindow.TWindow :: External screen closed.");

            return result;
        }
    }
}
