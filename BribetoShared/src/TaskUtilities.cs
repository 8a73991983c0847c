/*
 * Lets a task run without the caller awaiting it, routing any exception it throws to an optional
 * handler so it does not escape.
 */
using System;
using System.Threading.Tasks;

namespace Bribeto.Shared 
{ 
    public static class TaskUtilities 
    { 
        public interface IErrorHandler 
        { 
            void HandleError(Exception ex); 
        } 

        public static async void FireAndForgetSafeAsync (this Task task, IErrorHandler handler = null) 
        { 
            try 
            { 
                await task; 
            } 
            catch (Exception e) 
            { 
                // With no handler, the exception is dropped silently.
                handler?.HandleError(e); 
            } 
        } 
    }
}
