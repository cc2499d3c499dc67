/*
 * Surfaces faults of background tasks on the plug-in's main synchronization context: a
 * continuation that runs only when the task faults takes the base exception and rethrows it there.
 */
using System;
using System.Runtime.ExceptionServices;
using System.Threading.Tasks;

namespace Resto.Front.Api.ZatcaCashRegSA.Extensions
{
    internal static class ExceptionExtension
    {
        private static void RethrowExceptionToMainThread(AggregateException aggregateException)
        {
            if (aggregateException == null)
            {
                return;
            }

            // ExceptionDispatchInfo keeps the original stack trace when Throw runs later inside
            // the posted callback.
            var capturedException = ExceptionDispatchInfo.Capture(aggregateException.GetBaseException());
            ZatcaCashRegPlugin.MainSynchronizationContext.Post(ex => ((ExceptionDispatchInfo)ex).Throw(), capturedException);
        }

        internal static void RethrowExceptionToMainThread(this Task task)
        {
            task.ContinueWith(failedTask => RethrowExceptionToMainThread(failedTask.Exception), TaskContinuationOptions.OnlyOnFaulted);
        }
    }
}
