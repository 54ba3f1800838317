using System;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Forms;
using Xunit;

namespace Veltebex.AddIn.Tests
{
    /// <summary>
    /// Runs the tests that open plans or forms on one UI thread with its message loop, as Microsoft Project runs the add-in.
    /// Mono's WindowsFormsSynchronizationContext posts to the thread that first used it, so that thread is this one.
    /// </summary>
    public static class Ui
    {
        private static readonly SynchronizationContext context = Start();

        private static SynchronizationContext Start()
        {
            var ready = new TaskCompletionSource<SynchronizationContext>();
            var thread = new Thread(() =>
            {
                var uiContext = new WindowsFormsSynchronizationContext();
                SynchronizationContext.SetSynchronizationContext(uiContext);
                // Mono puts back the context it found first when a modal loop ends: let that be this one
                typeof(WindowsFormsSynchronizationContext).GetField("previous_context", BindingFlags.NonPublic | BindingFlags.Static)?.SetValue(null, uiContext);
                // Set before Application.Run, which doesn't return while the loop runs.
                ready.SetResult(uiContext);
                Application.Run();
            }) { IsBackground = true };
            // Windows Forms needs a single-threaded apartment.
            thread.SetApartmentState(ApartmentState.STA);
            thread.Start();
            return ready.Task.Result;
        }

        public static void Run(Action body) => Run(() => { body(); return Task.CompletedTask; });

        public static void Run(Func<Task> body)
        {
            var done = new TaskCompletionSource<bool>();
            // Post returns at once; the lambda runs on the UI thread and its awaits resume there.
            // Every exception goes to done, so none escapes onto the message loop.
            context.Post(async state =>
            {
                try
                {
                    await body();
                    // Each test leaves no form open for the next one
                    foreach (Form form in Application.OpenForms.Cast<Form>().ToArray())
                        form.Dispose();
                    done.SetResult(true);
                }
                catch (Exception e)
                {
                    done.SetException(e);
                }
            }, null);
            // Blocks the test thread until the body finishes; GetResult rethrows the body's own
            // exception, not an AggregateException.
            done.Task.GetAwaiter().GetResult();
        }

        /// <summary>Lets the UI thread's messages run until the condition holds, or fails the test when it still doesn't after the time given.</summary>
        public static void WaitFor(Func<bool> condition, double seconds = 10)
        {
            var clock = System.Diagnostics.Stopwatch.StartNew();
            while (!condition() && clock.Elapsed < TimeSpan.FromSeconds(seconds))
            {
                // Pumps only the calling thread's queue, so call this inside a Run body.
                Application.DoEvents();
                Thread.Sleep(5);
            }
            // Checks once more, so a condition met right at the deadline still passes.
            Assert.True(condition(), "timed out");
        }
    }
}
