// Stand-in for part of the Unity engine: UnityEngine.TestTools, the [UnityTest] attribute of Unity's test framework,
// built on NUnit 3: the test method returns an IEnumerator that is driven one frame per yield.
using System;
using System.Collections;
using System.Reflection;
using NUnit.Framework;
using NUnit.Framework.Interfaces;
using NUnit.Framework.Internal;
using NUnit.Framework.Internal.Builders;
using NUnit.Framework.Internal.Commands;

namespace UnityEngine.TestTools
{
    /// <summary>
    /// Marks a test method returning IEnumerator. Before the test (and its SetUp) the engine is reset
    /// (EngineLoop.Reset); the method's enumerator then runs as a coroutine while frames are stepped, until it
    /// ends or MaxFrames frames have passed (then the test fails). An exception thrown by the test or by any
    /// game code the frames ran (an Update, a coroutine...) fails the test.
    /// </summary>
    [AttributeUsage(AttributeTargets.Method, AllowMultiple = false, Inherited = false)]
    public class UnityTestAttribute : NUnitAttribute, ISimpleTestBuilder, IImplyFixture, IWrapTestMethod, IWrapSetUpTearDown
    {
        private readonly NUnitTestCaseBuilder builder = new NUnitTestCaseBuilder();

        /// <summary>Stand-in only: the frame cap (default ten minutes of game time).</summary>
        public int MaxFrames { get; set; } = 60 * 60 * 10;

        /// <summary>Stand-in only: sleep between frames to keep 60 frames per second of wall clock
        /// (for tests that talk to a server over the network).</summary>
        public bool RealTime { get; set; }

        public TestMethod BuildFrom(IMethodInfo method, Test suite)
        {
            TestCaseParameters parms = new TestCaseParameters();
            // The IEnumerator is not a result to compare: this only lets NUnit accept a non-void test.
            parms.ExpectedResult = null;
            parms.HasExpectedResult = true;
            TestMethod test = builder.BuildTestMethod(method, suite, parms);
            if (test.RunState != RunState.NotRunnable && !typeof(IEnumerator).IsAssignableFrom(method.ReturnType.Type))
            {
                test.RunState = RunState.NotRunnable;
                test.Properties.Set(PropertyNames.SkipReason, "A [UnityTest] method must return IEnumerator.");
            }
            return test;
        }

        TestCommand ICommandWrapper.Wrap(TestCommand command)
        {
            // Called twice by NUnit: once for the method itself (IWrapTestMethod), once around SetUp/TearDown.
            if (command is TestMethodCommand)
            {
                return new EnumeratorCommand(command.Test, MaxFrames, RealTime);
            }
            return new ResetCommand(command);
        }

        private sealed class ResetCommand : DelegatingTestCommand
        {
            public ResetCommand(TestCommand inner) : base(inner)
            {
            }

            public override TestResult Execute(TestExecutionContext context)
            {
                EngineLoop.Reset();
                return innerCommand.Execute(context);
            }
        }

        private sealed class EnumeratorCommand : TestCommand
        {
            private readonly int maxFrames;
            private readonly bool realTime;

            public EnumeratorCommand(Test test, int maxFrames, bool realTime) : base(test)
            {
                this.maxFrames = maxFrames;
                this.realTime = realTime;
            }

            public override TestResult Execute(TestExecutionContext context)
            {
                TestResult result = context.CurrentResult;
                try
                {
                    Run(context);
                    if (result.AssertionResults.Count > 0)
                    {
                        result.RecordTestCompletion();
                    }
                    else
                    {
                        result.SetResult(ResultState.Success);
                    }
                }
                catch (Exception e)
                {
                    if (e is TargetInvocationException && e.InnerException != null)
                    {
                        e = e.InnerException;
                    }
                    result.RecordException(e);
                }
                return result;
            }

            private void Run(TestExecutionContext context)
            {
                MethodInfo method = ((TestMethod)Test).Method.MethodInfo;
                object[] args = ((TestMethod)Test).Arguments;
                object target = method.IsStatic ? null : context.TestObject;
                IEnumerator routine = (IEnumerator)method.Invoke(target, BindingFlags.DoNotWrapExceptions, null, args != null && args.Length > 0 ? args : null, null);
                if (routine == null)
                {
                    return;
                }
                EngineLoop.UnhandledExceptions.Clear();
                Coroutine co = CoroutineRunner.Start(null, routine);
                ThrowIfFailed();
                System.Diagnostics.Stopwatch clock = System.Diagnostics.Stopwatch.StartNew();
                int frames = 0;
                while (!co.IsDone)
                {
                    if (frames >= maxFrames)
                    {
                        throw new AssertionException("The [UnityTest] did not finish within " + maxFrames + " frames.");
                    }
                    EngineLoop.Step();
                    frames++;
                    ThrowIfFailed();
                    if (realTime)
                    {
                        double due = frames * 1000.0 / 60.0;
                        double now = clock.Elapsed.TotalMilliseconds;
                        if (due > now)
                        {
                            System.Threading.Thread.Sleep((int)(due - now));
                        }
                    }
                }
            }

            private static void ThrowIfFailed()
            {
                if (EngineLoop.UnhandledExceptions.Count > 0)
                {
                    Exception first = EngineLoop.UnhandledExceptions[0];
                    EngineLoop.UnhandledExceptions.Clear();
                    System.Runtime.ExceptionServices.ExceptionDispatchInfo.Capture(first).Throw();
                }
            }
        }
    }
}
